using System;
using System.IO;
using Xunit;

namespace NmailPHPAgent.Tests
{
	// Each task test waits for its own coming minute, so each is a class of its own and they run
	// side by side.
	public class HourlyTaskTests
	{
		/// <summary>
		/// Starts a TASK job whose keys name the coming minute, waits until that minute is over,
		/// and checks that the script ran exactly once, in that minute. The script first fills its
		/// stderr pipe, which the service must drain for the run to go on.
		/// </summary>
		internal static DateTime RunsOnceAtComingMinute(Agent agent, string name, Func<DateTime, string> keys)
		{
			var at = Agent.ComingMinute();
			agent.Job(name, "TASK", $"fwrite(STDERR, str_repeat('e', 1 << 20));\nfile_put_contents('{agent.Root}/runs', date('H:i') . \"\\n\", FILE_APPEND);\necho \"{name} output\\n\";", keys(at));
			agent.Start();
			Agent.SleepUntil(at.AddSeconds(62));

			Assert.Equal(at.ToString("HH:mm") + "\n", File.ReadAllText(agent.Root + "/runs"));
			return at;
		}

		[Fact]
		public void HourlyTaskRunsOnceAtItsMinuteAndMovesTwoHoursOn()
		{
			using var agent = new Agent();
			var at = RunsOnceAtComingMinute(agent, "hourly", t => $"NmailAppHourlyInterval=2\nNmailAppHourlyStart={t.Minute}\n");

			Assert.Contains("hourly output", File.ReadAllText($"{agent.Root}/webLogs/hourly-{at:yyyyMMdd}.txt"));
			Assert.Contains("계산된 실행 시간: " + at.AddHours(2).ToString("yyyy-MM-dd HH:mm"), agent.DebugLog);
		}
	}

	public class DailyTaskTests
	{
		[Fact]
		public void DailyTaskRunsOnceAtItsTime()
		{
			using var agent = new Agent(debug: false);
			var at = HourlyTaskTests.RunsOnceAtComingMinute(agent, "daily", t => $"NmailAppDailyInterval=1\nNmailAppDailyStart={t:HH:mm}\n");

			Assert.False(File.Exists(agent.Root + "/NmailPHPAgent-" + at.ToString("yyyyMMdd") + ".log"));
		}
	}
}
