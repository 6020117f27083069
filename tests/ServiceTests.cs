/*
 * Tests how the agent runs SERVICE jobs: each test builds a throwaway Agent folder, writes one or
 * more PHP jobs, starts mono-service and then polls the debug log, event log entries, /proc
 * command lines and the files the script leaves behind. Worker builds the shared job, and tests
 * vary only its PHP path or add a second job beside it. StallTests uses a script that backdates
 * its .status file and never looks for .shutdown, so the agent has to go from asking for a
 * shutdown to killing the process and starting it again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace NmailPHPAgent.Tests
{
	public class ServiceJobTests
	{
		// Follows the worker protocol: pid file, .status kept fresh, ends when it finds .shutdown.
		static Agent Worker(string phpcli = null)
		{
			var agent = new Agent();
			// The extra EncodingType=utf-8 key and the Korean stdout line let the output test
			// check decoding, while the stderr line checks the separate error log.
			agent.Job("worker", "SERVICE", $"$d = '{agent.Jobs}/worker';\nfile_put_contents(\"$d.pid\", getmypid());\n"
				+ "echo \"한글\\n\";\nfwrite(STDERR, \"stderr line\\n\");\n"
				+ "while (file_exists(\"$d.shutdown\") == false) { touch(\"$d.status\"); usleep(200000); }\n"
				+ $"unlink(\"$d.shutdown\");\ntouch('{agent.Root}/ended');", "EncodingType=utf-8\n", phpcli);
			return agent;
		}

		[Fact]
		public void OneWorkerRunsAndItsOutputIsLogged()
		{
			using var agent = Worker();
			agent.Start();
			// Stdout goes to app/weblogs/<job>-yyyyMMdd.txt; stderr goes to the shared webLogs
			// file that is checked next.
			string stdout = $"{agent.App}weblogs/worker-{DateTime.Now:yyyyMMdd}.txt";
			Assert.True(Agent.WaitFor(() => File.Exists(stdout) && File.Exists(agent.Root + "/webLogs/NmailPHP Agent.txt"), 20));

			// Three checks five seconds apart show that later ticks never start a second copy of a
			// worker that is already running.
			for (int i = 0; i < 3; i++)
			{
				Thread.Sleep(5000);
				Assert.Single(agent.Workers("worker"));
			}
			// The script's "\n" must come back as "\r\n". Stderr is read as Latin1 because only
			// its ASCII text is checked.
			Assert.Equal("한글\r\n", File.ReadAllText(stdout, Encoding.UTF8));
			Assert.Contains("stderr line", File.ReadAllText(agent.Root + "/webLogs/NmailPHP Agent.txt", Encoding.Latin1));
		}

		[Fact]
		public void KilledWorkerIsRelaunched()
		{
			using var agent = Worker();
			agent.Start();
			Assert.True(Agent.WaitFor(() => agent.Workers("worker").Length == 1, 20));
			int first = agent.Workers("worker")[0];
			// The kill skips the .shutdown path, so the relaunch must come from the agent's own
			// check and not from the script exiting.
			Process.GetProcessById(first).Kill();

			Assert.True(Agent.WaitFor(() => agent.Workers("worker").Any(p => p != first), 20));
			Assert.Single(agent.Workers("worker"));
		}

		[Fact]
		public void StoppingTheServiceShutsTheWorkerDown()
		{
			using var agent = Worker();
			// desktop.ini has no [NmailPHPAgent] section; the worker must still start with it
			// present.
			File.WriteAllText(agent.Jobs + "/desktop.ini", "[.ShellClassInfo]\n");
			agent.Start();
			// FirstOrDefault gives 0 until the worker appears, so the condition keeps failing and
			// WaitFor retries until the logged pid matches a live one.
			Assert.True(Agent.WaitFor(() => agent.DebugLog.Contains("worker 프로세스(" + agent.Workers("worker").FirstOrDefault() + ")가 실행중입니다."), 20));

			Assert.True(agent.Stop(30));
			Assert.True(File.Exists(agent.Root + "/ended"));
			Assert.Empty(agent.Workers("worker"));
			Assert.False(File.Exists(agent.Jobs + "/worker.pid"));
			Assert.False(File.Exists(agent.Jobs + "/worker.shutdown"));
		}

		[Fact]
		public void MissingPhpStopsTheServiceAndLaunchesNothing()
		{
			using var agent = Worker("/nonexistent/php");
			agent.Start();
			Assert.True(Agent.WaitFor(() => agent.DebugLog.Contains("에러가 발생해서 서비스를 종료합니다."), 20));
			Assert.True(agent.HasEntry(1, "PHP 실행파일이 존재하지 않아 서비스를 종료합니다."));

			// Split yields one more piece than there are ticks. An unchanged count after six
			// seconds means the timer has stopped.
			int ticks = agent.DebugLog.Split(Agent.Tick).Length;
			Thread.Sleep(6000);
			Assert.Equal(ticks, agent.DebugLog.Split(Agent.Tick).Length);
			Assert.False(File.Exists(agent.Jobs + "/worker.pid"));
		}

		[Fact]
		public void EmptyKeyStopsTheServiceAtStartAndLaunchesNothing()
		{
			using var agent = Worker();
			agent.Job("empty", "SERVICE", "");
			string ini = agent.Jobs + "/empty.ini";
			// Blanking NmailAppParameters in one job must stop the whole service before its first
			// tick, so even the valid worker job never starts.
			File.WriteAllText(ini, File.ReadAllText(ini).Replace("NmailAppParameters=empty.php", "NmailAppParameters="));
			agent.Start();
			Assert.True(Agent.WaitFor(() => agent.DebugLog.Contains("empty 프로세스 환경설정 값이 제대로 입력되지 않았습니다."), 20));

			Thread.Sleep(6000);
			Assert.DoesNotContain(Agent.Tick, agent.DebugLog);
			Assert.Empty(agent.Workers("worker"));
			Assert.False(File.Exists(agent.Jobs + "/worker.pid"));
			Assert.False(File.Exists(agent.Root + "/webLogs/NmailPHP Agent.txt"));
		}
	}

	public class StallTests
	{
		[Fact]
		public void StalledWorkerIsAskedToShutDownThenKilledThenRelaunched()
		{
			using var agent = new Agent();
			agent.Job("stalled", "SERVICE", $"$d = '{agent.Jobs}/stalled';\nfile_put_contents(\"$d.pid\", getmypid());\n"
				+ "touch(\"$d.status\", time() - 7200);\nwhile (true) sleep(1);");
			agent.Start();
			Assert.True(Agent.WaitFor(() => agent.Workers("stalled").Length == 1, 20));

			// 150 s covers the graceful wait the event text reports (95 s over 19 waits) plus the
			// forced kill.
			Assert.True(Agent.WaitFor(() => agent.Workers("stalled").Length == 0, 150));
			Assert.True(File.Exists(agent.Jobs + "/stalled.shutdown"));
			Assert.True(agent.HasEntry(2, "stalled 프로세스가 작동하지 않아 종료 작업을 진행합니다."));
			Assert.True(agent.HasEntry(4, "stalled 프로세스 종료 작업을 진행한 95 초 동안 19 회 종료 작업이 대기하였습니다."));
			Assert.True(agent.HasEntry(2, "stalled 프로세스을 강제 종료하였습니다."));

			Assert.True(Agent.WaitFor(() => agent.Workers("stalled").Length == 1, 120));
		}
	}
}
