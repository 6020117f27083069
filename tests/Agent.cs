using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace NmailPHPAgent.Tests
{
	/// <summary>
	/// A temporary program folder with the built NmailPHPAgent.exe, run by mono-service the way
	/// the README starts it. Jobs live in NmailPHPAgent/, their PHP scripts in app/.
	/// </summary>
	public sealed class Agent : IDisposable
	{
		public static readonly string Php = new FileInfo("/usr/bin/php").ResolveLinkTarget(true).FullName;

		public readonly string Root = Directory.CreateTempSubdirectory("nmail-").FullName;
		public string Jobs => Path.Combine(Root, "NmailPHPAgent");
		public string App => Path.Combine(Root, "app") + "/";
		string Lock => Path.Combine(Root, "lock");

		/// <summary>The debug log line that every timer tick writes first.</summary>
		public const string Tick = "서비스에 등록된 서비스 갯수";

		public Agent(bool debug = true, bool jobFolder = true)
		{
			string exe = typeof(Agent).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "AgentExe").Value;
			File.Copy(exe, Path.Combine(Root, "NmailPHPAgent.exe"));
			foreach (string dir in new[] { "webLogs", "ev", "app/weblogs", jobFolder ? "NmailPHPAgent" : "" })
				Directory.CreateDirectory(Path.Combine(Root, dir));
			File.WriteAllText(Path.Combine(Root, "mono-service.ini"), "DEBUG=" + (debug ? "YES" : "NO") + "\n");
		}

		/// <summary>Writes NmailPHPAgent/name.ini and app/name.php.</summary>
		public void Job(string name, string type, string php, string keys = "", string phpcli = null)
		{
			File.WriteAllText(App + name + ".php", "<?php\n" + php);
			File.WriteAllText(Path.Combine(Jobs, name + ".ini"), "[NmailPHPAgent]\nPHPCLI=" + (phpcli ?? Php) + "\nPHPParameters=-f\nNmailDirectory=" + App
				+ "\nNmailAppDirectory=app\nNmailAppParameters=" + name + ".php\nNmailAppType=" + type + "\n" + keys);
		}

		public void Start()
		{
			var psi = new ProcessStartInfo("mono-service", $"-l:{Lock} -d:{Root} {Root}/NmailPHPAgent.exe");
			psi.Environment["MONO_IOMAP"] = "all";
			psi.Environment["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Root, "ev");
			Process.Start(psi).WaitForExit();
			Assert.True(WaitFor(() => File.Exists(Lock), 20), "mono-service did not start");
		}

		/// <summary>kill on the pid in the lock file; true once mono-service has ended.</summary>
		public bool Stop(int seconds)
		{
			Process.Start("kill", File.ReadAllText(Lock).Trim()).WaitForExit();
			return WaitFor(() => File.Exists(Lock) == false, seconds);
		}

		public string DebugLog => Read(Root, "NmailPHPAgent-*.log");

		/// <summary>Whether an event log entry of this type (1 error, 2 warning, 4 information) holds text.</summary>
		public bool HasEntry(int type, string text) =>
			Directory.GetFiles(Path.Combine(Root, "ev"), "*.log", SearchOption.AllDirectories)
				.Select(File.ReadAllText).Any(e => e.Contains("EntryType: " + type + "\n") && e.Contains(text));

		/// <summary>The running processes whose command line names this job's script.</summary>
		public int[] Workers(string name) => Directory.GetDirectories("/proc").Select(Path.GetFileName)
			.Where(p => p.All(char.IsDigit) && Cmdline(p).Contains(App + name + ".php")).Select(int.Parse).ToArray();

		static string Cmdline(string pid)
		{
			try { return File.ReadAllText("/proc/" + pid + "/cmdline"); } catch (IOException) { return ""; } catch (UnauthorizedAccessException) { return ""; }
		}

		static string Read(string dir, string pattern) =>
			string.Concat(Directory.GetFiles(dir, pattern, SearchOption.AllDirectories).Select(File.ReadAllText));

		public static bool WaitFor(Func<bool> done, int seconds)
		{
			var end = DateTime.Now.AddSeconds(seconds);
			while (done() == false)
			{
				if (DateTime.Now > end)
					return false;
				Thread.Sleep(250);
			}
			return true;
		}

		/// <summary>
		/// A minute at least 19 s ahead that stays in the current hour and day, so that an hourly
		/// or daily start set to it is still to come when the service loads.
		/// </summary>
		public static DateTime ComingMinute()
		{
			WaitFor(() => DateTime.Now.Second <= 40 && DateTime.Now.Minute != 59, 90);
			var now = DateTime.Now;
			return now.Date.AddHours(now.Hour).AddMinutes(now.Minute + 1);
		}

		public static void SleepUntil(DateTime time)
		{
			var left = time - DateTime.Now;
			if (left > TimeSpan.Zero)
				Thread.Sleep(left);
		}

		public void Dispose()
		{
			Process.Start("pkill", new[] { "-9", "-f", Root }).WaitForExit();
			Directory.Delete(Root, true);
		}
	}
}
