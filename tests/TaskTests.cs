using System;
using System.IO;
using Xunit;

namespace NmailPHPAgent.Tests
{
	// Each task test waits for its own coming minute, so each is a class of its own and they run
	// side by side.
	public class HourlyTaskTests
	{
		[Fact]
		public void HourlyTaskRunsOnceAtItsMinuteAndMovesTwoHoursOn()
		{
			using var agent = new Agent();
			var at = Agent.ComingMinute();
			agent.Job("hourly", "TASK", $"file_put_contents('{agent.Root}/runs', date('H:i') . \"\\n\", FILE_APPEND);\necho \"hourly output\\n\";",
				$"NmailAppHourlyInterval=2\nNmailAppHourlyStart={at.Minute}\n");
			agent.Start();
			Agent.SleepUntil(at.AddSeconds(62));

			Assert.Equal(at.ToString("HH:mm") + "\n", File.ReadAllText(agent.Root + "/runs"));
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
			var at = Agent.ComingMinute();
			agent.Job("daily", "TASK", $"file_put_contents('{agent.Root}/runs', date('H:i') . \"\\n\", FILE_APPEND);",
				$"NmailAppDailyInterval=1\nNmailAppDailyStart={at:HH:mm}\n");
			agent.Start();
			Agent.SleepUntil(at.AddSeconds(62));

			Assert.Equal(at.ToString("HH:mm") + "\n", File.ReadAllText(agent.Root + "/runs"));
			Assert.False(File.Exists(agent.Root + "/NmailPHPAgent-" + at.ToString("yyyyMMdd") + ".log"));
		}
	}
}
