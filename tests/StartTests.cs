/*
 * Tests the agent's startup scan of its job folder. Each test writes TASK jobs with empty scripts
 * or a foreign ini file, starts the agent, and waits for the first timer tick in the debug log. It
 * then checks the per-job registration lines and the event log entries by type. Registered is the
 * suffix the debug log puts after a registered job's name.
 */
using System.Threading;
using Xunit;

namespace NmailPHPAgent.Tests
{
	public class StartTests
	{
		const string Registered = " 프로세스를 NmailPHP Agent 서비스 작업에 등록합니다.";

		[Fact]
		public void StartRegistersEveryJobIni()
		{
			using var agent = new Agent();
			agent.Job("hourly", "TASK", "", "NmailAppHourlyInterval=1\n");
			agent.Job("daily", "TASK", "", "NmailAppDailyInterval=1\nNmailAppDailyStart=03:00\n");
			agent.Start();

			Assert.True(Agent.WaitFor(() => agent.DebugLog.Contains(Agent.Tick), 20));
			Assert.True(agent.HasEntry(4, "NmailPHP Agent 서비스가 시작되었습니다."));
			Assert.Contains("hourly" + Registered, agent.DebugLog);
			Assert.Contains("daily" + Registered, agent.DebugLog);
		}

		[Fact]
		public void IniWithoutSectionIsWarnedAndSkipped()
		{
			using var agent = new Agent();
			agent.Job("good", "TASK", "", "NmailAppHourlyInterval=1\n");
			// The section name is not [NmailPHPAgent], so this file gets a warning, entry type 2,
			// and the valid job is still registered.
			System.IO.File.WriteAllText(agent.Jobs + "/other.ini", "[Other]\nNmailAppType=TASK\n");
			agent.Start();

			Assert.True(Agent.WaitFor(() => agent.DebugLog.Contains(Agent.Tick), 20));
			Assert.True(agent.HasEntry(2, "other.ini 파일을 NmailPHPAgent 환경설정 파일이 아닙니다."));
			Assert.Contains("good" + Registered, agent.DebugLog);
			Assert.DoesNotContain("other" + Registered, agent.DebugLog);
		}

		[Fact]
		public void MissingJobFolderFailsInitialisation()
		{
			using var agent = new Agent(jobFolder: false);
			agent.Start();

			Assert.True(Agent.WaitFor(() => agent.DebugLog.Contains("서비스 초기화에 실패했습니다."), 20));
			Assert.True(agent.HasEntry(1, "NmailPHPAgent 경로를 찾을 수 없습니다."));
			// Six seconds with no tick line shows that a failed initialisation never starts the
			// timer.
			Thread.Sleep(6000);
			Assert.DoesNotContain(Agent.Tick, agent.DebugLog);
		}
	}
}
