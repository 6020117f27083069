/*
 * Runs as a Windows service that starts, watches and schedules PHP command-line jobs, each
 * described by an .ini file in the NmailPHPAgent subfolder of the program folder. OnStart reads
 * the agent's own ini (debug switch, test task time, log encoding), prepares the event log and
 * calls InitProcess, which turns each job ini into an NmailAgent of type SERVICE or TASK in
 * _NmailAgentCollection. A System.Timers.Timer, enabled at the top of OnStart, calls
 * MonitoringTimer_Elapsed every 5000 ms. On each tick, SERVICE jobs are relaunched or killed based
 * on their .pid, .status and .shutdown files, while TASK jobs run through ProcessRun when the
 * current minute matches Next_Execute_Time and are then rescheduled by the GetProcessTime and
 * GetNextProcessTime helpers. SERVICE job output arrives on background threads in CapturingOutput
 * and CapturingError, which append it to log files through ProcessLog, and a non-empty _ErrMsg at
 * OnStop leaves running jobs alone instead of shutting them down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.ServiceProcess;
using System.Collections;
using System.Timers;


/// <summary>
/// NmailPHPAgent에 대한 요약 설명입니다.
/// </summary>
namespace NmailPHPAgent
{
	/// <summary>
	/// The service control manager drives this class through OnStart and OnStop; apart from the
	/// constructor and the ServiceBase overrides, every member is private.
	/// </summary>
	public class SvcNmailPHPAgent : ServiceBase
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Event log whose source and log name are both the service name; OnStart creates the
		/// source if it does not exist and then configures this instance.
		/// </summary>
		private	EventLog _EventLog								= null;
		/// <summary>
		/// Periodic timer whose Elapsed handler is MonitoringTimer_Elapsed; OnStop stops it before
		/// any job is shut down.
		/// </summary>
		private System.Timers.Timer _MonitoringTimer			= null;
		/// <summary>
		/// Last fatal error text. OnStop reads it to choose between the error branch and the
		/// graceful job shutdown, and InitProcess clears it once at least one job is registered.
		/// </summary>
		private string  _ErrMsg									= "";
		/// <summary>
		/// Milliseconds between timer ticks and between shutdown checks in OnStop; at 5000, a count
		/// of 20 checks corresponds to 100 seconds.
		/// </summary>
		private int _AgentIntervalTime							= 5000;
		/// <summary>
		/// Program base directory; after OnStart it always ends with a backslash, so file names are
		/// appended to it directly.
		/// </summary>
		private string _ProgramPath										= "";
		private string _ServiceName										= "";
		/// <summary>
		/// Overwritten for each job during a timer tick with that job's Nmail_Base_Directory plus
		/// "\weblogs"; CapturingOutput uses it as a fallback folder.
		/// </summary>
		private string _LogPath											= "";
		/// <summary>
		/// Job list built by InitProcess and walked by MonitoringTimer_Elapsed, OnStop and
		/// CapturingOutput.
		/// </summary>
		private NmailAgentCollection _NmailAgentCollection		= null;
		/// <summary>
		/// Set only when the agent ini has DEBUG=YES; it turns on DebugMode file logging and lets
		/// TASK_TIME override the schedule.
		/// </summary>
		private bool _DEBUG												= false;
		/// <summary>
		/// Encoding used by the two-argument ProcessLog, which CapturingError calls; OnStart sets
		/// it from the ENCODING key with euc-kr as fallback.
		/// </summary>
		private Encoding _ENCODING 										= null;
		private string _TASK_DATE										= "";
		/// <summary>
		/// In debug mode a non-blank value replaces the configured start time when InitProcess
		/// schedules TASK jobs.
		/// </summary>
		private string _TASK_TIME										= "";		

		/// <summary>
		/// InitializeComponent sets ServiceName, which the rest of the class uses as the event log
		/// name and as a log file prefix.
		/// </summary>
		public SvcNmailPHPAgent()
		{
			// 이 호출은 디자이너에 필요합니다.
			InitializeComponent();
			
		}

		/// <summary>
		/// 사용중인 모든 리소스를 정리합니다.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// "NmailPHP Agent" becomes the event log source and log name and the base of the fallback
		/// log file names.
		/// </summary>
		private void InitializeComponent()
		{
			this.ServiceName = "NmailPHP Agent";
		}

		protected override void OnStart(string[] args)
		{
			// Every later path is built by plain concatenation, so the trailing backslash added
			// here is required.
			_ProgramPath									= System.AppDomain.CurrentDomain.BaseDirectory;
			if (_ProgramPath.EndsWith("\\") == false)
			{
				_ProgramPath								+= @"" + "\\";
			}
			// Setting Enabled already starts the timer, and Start starts it again; ticks begin
			// here, before the agent ini is read and InitProcess builds the job list.
			_MonitoringTimer								= new System.Timers.Timer();
			_MonitoringTimer.Enabled						= true;
			_MonitoringTimer.Interval						= _AgentIntervalTime;
			_MonitoringTimer.AutoReset						= true;
			_MonitoringTimer.Elapsed						+= new ElapsedEventHandler(MonitoringTimer_Elapsed);
			_MonitoringTimer.Start();
			_ServiceName									= this.ServiceName;
			
			// The agent ini is named after the running process; for a process name such as
			// "Agent.host" the cut leaves "Agent", and a dot at index 0 is not cut.
			string strProcesseName							= System.Diagnostics.Process.GetCurrentProcess().ProcessName;	
			int nPoint										= 0;
			string strValue									= "";
			string strEncoding								= "";
			
			//환경변수를 읽어 오기
			nPoint											= strProcesseName.LastIndexOf(".");
			if (nPoint > 0)
			{
				strProcesseName								= strProcesseName.Substring(0,nPoint);
			}
			
			// When no agent ini exists, strEncoding stays empty, GetEncoding("") throws and the
			// catch below selects euc-kr.
			if (File.Exists(_ProgramPath + strProcesseName + ".ini") == true)
			{
				// FileShare.None means the open throws if another process holds the ini open, and
				// OnStart does not catch that exception.
				using (FileStream fstream = new FileStream(_ProgramPath + strProcesseName + ".ini", FileMode.Open,FileAccess.Read, FileShare.None))
				using (StreamReader str = new StreamReader(fstream, Encoding.Default))
				{
					// The loop starts with an empty line so the first pass only falls through to
					// the ReadLine at the bottom; a null from ReadLine ends the loop.
					string strReadLine		= "";					
					while (strReadLine != null)
					{
						if (strReadLine.Trim().Length > 0)
						{
							//정보를 가져옴
							nPoint									= strReadLine.IndexOf("=");
							if (nPoint > 0)
							{
								// The value is everything after the first '=', untrimmed;
								// "DEBUG=yes" enables debug mode, but "DEBUG= yes" does not,
								// because the leading space stays in the value.
								strValue							= strReadLine.Substring(nPoint+1);
							}							
							
							// Keys are matched as upper-case prefixes of the whole line, so
							// "debug=YES" is accepted as well.
							if (strReadLine.ToUpper().StartsWith("DEBUG"))
							{
								if (strValue.ToUpper() == "YES")
								{
									_DEBUG							= true;
								}
							}
							else if (strReadLine.ToUpper().StartsWith("TASK_TIME"))
							{
								// One leading and one trailing double quote are removed, so
								// "\"10:30\"" becomes "10:30".
								strValue							= CutFirstString(strValue, "\""); 
								strValue							= CutLastString(strValue, "\"");
								_TASK_TIME							= strValue;
							}
							else if (strReadLine.ToUpper().StartsWith("TASK_DATE"))
							{
								strValue							= CutFirstString(strValue, "\""); 
								strValue							= CutLastString(strValue, "\"");
								_TASK_DATE							= strValue;
							}
							else if (strReadLine.ToUpper().StartsWith("ENCODING"))
							{
								strValue							= CutFirstString(strValue, "\""); 
								strValue							= CutLastString(strValue, "\"");
								if (strValue.Trim().Length > 0)
								{
									strEncoding						= strValue;
								}
							}
						}

						strReadLine									= str.ReadLine();
					}

					// A blank or missing ENCODING key gives euc-kr.
					if (strEncoding.Trim().Length <= 0)
					{
						strEncoding									= "euc-kr";
					}
				}
			}


			if (strEncoding.Trim().Length >= 0)
			{
				// "UTF-8" and "UTF8" in any case map to Encoding.UTF8; any other name is looked
				// up, and an unknown name falls back to euc-kr.
				if (strEncoding.ToUpper() == "UTF-8" ||  strEncoding.ToUpper() == "UTF8")
				{
					_ENCODING										= Encoding.UTF8;
				}
				else
				{
					try
					{
						_ENCODING									= Encoding.GetEncoding(strEncoding);
					}
					catch
					{
						_ENCODING = Encoding.GetEncoding("euc-kr");
					}
				}
			}
			else
			{
				_ENCODING = Encoding.GetEncoding("euc-kr");
			}
			
			// The source is registered with a log of the same name, so entries go to a dedicated
			// "NmailPHP Agent" log.
			bool isEventSource								= EventLog.SourceExists(_ServiceName);
			if (!isEventSource)
			{
				EventLog.CreateEventSource(_ServiceName,_ServiceName);
			}
			_EventLog										= new System.Diagnostics.EventLog();
			_EventLog.Source								= _ServiceName;
			_EventLog.Log									= _ServiceName;
			// When the log is full, the oldest entries are overwritten. Mono's event log does not
			// support this and throws NotSupportedException, which is passed over.
			try
			{
				_EventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded,7);
			}
			catch (NotSupportedException)
			{
			}
			
		    // DebugMode writes only when _DEBUG is true, which the ini loop above has already
		    // decided.
		    DebugMode(_ServiceName + " 서비스를 시작합니다.");

			WriteLog.RecordEventLog(_ServiceName,_ServiceName + " 서비스가 시작되었습니다.", EventLogEntryType.Information);

		
			
			//프로세스 초기화							
			if (InitProcess() == false)
			{
				// Stop leads to OnStop, which skips the graceful job shutdown whenever _ErrMsg is
				// non-empty.
				DebugMode("서비스 초기화에 실패했습니다.\r\n서비스를 종료합니다.\r\n에러내용: " + _ErrMsg);
				WriteLog.RecordEventLog(_ServiceName,_ErrMsg, EventLogEntryType.Error);
				Stop();
			}			
		}

		/// <summary>
		/// The timer is stopped first so no new tick starts a job while the loop below shuts the
		/// SERVICE jobs down; TASK jobs are not touched here.
		/// </summary>
		protected override void OnStop()
		{
			//타이머 정지
			_MonitoringTimer.Stop();
			//오류가 있어서 서비스를 종료할 경우 프로세서를 강제 종료 하지 않음.
			if (_ErrMsg.Trim().Length > 0)
			{
				DebugMode("에러가 발생해서 서비스를 종료합니다.\r\n에러내용: " + _ErrMsg);
				WriteLog.RecordEventLog(_ServiceName,_ErrMsg, EventLogEntryType.Error);
			}
			else
			{				
				DebugMode(_ServiceName + " 서비스 종료 전 등록된 작업 프로세스를 종료합니다.");
				// Only SERVICE jobs with a recorded pid are shut down; each one gets the .shutdown
				// handshake first and is killed only if the handshake does not finish.
				foreach(NmailAgent na in _NmailAgentCollection)
				{
					if (na.Nmail_Service_Type.ToUpper() == "SERVICE")
					{
						if (na.Process_ID.Trim().Length > 0)
						{
						
							string EndMessage										= "";					
							try
							{
								//SERVICE Type 프로세스는 정상적인 종료를 시도함.
								Process EndProcess									= System.Diagnostics.Process.GetProcessById(int.Parse(na.Process_ID));	
								// Same folder that GetPID reads the .pid file from: the program
								// folder plus "NmailPHPAgent\".
								string strPIDPath									= this._ProgramPath + @"" + "NmailPHPAgent" + "\\";
								string strExecuteProgram							= na.PHP_Client;			
								bool doKill											= true;							

								// The handshake runs only when the process name occurs in the
								// PHP_Client file name: with PHP_Client "C:\php\php.exe" and
								// process name "php", "php.exe".IndexOf("php") is 0.
								if (Path.GetFileName(strExecuteProgram).IndexOf(EndProcess.ProcessName) >= 0)
								{
									// The job's removal of this file is taken as proof that it
									// ended on its own.
									File.Create(strPIDPath + na.Process_Name + ".shutdown").Close();								
									EndMessage											= na.Process_Name + " 프로세스를 종료합니다.";
									DebugMode(EndMessage);												
									// The file is checked before each sleep, so there are at most
									// 20 checks with up to 100 seconds of sleeping at 5000 ms, and
									// OnStop blocks for that time.
									for (int j=0; j<20; j++)
									{
										DebugMode(na.Process_Name + " 프로세스가 종료되었는지 확인 중 입니다.(반복횟수: " + (j+1) + ")" );
										if (File.Exists(strPIDPath + na.Process_Name + ".shutdown") == false)
										{
											doKill											= false;
											break;
										}
										else
										{
											System.Threading.Thread.Sleep(_AgentIntervalTime);
										}
									}
								}
								if (doKill == true)
								{
									// The process is looked up again by pid after the wait, and
									// Kill runs only when doKill is still true.
									EndProcess											= System.Diagnostics.Process.GetProcessById(int.Parse(na.Process_ID));	
									if (EndProcess != null)
									{
										EndProcess.Kill();
										EndMessage										= na.Process_Name + " 프로세스를 강제종료 합니다.";
										DebugMode(EndMessage);
										WriteLog.RecordEventLog(_ServiceName,EndMessage, EventLogEntryType.Warning);
									}
								}								
								else
								{
									//프로세스가 종료되었는데 PID 파일이 남아 있을 경우 삭제
									if (File.Exists(strPIDPath + na.Process_Name + ".pid") == true)
									{
										File.Delete(strPIDPath + na.Process_Name + ".pid");
										DebugMode(na.Process_Name + " 프로세스의 PID 파일을 삭제합니다.");
									}
								}		
							}
							catch (Exception pex)
							{
								DebugMode(na.Process_Name + " 프로세스 강제 종료작업이 실패하였습니다.");
								DebugMode("종료작업 실패 오류내용: " + pex.Message);						
								EndMessage											= na.Process_Name + " 프로세스 강제 종료작업이 실패하였습니다.";
								EndMessage											+= @"" + "\r\n" + "종료작업 실패 오류내용: " + pex.Message;
								WriteLog.RecordEventLog(_ServiceName,EndMessage, EventLogEntryType.Warning);								
							}								
						}
						else
						{
							// A SERVICE job without a pid is only logged.
							DebugMode("PID 파일의 내용이 없어 종료작업이 실패하였습니다. =>" + na.Process_Name + " / " + na.Process_ID);
						}
					}
				}		
			}
			DebugMode(_ServiceName + " 서비스를 종료합니다.");
		}

		/// <summary>
		/// 서비스 초기화
		/// </summary>
		/// <returns></returns>
		private bool InitProcess()
		{
			// A new collection is created on every call. Each *.ini in the NmailPHPAgent folder
			// becomes one job when its first line ends with "[NMAILPHPAGENT]"; any other file is
			// skipped with a warning. The result is true when at least one job was registered.
			_NmailAgentCollection		= new NmailAgentCollection();			

			//초기화 완료여부: true: 완료, false: 실패
			bool isCompleteInitialize	= false;			
			//실행 된 프로세스 번호
			string strProcessID			= "";			
			//NmailPHPAgent 환경변수 폴더 위치
			string strNmailAgentDir		= this._ProgramPath;
			// The folder path is kept without a trailing backslash, so later joins add "\\"
			// themselves.
			if (strNmailAgentDir.EndsWith("\\") == false)
			{
				strNmailAgentDir		+= @"" + "\\";
			}
			strNmailAgentDir			+= @"" + "NmailPHPAgent";

			DebugMode(_ServiceName + " 서비스 시작전 작업을 초기화 합니다.");

			//환경설정 폴더 경로가 있는지 확인
			if (Directory.Exists(strNmailAgentDir))
			{
				//환경변수 폴더가 존재하면
				DirectoryInfo dirInfo		= new DirectoryInfo(strNmailAgentDir);

				DebugMode(strNmailAgentDir + " 경로에 환경설정 파일을 가져옵니다.");

				//확장자가 ini인 환경변수 파일을 가져옴.
				foreach (FileInfo fInfo in dirInfo.GetFiles("*.ini"))
				{
					// Tracks whether the current file turned out to be a job file; a false value
					// at the end triggers the warning event below.
					bool isNmail			= false;
					DebugMode(fInfo.FullName + " 파일 정보를 가져옵니다.");
					//파일을 열음
					using (FileStream fstream = new FileStream(fInfo.FullName, FileMode.Open,FileAccess.Read, FileShare.None))
					using (StreamReader str = new StreamReader(fstream, Encoding.Default))
					{
						//파일의 내용을 모두 읽어 들임.
						string strReadLine	= str.ReadLine();
						// Only the first line is tested for the header. A blank first line or the
						// header on a later line makes the file a non-job file, while text before
						// the header, as in "x[NmailPHPAgent]", is accepted because the test uses
						// EndsWith.
						isNmail				= false;
						while (strReadLine != null)
						{
							//환경설정 파일과 NmailPHPAgent 환경설정 파일이 맞는지 확인
							if (strReadLine.ToUpper().EndsWith("[NMAILPHPAGENT]") == true)
							{
								isNmail = true;

								//NmailPHPAgent 환경설정 파일이 맞으면
								//클래스 생성 후 초기화 함.
								NmailAgent na			= new NmailAgent();
								// The job name is the file name without its last extension:
								// "mailer.ini" gives "mailer". It names the job's .pid, .status,
								// .shutdown and log files.
								string strServiceName	= fInfo.Name;
								int nPoint				= 0;
								nPoint					= strServiceName.LastIndexOf(".");
								if (nPoint > 0)
								{
									strServiceName		= strServiceName.Substring(0,nPoint);
								}
								na.Process_Name			= strServiceName;								
								
								DebugMode("------------------------------------------------------------------------------------------------------------------------------");
								// The inner loop consumes the rest of the file, so the outer
								// ReadLine afterwards returns null and the outer loop ends after
								// one job.
								while (strReadLine != null)
								{
									string strValue				= "";
									string strKey				= "";
									int nIntValue				= 0;
									nPoint						= 0;
									strReadLine					= str.ReadLine();
							
									if (strReadLine == null)
									{
										break;
									}
									// A line without '=' (or starting with '=') leaves key and
									// value empty, so section headers and comments are skipped.
									nPoint						= strReadLine.IndexOf("=");
							
									if (nPoint > 0)
									{
										// The key is upper-cased but not trimmed, so "PHPCLI =x"
										// produces the key "PHPCLI " and matches nothing.
										strKey					= strReadLine.Substring(0,nPoint).ToUpper();
										strValue				= strReadLine.Substring(nPoint+1);
										// One layer of quotes is stripped here; the branches below
										// strip one more, so "\"C:\php\php.exe\"" becomes
										// C:\php\php.exe.
										strValue				= CutFirstString(strValue, "\""); 
										strValue				= CutLastString(strValue, "\"");
									}

									// Blank keys or values are ignored, so such a setting keeps
									// the NmailAgent default.
									if (strKey.Trim().Length > 0 && strValue.Trim().Length > 0)
									{
										if (strKey.Equals("PHPCLI"))
										{
											strValue			= CutFirstString(strValue, "\""); 
											strValue			= CutLastString(strValue, "\"");
											na.PHP_Client		= strValue;
											DebugMode(na.Process_Name + " 프로세서 PHPCLI: " + strValue);
										}
										else if (strKey.Equals("PHPPARAMETERS"))
										{
											strValue			= CutFirstString(strValue, "\""); 
											strValue			= CutLastString(strValue, "\"");
											na.PHP_Parameters	= strValue;
											DebugMode(na.Process_Name + " 프로세서 PHPParameters: " + strValue);
										}
										else if (strKey.Equals("NMAILDIRECTORY"))
										{
											strValue			= CutFirstString(strValue, "\""); 
											strValue			= CutLastString(strValue, "\"");
											na.Nmail_Base_Directory	= strValue;
											DebugMode(na.Process_Name + " 프로세서 NmailDirectory: " + strValue);
										}
										else if (strKey.Equals("NMAILAPPDIRECTORY"))
										{
											strValue			= CutFirstString(strValue, "\""); 
											strValue			= CutLastString(strValue, "\"");
											na.Nmail_App_Directory	= strValue;
											DebugMode(na.Process_Name + " 프로세서 NmailAppDirectory: " + strValue);
										}
										else if (strKey.Equals("NMAILAPPPARAMETERS"))
										{
											strValue			= CutFirstString(strValue, "\""); 
											strValue			= CutLastString(strValue, "\"");
											na.Nmail_App_Parameters	= strValue;
											DebugMode(na.Process_Name + " 프로세서 NmailAppParameters: " + strValue);
										}
										else if (strKey.Equals("NMAILAPPTYPE"))
										{
											na.Nmail_Service_Type	= strValue;
											DebugMode(na.Process_Name + " 프로세서 서비스 형식(NmailAppType) : " + strValue);
										}
										else if (strKey.Equals("NMAILAPPHOURLYINTERVAL"))
										{
											// A non-numeric interval becomes 1.
											nIntValue				= ConvertIntValue(strValue, 1);
											na.Nmail_App_Hourly_Interval	= nIntValue;
											DebugMode(na.Process_Name + " 프로세서 실행간격 (시간 단위 - NmailHourlyInterval): " + strValue);
										}
										else if (strKey.Equals("NMAILAPPHOURLYSTART"))
										{
											// A non-numeric start minute becomes 10.
											nIntValue				= ConvertIntValue(strValue, 10);
											na.Nmail_App_Hourly_Start	= nIntValue;
											DebugMode(na.Process_Name + " 프로세서 매시간 실행되는 시간 (분 - NmailAppHourlyStart): " + strValue);
										}
										else if (strKey.Equals("NMAILAPPDAILYINTERVAL"))
										{
											// A non-numeric day interval becomes 1.
											nIntValue				= ConvertIntValue(strValue, 1);
											na.Nmail_App_Daily_Interval	= nIntValue;
											DebugMode(na.Process_Name + " 프로세서 실행되는 일자 (일 단위 - NmailAppDailyInterval): " + strValue);
										}
										else if (strKey.Equals("NMAILAPPDAILYSTART"))
										{
											strValue			= CutFirstString(strValue, "\""); 
											strValue			= CutLastString(strValue, "\"");
											// Kept as text such as "03:00"; GetProcessTime splits
											// it on ':' later.
											na.Nmail_App_Daily_Start	= strValue;
											DebugMode(na.Process_Name + " 프로세서 실행되는 시간 (지정된 시간 - NmailAppDailyStart): " + strValue);
										}
										else if (strKey.Equals("ENCODINGTYPE"))
										{
											strValue			= CutFirstString(strValue, "\""); 
											strValue			= CutLastString(strValue, "\"");
											na.Encoding_Type	= strValue;
											DebugMode(na.Process_Name + " 프로세스 환경설정 파일 출력 인코딩 형식: " + strValue);
										}	
									}
								}			

								//서비스 타입이 정해진 형식에 맞지 않으면 서비스 종료
								if (na.Nmail_Service_Type.ToUpper() != "SERVICE" && na.Nmail_Service_Type.ToUpper() != "TASK")
								{
									// Any type other than SERVICE or TASK, in any case, stops the
									// service.
									DebugMode(na.Process_Name + " 프로세스의 서비스형식이 잘못되었습니다.");
									DebugMode("서비스 형식은 Service/Task 두가지 형식만 사용할 수 있습니다.");
									DebugMode(na.Process_Name + " 프로세스 서비스 형식: " + na.Nmail_Service_Type);
									this.Stop();
								}	
										
																
								if (na.Nmail_Service_Type.ToUpper() == "SERVICE")
								{									
									// The relative name resolves to <program
									// folder>\NmailPHPAgent\<job>.pid; an absent file gives "".
									strProcessID				= GetPID("NmailPHPAgent" + "\\" + na.Process_Name);
									na.Process_ID				= strProcessID;
									//실행된 Process가 있는지 확인
									DebugMode(na.Process_Name + " 프로세스(" + strProcessID + ")가 실행되고 있는지 확인 합니다.");				
									//PID 파일명
									string strPIDFile			= na.Process_Name + ".pid";
									string strShutDownFile		= na.Process_Name + ".shutdown";

									//환경설정 값이 있는지 확인
									if (na.PHP_Client.Trim().Length <= 0 || na.PHP_Parameters.Trim().Length <= 0 || na.Nmail_Base_Directory.Trim().Length <= 0 || na.Nmail_App_Directory.Trim().Length <= 0 || na.Nmail_App_Parameters.Trim().Length <= 0 || na.Nmail_Service_Type.Trim().Length <= 0)
									{
										// All six settings must be non-blank for a SERVICE job;
										// otherwise they are logged and the service is stopped.
										DebugMode(na.Process_Name + " 프로세스 환경설정 값이 제대로 입력되지 않았습니다.");
										DebugMode("------------------------------------------------------------------------------------------------------------------------------");
										DebugMode("PHPCLI=" + na.PHP_Client);
										DebugMode("PHPParameters=" + na.PHP_Parameters);
										DebugMode("NmailDirectory=" + na.Nmail_Base_Directory);
										DebugMode("NmailAppDirectory=" + na.Nmail_App_Directory);
										DebugMode("NmailAddParameters=" + na.Nmail_App_Parameters);
										DebugMode("NmailAppType=" + na.Nmail_Service_Type);

										this.Stop();
									}

									//PID가 있으면
									if (strProcessID.Trim().Length > 0)
									{
										//PID에 해당하는 프로세스가 있는지 확인
										try
										{
											// int.Parse accepts surrounding white space, so a pid
											// file holding "1234\r\n" still parses. If no such
											// process exists, the stale .pid and .shutdown files
											// are deleted so the first tick starts the job fresh.
											System.Diagnostics.Process.GetProcessById(int.Parse(strProcessID));	
											//프로세스가 있으면
											DebugMode(na.Process_Name + " 프로세스(" + strProcessID + ")가 실행되고 있습니다.");
										}
										catch
										{
											//프로세서가 없으면
											//PID 파일의 존재 여부를 확인해서 기존 파일이 있으면 삭제함.(서비스 시작 후에 PID 파일을 검사해서 재실행함.)
											if (File.Exists(strNmailAgentDir + "\\" + strPIDFile) == true)
											{
												File.Delete(strNmailAgentDir + "\\" + strPIDFile);
												DebugMode(na.Process_Name + " 프로세스(" + strPIDFile + ")가 실행되지 않았습니다.");
												DebugMode(_ServiceName + " 서비스 시작을 위해 " + strPIDFile + " 파일을 삭제합니다.");		
											}
											//shutdown 파일이 있으면 파일 제거
											if (File.Exists(strNmailAgentDir + "\\" + strShutDownFile) == true)
											{
												File.Delete(strNmailAgentDir + "\\" + strShutDownFile);
												DebugMode(na.Process_Name + " 프로세스(" + strProcessID + ")가 실행되지 않았습니다.");
												DebugMode(_ServiceName + " 서비스 시작을 위해 " + strShutDownFile + " 파일을 삭제합니다.");		
											}
										}										
									}		
									else
									{
										// With no pid, leftover .pid and .shutdown files from a
										// previous run are removed before the timer handles the
										// job.
										na.Process_ID			= "";

										//PID 파일의 존재 여부를 확인해서 기존 파일이 있으면 삭제함.
										DebugMode(na.Process_Name + " 프로세스 PID가 없습니다.");
										DebugMode(na.Process_Name + " 프로세스 PID 파일 경로: " + @"" + strNmailAgentDir + "\\"  + strPIDFile);
										if (File.Exists(strNmailAgentDir + "\\" + strPIDFile) == true)
										{
											DebugMode("이전 작업에서 남아 있던 " + strPIDFile + " 파일을 삭제합니다.");
											File.Delete(strNmailAgentDir + "\\" + strPIDFile);
										}
										//ShutDown 파일의 존재 여부를 확인해서 기존 파일이 있으면 삭제함.
										DebugMode(na.Process_Name + " 프로세스 ShutDown 파일 경로: " + @"" + strNmailAgentDir + "\\" + strShutDownFile);
										if (File.Exists(strNmailAgentDir + "\\"  + strShutDownFile) == true)
										{
											DebugMode("이전 작업에서 남아 있던 " + strShutDownFile + " 파일을 삭제합니다.");
											File.Delete(strNmailAgentDir + "\\" + strShutDownFile);
										}
									}				
								}
								else if (na.Nmail_Service_Type.ToUpper() == "TASK")
								{
									// The first run time is computed once here; after each run,
									// the timer loop computes the next one.
									if (na.Next_Execute_Time.Trim() == "")
									{
										//다음 실행 시간 설정
										// Hourly is checked before daily, so a file with both
										// intervals above zero runs hourly; the timer loop uses
										// the same order. A TASK with neither above zero gets no
										// Next_Execute_Time.
										if (na.Nmail_App_Hourly_Interval > 0)
										{
											if (_DEBUG == true && _TASK_TIME.Trim().Length > 0)
											{
												// Debug path. The minute comes from TASK_TIME and
												// the hour from now plus the interval: TASK_TIME
												// "10:30", interval 1 and now 09:15:20 give today
												// 10:30:20.
												na.Next_Execute_Time	= GetNextProcessTime("H", na.Nmail_App_Hourly_Interval, "", _TASK_TIME);
											}
											else
											{
												// Normal path. With start minute 10 and now
												// 09:15:20, the candidate 09:10:20 has passed, so
												// GetNextProcessTime returns 10:10:20; at 09:05:20
												// the candidate 09:10:20 is kept.
												na.Next_Execute_Time	= GetProcessTime("H", na.Nmail_App_Hourly_Interval, "", "", na.Nmail_App_Hourly_Start.ToString());
											}
											DebugMode(na.Process_Name + " 프로세스의 실행 시간을 계산합니다.");
											DebugMode("실행 시간 간격(시간 단위): " + na.Nmail_App_Hourly_Interval.ToString());
											DebugMode("실행 시간(분 단위): " + na.Nmail_App_Hourly_Start.ToString());
											DebugMode("계산된 실행 시간: " + na.Next_Execute_Time);
											DebugMode(this._ErrMsg);
											this._ErrMsg			= "";
										}
										else if (na.Nmail_App_Daily_Interval > 0)
										{
											if (_DEBUG == true && _TASK_TIME.Trim().Length > 0)
											{
												na.Next_Execute_Time	= GetNextProcessTime("d", na.Nmail_App_Daily_Interval, "", _TASK_TIME);
											}
											else
											{
												// With DailyStart "03:00" and now 09:15:20, today
												// 03:00:20 has passed, so the result is the next
												// day's 03:00:20 for an interval of 1.
												na.Next_Execute_Time	= GetProcessTime("d", na.Nmail_App_Daily_Interval, "", na.Nmail_App_Daily_Start);
											}
											DebugMode(na.Process_Name + " 프로세스의 실행 시간을 계산합니다.");
											DebugMode("실행 일 간격(일 단위): " + na.Nmail_App_Daily_Interval.ToString());
											DebugMode("실행 시간: " + na.Nmail_App_Daily_Start.ToString());
											DebugMode("계산된 실행 시간: " + na.Next_Execute_Time);
											DebugMode(this._ErrMsg);
											this._ErrMsg			= "";
										}
									}
								}
								//그룹에 프로세스 객체를 등록함.
								DebugMode(na.Process_Name + " 프로세스를 " + _ServiceName + " 서비스 작업에 등록합니다.");
								// The job is registered even if Stop was called above for a bad
								// type or missing settings.
								_NmailAgentCollection.Add(na);							
			
								//환경설정 파일을 찾았을 경우
								isCompleteInitialize		= true;
							}
							else
							{
								//NmailPHPAgent 환경설정 파일이 아니면
								_ErrMsg						= fInfo.Name + " 파일을 NmailPHPAgent 환경설정 파일이 아닙니다.";
								// The non-job message stays in _ErrMsg and is written as a warning
								// event after the file is closed.
								DebugMode(_ErrMsg);
								isNmail					= false;
								break;
							}							
							strReadLine						= str.ReadLine();
						}

						if (isNmail == false)
						{
							WriteLog.RecordEventLog(_ServiceName,_ErrMsg, EventLogEntryType.Warning);
						}
					}
				}
			}
			else
			{
				// A missing job folder leaves the collection empty and makes OnStart stop the
				// service.
				_ErrMsg	= "NmailPHPAgent 경로를 찾을 수 없습니다.\r\n경로: " + strNmailAgentDir;
				DebugMode(_ErrMsg);
			}
			// A file that is not a job only gets its warning once a job is registered, so OnStop
			// still shuts the SERVICE jobs down.
			if (isCompleteInitialize == true)
			{
				_ErrMsg					= "";
			}
			// False when the folder is missing, holds no .ini files, or holds only non-job files.
			return isCompleteInitialize;
		}


		#region 자체 메서드
		/// <summary>
		/// Splits "HH:mm" into hour and minute and passes them to the five-argument overload. A
		/// value without ':' or with ':' at index 0 uses the current hour and minute, and a third
		/// part such as seconds is ignored.
		/// </summary>
		private string GetProcessTime(string dType, int interval, string startDay, string startTime)
		{
			string result		= "";
			string startHour	= "";
			string startMinute	= "";
			string[] splitData	= null;
			DateTime dt			= DateTime.Now;

			if (startTime.IndexOf(":") > 0)
			{
				splitData		= startTime.Split(':');
			
				startHour		= splitData[0];
				startMinute		= splitData[1];
			}
			else
			{
				startHour		= dt.Hour.ToString("00");
				startMinute		= dt.Minute.ToString("00");
			}
			result				= GetProcessTime(dType, interval, startDay, startHour, startMinute);
			return result;
		}

		/// <summary>
		/// Builds today's candidate time from the fields that dType lets the caller set ("m"
		/// minute, "H" hour and minute, "d" day, hour and minute); an unknown dType uses the
		/// current time throughout. A candidate at or before now is handed to GetNextProcessTime.
		/// </summary>
		private string GetProcessTime(string dType, int interval, string startDay, string startHour, string startMinute)
		{
			string result = "";
			DateTime dt = DateTime.Now;
			if (dType == "m")
			{				
				startDay						= dt.Day.ToString("00");
				startHour						= dt.Hour.ToString("00");
				startMinute						= GetDateValue("m", dt, startMinute);
			}
			else if (dType == "H")
			{
				startDay						= dt.Day.ToString("00");
				startHour						= GetDateValue("H", dt, startHour);
				startMinute						= GetDateValue("m", dt, startMinute);
			}
			else if (dType == "d")
			{
				startDay						= GetDateValue("d", dt, startDay);
				startHour						= GetDateValue("H", dt, startHour);
				startMinute						= GetDateValue("m", dt, startMinute);
			}
			else
			{
				startDay			= dt.Day.ToString("00");
				startHour			= dt.Hour.ToString("00");
				startMinute			= dt.Minute.ToString("00");
			}
			// Year, month and seconds always come from now, and the other fields come from the
			// strings above, giving "yyyy-MM-dd HH:mm:ss".
			result = dt.ToString("yyyy-MM") + "-" + startDay + " " + startHour + ":" + startMinute + ":" + dt.Second.ToString("00");
			// Equality counts as passed, so a candidate equal to now is also moved forward.
			if (dt >= DateTime.Parse(result))
			{
				result				= GetNextProcessTime(dType, interval, startDay, startHour, startMinute);
			}
			return result;
		}

		/// <summary>
		/// Normalises one date field to text. A blank value gives the current day, hour or minute;
		/// a number gives at least two digits ("5" becomes "05"); a non-number gives the current
		/// field. No range check is made, so "75" is returned as is, and an unknown dType gives
		/// "00".
		/// </summary>
		private string GetDateValue(string dType, DateTime dt, string value)
		{
			string result		= "";
			if (value.Trim() == "")
			{
				if (dType == "m")
				{
					result			= dt.Minute.ToString("00");
				}
				else if (dType == "H")
				{
					result			= dt.Hour.ToString("00");
				}
				else if (dType == "d")
				{
					result			= dt.Day.ToString("00");
				}
				else
				{
					result			= "00";
				}
			}
			else if (dType == "m")
			{
				try
				{
					int nValue		= int.Parse(value);
					result			= nValue.ToString();
					if (result.Length == 1)
					{
						result		= "0" + result;
					}
				}
				catch
				{
					result			= dt.Minute.ToString("00");
				}
			}
			else if (dType == "H")
			{
				try
				{
					int nValue		= int.Parse(value);
					result			= nValue.ToString();
					if (result.Length == 1)
					{
						result		= "0" + result;
					}
				}
				catch
				{
					result			= dt.Hour.ToString("00");
				}
			}
			else if (dType == "d")
			{
				try
				{
					int nValue		= int.Parse(value);
					result			= nValue.ToString();
					if (result.Length == 1)
					{
						result		= "0" + result;
					}
				}
				catch
				{
					result			= dt.Day.ToString("00");
				}
			}
			else
			{
				result				= "00";
			}
			return result;
		}

		/// <summary>
		/// Text-time front end for the five-argument overload. "HH:mm" is split on ':', while a
		/// value without a colon or a blank one uses the current hour and minute, unpadded.
		/// </summary>
		private string GetNextProcessTime(string dType, int interval, string startDay, string startTime)
		{
			string result = "";
			string[] splitData	= null;
			DateTime dt = DateTime.Now;

			if (startTime.Trim().Length > 0)
			{
				if (startTime.IndexOf(":") > 0)
				{
					splitData = startTime.Split(':');
				}
				else
				{
					splitData					= new string[2];
					splitData[0]				= dt.Hour.ToString();
					splitData[1]				= dt.Minute.ToString();
				}
				result							= GetNextProcessTime(dType, interval, startDay, splitData[0], splitData[1]);
			}
			else
			{
				result							= GetNextProcessTime(dType, interval, startDay, dt.Hour.ToString(), dt.Minute.ToString());
			}
			return result;
		}

		/// <summary>
		/// Shifts now by the interval in the unit named by dType and takes the shifted day, and for
		/// "H" the shifted hour, from it; the other fields come from the caller. In debug mode the
		/// shift happens only when the caller supplied the minute ("m", "H") or day ("d").
		/// </summary>
		private string GetNextProcessTime(string dType, int interval, string startDay, string startHour, string startMinute)
		{
			string result = "";
			DateTime dt = DateTime.Now;			
			if (dType == "m")
			{
				if (_DEBUG == false)	//디버그 모드가 아니거나 이벤트 로그 시간이 입력되었을 때
				{
					dt						= dt.AddMinutes(interval);
				}
				else if (_DEBUG == true && startMinute.Trim().Length > 0)
				{
					dt						= dt.AddMinutes(interval);
				}
				startDay					= dt.Day.ToString("00");
				startHour					= dt.Hour.ToString("00");
				startMinute					= dt.Minute.ToString("00");
			}
			else if (dType == "H")
			{
				if (_DEBUG == false)	//디버그 모드가 아니거나 이벤트 로그 시간이 입력되었을 때
				{
					dt						= dt.AddHours(interval);
				}
				else if (_DEBUG == true && startMinute.Trim().Length > 0)
				{
					dt						= dt.AddHours(interval);
				}
				startDay					= dt.Day.ToString("00");
				startHour					= dt.Hour.ToString("00");
				// For "H" only the minute is kept from the caller and padded: now 14:40:07,
				// interval 2 and minute "5" give 16:05:07.
				if (startMinute.Length == 1)
				{
					startMinute				= "0" + startMinute;
				}
			}
			else if (dType == "d")
			{
				if (_DEBUG == false)	//디버그 모드가 아니거나 이벤트 로그 시간이 입력되었을 때
				{
					dt						= dt.AddDays(interval);
				}
				else if (_DEBUG == true && startDay.Trim().Length > 0)
				{
					dt						= dt.AddDays(interval);
				}
				// For "d" the caller's hour and minute are used unpadded; the day, month and year
				// all come from the shifted date, so a shift past month end stays consistent.
				startDay					= dt.Day.ToString("00");
			}		
			else
			{
				if (startDay.Trim() == "")
				{
					startDay				= dt.Day.ToString("00");
				}
				if (startHour.Trim() == "")
				{
					startHour				= dt.Hour.ToString("00");
				}
				if (startMinute.Trim() == "")
				{
					startMinute				= dt.Minute.ToString("00");
				}
			}

			// Year, month and seconds come from the shifted time; the seconds are not zeroed,
			// which is harmless because TASK checks compare only up to the minute.
			result = dt.ToString("yyyy-MM") + "-" + startDay + " " + startHour + ":" + startMinute + ":" + dt.Second.ToString("00");

			return result;
		}

		/// <summary>
		/// 환경설정 파일에 정의한 PID 파일을 읽어서 프로세스 처리번호를 가져옴.
		/// </summary>
		/// <param name="processName"></param>
		/// <returns></returns>
		private string GetPID(string processName)
		{
			// processName is relative to the program folder: "NmailPHPAgent\mailer" reads
			// <base>\NmailPHPAgent\mailer.pid, the name every other caller uses. Returns "" when
			// the file is absent. The file is opened with FileShare.None, and an IOException from
			// the open is not caught here. This class only reads and deletes .pid files.
			string strProcessID			= "";
			// Same base folder as _ProgramPath, with the trailing backslash ensured again.
			string strPIDDir			= this._ProgramPath;
			if (strPIDDir.EndsWith(@"" + "\\") == false)
			{
				strPIDDir				+= @"" + "\\";
			}

			//프로세스명에 PID 파일 확장자명이 없으면 붙임.
			if (processName.ToUpper().EndsWith(".PID") == false)
			{
				// A name that already ends in ".pid" in any case is used unchanged.
				processName				+= ".pid";
			}

			DebugMode(processName + " 프로세스의 PID 파일 전체 경로: " + strPIDDir + processName);

			//프로세스의 PID 파일이 있는지 검사
			if (File.Exists(strPIDDir + processName) == true)
			{
				//PID 파일이 있으면 파일의 내용을 읽어들임
				using (FileStream fstream = new FileStream(strPIDDir + processName, FileMode.Open,FileAccess.Read, FileShare.None))
				{
					//파일의 크기만 큼 바이트 배열을 선언하고 데이터를 읽어들인 후 PID 파일의 내용을 문자열로 반환함.
					byte[] buffer		= new byte[fstream.Length];
					// The whole file is decoded with the system default encoding and returned
					// untrimmed, so callers test Trim().Length and rely on int.Parse ignoring
					// surrounding white space.
					fstream.Read(buffer, 0, buffer.Length);
					strProcessID		= System.Text.Encoding.Default.GetString(buffer);
				}
			}
			DebugMode(processName + " 프로세스의 PID: " + strProcessID);
			return strProcessID;
		}

		/// <summary>
		/// 프로세스 시작 명령에 대해 프로세스 실행을 확인함(타이머 엘리멘트에 의해 비동기 메서드로 동작함)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MonitoringTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Runs on every timer tick. For each job it refreshes the pid from its .pid file and
			// checks whether that pid is a live PHP process, then applies the SERVICE restart
			// rules or the TASK schedule.
			string strNmailPHPDir		= this._ProgramPath;
			string strErrMsg			= "";
			Hashtable htPIDTable		= new Hashtable();
			DateTime dt					= DateTime.Now;

			//마지막에 "\\"가 있는지 확인하여 "\\"으로 처리
			if (strNmailPHPDir.EndsWith(@"" + "\\") == false)
			{
				strNmailPHPDir			+= @"" + "\\";
			}
			//NmailPHP 설정 파일 경로 만듬
			strNmailPHPDir				+= @"" + "NmailPHPAgent" + "\\";
			
			//등록된 프로세스 수 만큼 반복
			DebugMode(_ServiceName + " 서비스에 등록된 서비스 갯수: " + this._NmailAgentCollection.Count.ToString());
			DebugMode("------------------------------------------------------------------------------------------------------------------------------");

			foreach (NmailAgent na in _NmailAgentCollection)
			{
				string strProcessID						= na.Process_ID;
				string strCheckedProcess				= na.Process_Name;				
				bool isRunProcess						= false;
				//로그 폴더 경로 생성
				_LogPath	= na.Nmail_Base_Directory + @"" + "\\weblogs";

				string strExecuteProgram				= na.PHP_Client;
				// With PHPParameters "-f", NmailDirectory "C:\app" and NmailAppParameters
				// "run.php", the arguments are "-f C:\app\run.php".
				string strArguments						= na.PHP_Parameters + " " + na.Nmail_Base_Directory + @"" + "\\" + na.Nmail_App_Parameters;

				DebugMode("------------------------------------------------------------------------------------------------------------------------------");
				//실행된 프로세스가 있는지 확인
				strProcessID							= GetPID("NmailPHPAgent" + "\\" + strCheckedProcess);
				//프로세스 PID가 있으면
				if (strProcessID.Trim().Length > 0)
				{
					//PID 값을 다시 설정함.
					na.Process_ID						= strProcessID;
				}
				if (na.Nmail_Service_Type.ToUpper() == "SERVICE")
				{
					DebugMode(strCheckedProcess + " 프로세스 처리 작업을 시작합니다.");
					DebugMode(strCheckedProcess + " 프로세스 PID 파일에서 가져온 PID: " + strProcessID);
				}
				if (strProcessID.Trim().Length > 0)
				{
					//프로세스가 있는지 확인
					try
					{
						// The job counts as running only when the pid is alive and its process
						// name occurs in the PHP_Client file name; an unknown pid throws and
						// leaves isRunProcess false.
						Process EndProcess					= System.Diagnostics.Process.GetProcessById(int.Parse(strProcessID));
						DebugMode(strCheckedProcess + " 프로세스가 실행중인지 확인합니다.");
						//프로세스 ID가 존재하고 프로세스 ID에 해당하는 프로세스가 있으면
						if (Path.GetFileName(strExecuteProgram).IndexOf(EndProcess.ProcessName) >= 0)
						{
							DebugMode(strCheckedProcess + " 프로세스(" + strProcessID + ")가 실행중입니다.");
							isRunProcess				= true;
						}
					}
					catch
					{
						//실패한 경우는 프로세스가 없는 경우임.
					}
				}

				if (na.Nmail_Service_Type.ToUpper() == "SERVICE")
				{
					//SERVICE 형식의 프로세스에 대해서 처리
					//서비스가 초기화 된 상태 파일이 있는지 확인
					FileInfo fiRestart = new FileInfo(strNmailPHPDir + "" + na.Process_Name + ".status");

					//프로세스의 작업여부를 확인하기 위해서 상태 파일이 있는 경우는
					//상태 파일이 수정된 시간을 확인하여 마지막 처리 시간이 1시간을 초과한 경우는 재실행명령을 내림
					//상태 파일이 없는 경우는 PID 파일을 삭제하고 재실행 명령을 내림
					DebugMode(strCheckedProcess + " 프로세스 상태파일을 확인합니다.");

					try
					{
						//상태 파일이 있으면
						if (fiRestart.Exists == true)
						{
							//상태 파일의 최종 수정 시간을 확인
							DateTime dtSubProc											= DateTime.Now.AddSeconds(-3600);						
							DebugMode(strCheckedProcess + " 프로세스 상태파일 마지막 액세스 시간이 1시간이 지났는지 확인합니다.");
							DebugMode("현재 시간: " + dt.ToString());
							DebugMode("마지막 액세스 시간: " + fiRestart.LastAccessTime.ToString());
							DebugMode("실행결과: " + (dtSubProc >= fiRestart.LastAccessTime).ToString());
							//상태파일 시간이 1시간이 지난 경우
							if (dtSubProc >= fiRestart.LastWriteTime)
							{
								// Stall handling spans several ticks. At count 0 this writes
								// <name>.shutdown and moves to 1. While that file exists, each
								// tick adds 1. At 20 the job is killed (still running) or
								// relaunched (not running), and the count returns to 0. If the
								// job removes the file, the count stays where it is.
								if (na.Execute_Count == 0)
								{
									//재기동 명령어 생성
									File.Create(strNmailPHPDir + na.Process_Name + ".shutdown").Close();
									na.Execute_Count++;
									

									strErrMsg												= strCheckedProcess + " 프로세스가 작동하지 않아 종료 작업을 진행합니다.";
									DebugMode(strErrMsg);
									WriteLog.RecordEventLog(_ServiceName, strErrMsg, EventLogEntryType.Warning);
								}
								//연속 20회 동안 종료되지 않을 경우 (20회 * 5초 = 100초) 프로세스를 강제 종료하거나 처음부터 다시 시작함.
								else if (na.Execute_Count >= 20)
								{
									
									// A job killed here is relaunched 20 checks later, when its
									// pid no longer belongs to a running PHP process.
									if (isRunProcess == true)
									{
										try
										{
											// The kill uses the stored Process_ID, which the pid
											// refresh at the top of this tick keeps current.
											Process TProc			= System.Diagnostics.Process.GetProcessById(int.Parse(na.Process_ID));
											DebugMode(strCheckedProcess + " 프로세스 종료 작업을 진행한" + (na.Execute_Count * 5) + " 초 동안 " + na.Execute_Count.ToString() + " 회 대기하였으나 종료되지 않았습니다.");
											DebugMode(strCheckedProcess + " 프로세스를 강제 종료 합니다.");
											WriteLog.RecordEventLog(_ServiceName, strErrMsg, EventLogEntryType.Warning);
											TProc.Kill();
											strErrMsg	= strCheckedProcess + " 프로세스을 강제 종료하였습니다.";
											DebugMode(strErrMsg);
											WriteLog.RecordEventLog(_ServiceName, strErrMsg, EventLogEntryType.Warning);
										}
										catch(Exception ex)
										{
											DebugMode(strCheckedProcess + " 프로세스를 강제 종료하는 도중 오류가 발생했습니다.");
											DebugMode("프로세스 ID: " + na.Process_ID);
											DebugMode("프로세스 종료작업 진행 시간: " + (na.Execute_Count * 5) + " 초");
											DebugMode("프로세스 종료작업 횟수: " + na.Execute_Count.ToString() + " 회");
											DebugMode("오류내용: " + ex.Message);
											DebugMode("오류위치: " + ex.StackTrace);
											strErrMsg	= strCheckedProcess + " 프로세스를 강제 종료하는 도중 오류가 발생했습니다." + @"" + "\r\n"
														+ "프로세스 ID: "  + na.Process_ID + @"" + "\r\n"
														+ "프로세스 종료작업 진행 시간: " + (na.Execute_Count * 5) + " 초" + @"" + "\r\n"
														+ "프로세스 종료작업 횟수: "  + na.Execute_Count.ToString() + " 회" + @"" + "\r\n"
														+ "오류내용: " + ex.Message + @"" + "\r\n"
														+ "오류위치: " + ex.StackTrace;
											WriteLog.RecordEventLog(_ServiceName, strErrMsg, EventLogEntryType.Information);
										}
									}
									else
									{
										// The pid is not a live PHP process, so the job is started
										// again after any leftover .shutdown file is removed.
										DebugMode(na.Process_ID + " 프로세스 PID가 존재하지 않아 서비스를 재시작 합니다.");
										//ShutDown 파일이 있으면 먼저 제거함.
										if (File.Exists(strNmailPHPDir + na.Process_Name + ".shutdown") == true)
										{
											DebugMode(strCheckedProcess + ".ShutDown 파일을 삭제합니다.");
											File.Delete(strNmailPHPDir + strCheckedProcess + ".shutdown");
										}
										//서비스 실행
										if (File.Exists(na.PHP_Client) == true)
										{
											//서비스 시작 
											bool isExec = ProcessRun(na, dt, strExecuteProgram, strArguments);
											if (isExec == true)
											{
												DebugMode(strCheckedProcess + " 서비스 실행명령: " + strExecuteProgram + " " + strArguments);
												DebugMode(strCheckedProcess + " 프로세스가 시작되었습니다.");
												strErrMsg	= na.Process_ID + " 프로세스 PID가 존재하지 않아 서비스를 재시작 합니다." + @"" + "\r\n" 
															+ strCheckedProcess + " 프로세스가 시작되었습니다." + @"" + "\r\n" 
															+ "서비스 실행명령: " + strExecuteProgram + " " + strArguments;
											}
											//서비스 시작이 실패해도 로그는 기록함.
											WriteLog.RecordEventLog(_ServiceName, strErrMsg, EventLogEntryType.Information);
										}
										else
										{
											// A missing PHP executable is fatal: _ErrMsg is set
											// before Stop, so OnStop logs it and leaves the other
											// jobs running.
											_ErrMsg = na.Process_Name + " 서비스를 실행하는 도중 PHP.exe 파일이 없어 실행 할 수 없습니다.\r\nPHPCLI 전체경로: " + na.PHP_Client;
											this.Stop();
										}
									}
									//초기화
									na.Execute_Count		= 0;
								}
								//shutdown 파일이 있으면 재실행 대기 중으로 파악함.
								else if (File.Exists(strNmailPHPDir + na.Process_Name + ".shutdown") == true)
								{
									na.Execute_Count++;
									strErrMsg												= strCheckedProcess + " 프로세스 종료 작업을 진행한 " + (na.Execute_Count * 5) + " 초 동안 " + na.Execute_Count.ToString() + " 회 종료 작업이 대기하였습니다.";
									DebugMode(strErrMsg);
									WriteLog.RecordEventLog(_ServiceName, strErrMsg, EventLogEntryType.Information);
								}
							}
							//상태 파일의 시간이 정해진 시간을 초과하지 않았는데 실행중인 프로세스가 없으면
							else if (!isRunProcess)
							{
								// Status is fresh but no PHP process holds the pid, so the stale
								// files are removed and the job is relaunched at once, without the
								// shutdown handshake.
								DebugMode(strCheckedProcess + " 프로세스 상태파일 마지막 액세스 시간이 1시간이 지나지 않았습니다.");
								DebugMode(strCheckedProcess + " 프로세스가 실행되고 있지 않습니다.");
								DebugMode(strCheckedProcess + " 프로세스를 다시 실행합니다.");
								//PID 파일명
								string strPIDFile			= na.Process_Name + ".pid";
								string strShutDownFile		= na.Process_Name + ".shutdown";

								//PID 파일의 존재 여부를 확인해서 기존 파일이 있으면 삭제함.(서비스 시작 후에 PID 파일을 검사해서 재실행함.)
								if (File.Exists(strNmailPHPDir + "\\" + strPIDFile) == true)
								{
									File.Delete(strNmailPHPDir + "\\" + strPIDFile);
									DebugMode(na.Process_Name + " 프로세스(" + strPIDFile + ")가 실행되지 않았습니다.");
									DebugMode(_ServiceName + " 서비스 시작을 위해 " + strPIDFile + " 파일을 삭제합니다.");		
								}
								//shutdown 파일이 있으면 파일 제거
								if (File.Exists(strNmailPHPDir + "\\" + strShutDownFile) == true)
								{
									File.Delete(strNmailPHPDir + "\\" + strShutDownFile);
									DebugMode(na.Process_Name + " 프로세스(" + na.Process_ID + ")가 실행되지 않았습니다.");
									DebugMode(_ServiceName + " 서비스 시작을 위해 " + strShutDownFile + " 파일을 삭제합니다.");		
								}


								if (File.Exists(na.PHP_Client) == true)
								{
									//서비스 시작 
									bool isExec = ProcessRun(na, dt, strExecuteProgram, strArguments);
									if (isExec == true)
									{
										DebugMode(strCheckedProcess + " 서비스 실행명령: " + strExecuteProgram + " " + strArguments);
										DebugMode(strCheckedProcess + " 프로세스가 시작되었습니다.");
									}
									else
									{
										// This message reaches the event log only in debug mode.
										strErrMsg													= strCheckedProcess + " 프로세스를 실행하지 못했습니다.";
									}

									//디버그 모드인 경우만 이벤트 로그에 저장
									if (_DEBUG == true && strErrMsg != "")
									{
										WriteLog.RecordEventLog(_ServiceName, strErrMsg, EventLogEntryType.Information);
									}
								}
								else
								{
									_ErrMsg = na.Process_Name + " 프로세스를 실행하는 도중 PHP 실행파일이 존재하지 않아 서비스를 종료합니다.\r\n프로세스 명: " + na.Process_Name + "\r\nPHP 실행파일 경로: " + na.PHP_Client;
									this.Stop();
								}									
							}
						}
						//상태 파일이 없으면
						else
						{
							//PID 파일이 있으면 삭제
							if (File.Exists(strNmailPHPDir + na.Process_Name + ".pid") == true)
							{
								// Without a status file, any .pid file is removed and the job is
								// launched.
								File.Delete(strNmailPHPDir + na.Process_Name + ".pid");
								DebugMode(na.Process_Name + " 프로세스의 PID 파일을 삭제합니다.");
							}
							DebugMode(strCheckedProcess + " 프로세스를 실행합니다.");

							if (File.Exists(na.PHP_Client) == true)
							{
								//서비스 시작 
								bool isExec = ProcessRun(na, dt, strExecuteProgram, strArguments);
								if (isExec == true)
								{
									DebugMode(strCheckedProcess + " 서비스 실행명령: " + strExecuteProgram + " " + strArguments);
									DebugMode(strCheckedProcess + " 프로세스가 시작되었습니다.");
								}
								else
								{
									strErrMsg													= strCheckedProcess + " 프로세스를 실행하지 못했습니다.";
								}

								//디버그 모드인 경우만 이벤트 로그에 저장
								if (_DEBUG == true && strErrMsg != "")
								{
									WriteLog.RecordEventLog(_ServiceName, strErrMsg, EventLogEntryType.Information);
								}
							}
							else
							{
								_ErrMsg = na.Process_Name + " 프로세스를 실행하는 도중 PHP 실행파일이 존재하지 않아 서비스를 종료합니다.\r\n프로세스 명: " + na.Process_Name + "\r\nPHP 실행파일 경로: " + na.PHP_Client;
								this.Stop();
							}
						}
					}
					catch (Exception ex)
					{
						// Errors in SERVICE handling are written only to the debug log, and the
						// loop goes on to the next job.
						DebugMode(ex.Message);
					}
				}// service end
				else if (na.Nmail_Service_Type.ToUpper() == "TASK")
				{					
					//TASK 형식의 프로세스에 대해서 처리
					DebugMode(strCheckedProcess + " 프로세스 작업시간 간격: " + na.Nmail_App_Hourly_Interval.ToString());
					// Next_Execute_Time is compared at minute precision. Several 5-second ticks
					// fall inside the matching minute, so Process_Executed, set by ProcessRun,
					// makes sure the job starts only once.
					string strSetDate													= DateTime.Parse(na.Next_Execute_Time).ToString("yyyy-MM-dd HH:mm");
					//시간 단위 작업을 수행할 경우
					if (na.Nmail_App_Hourly_Interval > 0)
					{
						DebugMode("실행여부: " + na.Process_Executed);
						DebugMode("현재시간: " + dt.ToString("yyyy-MM-dd HH:mm"));
						DebugMode(strCheckedProcess + " 프로세스 작업시간: " + strSetDate);
						DebugMode("비교 실행결과: " + (dt.ToString("yyyy-MM-dd HH:mm") == strSetDate));
						//NmailPHPAgent 프로세스 처리를 실행했는지 여부
						if (na.Process_Executed == false && dt.ToString("yyyy-MM-dd HH:mm") == strSetDate)
						{
							//Task 프로세스 실행
							DebugMode(strCheckedProcess + " 프로세스를 실행합니다.");
							//실행 파일이 있는지 확인
							if (File.Exists(strExecuteProgram) == true)
							{
								try
								{									
									bool isExec = ProcessRun(na, dt, strExecuteProgram, strArguments);
									if (isExec == true)
									{
										DebugMode(strCheckedProcess + " 서비스 실행명령: " + strExecuteProgram);
										DebugMode(strCheckedProcess + " 서비스 인자값: " + strArguments);
										DebugMode(strCheckedProcess + " 프로세스가 시작되었습니다.");
									}
									else
									{
										strErrMsg													= strCheckedProcess + " 프로세스를 실행하지 못했습니다.";
									}
									//실패/성공 모두 기록함.
									if (strErrMsg != "")
									{
										WriteLog.RecordEventLog(_ServiceName, strErrMsg, EventLogEntryType.Information);
									}
								}
								catch (Exception ex)
								{
									DebugMode(strCheckedProcess + " 프로세스를 실행하는 도중 오류가 발생했습니다.");
									DebugMode("오류위치: " + ex.StackTrace);
									strErrMsg									= strCheckedProcess + " 프로세스를 실행하는 도중 오류가 발생했습니다." + @"" + "\r\n"
																				+ "오류내용: " + ex.Message + @"" + "\r\n"
																				+ "오류위치: " + ex.StackTrace;
								}
							}
							else
							{	
								// A missing executable is fatal for the whole service.
								this._ErrMsg	= na.Process_Name + " 프로세스를 실행하는 도중 PHP 실행파일이 존재하지 않아 서비스를 종료합니다." + @"" + "\r\n"
											+ "프로세스 명: " + na.Process_Name + @"" + "\r\n"
											+ "실행파일 경로: " + strExecuteProgram;

								DebugMode(_ErrMsg);								
								this.Stop();
							}								

						}
						else if (na.Process_Executed == true)
						{
							//NmailPHPAgent 프로세스가 처리 되었으면
							//다음 실행시간 계산
							na.Process_Executed							= false;
							// Runs on the first tick after a launch; it resets the flag and
							// schedules the next run from the current time: start minute 10 and
							// interval 1 after a run at 10:10 give 11:10.
							na.Next_Execute_Time						= GetNextProcessTime("H", na.Nmail_App_Hourly_Interval, "", "", na.Nmail_App_Hourly_Start.ToString());
							DebugMode(strCheckedProcess + " 프로세스의 다음 작업(실행) 시간을 계산합니다.");
							DebugMode("실행 시간 간격(시간 단위): " + na.Nmail_App_Hourly_Interval.ToString());
							DebugMode("실행 시간(분 단위): " + na.Nmail_App_Hourly_Start.ToString());
							DebugMode("계산된 실행 시간: " + na.Next_Execute_Time);
						}
					}
					//일자 단위 작업을 수행할 경우
					else if (na.Nmail_App_Daily_Interval > 0)
					{
						DebugMode("실행여부: " + na.Process_Executed);
						DebugMode("현재시간: " + dt.ToString("yyyy-MM-dd HH:mm"));
						DebugMode(strCheckedProcess + " 프로세스 작업시간: " + strSetDate);
						DebugMode("비교 실행결과: " + (dt.ToString("yyyy-MM-dd HH:mm") == strSetDate));
						//NmailPHPAgent 프로세스 처리를 실행했는지 여부
						if (na.Process_Executed == false && dt.ToString("yyyy-MM-dd HH:mm") == strSetDate)
						{
							//Task 프로세스 실행
							DebugMode(strCheckedProcess + " 프로세스 작업을 시작합니다.");
							
							//실행 파일이 있는지 확인
							if (File.Exists(strExecuteProgram) == true)
							{
								try
								{									
									bool isExec = ProcessRun(na, dt, strExecuteProgram, strArguments);
									if (isExec == true)
									{
										DebugMode(strCheckedProcess + " 서비스 실행명령: " + strExecuteProgram);
										DebugMode(strCheckedProcess + " 서비스 인자값: " + strArguments);
										DebugMode(strCheckedProcess + " 프로세스가 시작되었습니다.");
									}
									else
									{
										strErrMsg													= strCheckedProcess + " 프로세스를 실행하지 못했습니다.";
									}
									//실패/성공 모두 기록함.
									if (strErrMsg != "")
									{
										WriteLog.RecordEventLog(_ServiceName, strErrMsg, EventLogEntryType.Information);
									}
								}
								catch (Exception ex)
								{
									DebugMode(strCheckedProcess + " 프로세스를 실행하는 도중 오류가 발생했습니다.");
									DebugMode("오류위치: " + ex.StackTrace);
								}
							}
							else
							{	
								// A missing executable is fatal for the whole service.
								this._ErrMsg	= na.Process_Name + " 프로세스를 실행하는 도중 PHP 실행파일이 존재하지 않아 서비스를 종료합니다." + @"" + "\r\n"
											+ "프로세스 명: " + na.Process_Name + @"" + "\r\n"
											+ "실행파일 경로: " + strExecuteProgram;

								DebugMode(_ErrMsg);								
								this.Stop();
							}

						}
						else if (na.Process_Executed == true)
						{
							//NmailPHPAgent 프로세스가 처리 되었으면
							na.Process_Executed							= false;
							//다음 실행시간 계산
							na.Next_Execute_Time						= GetNextProcessTime("d", na.Nmail_App_Daily_Interval, "", na.Nmail_App_Daily_Start);
							DebugMode(strCheckedProcess + " 프로세스의 다음 작업(실행) 시간을 계산합니다.");
							DebugMode("실행 일 간격(일 단위): " + na.Nmail_App_Daily_Interval.ToString());
							DebugMode("실행 시간: " + na.Nmail_App_Daily_Start.ToString());
							DebugMode("계산된 실행 시간: " + na.Next_Execute_Time);
						}
					}
				}
			}			
		}

		/// <summary>
		/// Starts the job with redirected output. A SERVICE job is read asynchronously by the
		/// capture handlers, and the method returns at once. A TASK job is read here until it exits
		/// and its output is appended to a dated file. The result is true when no exception
		/// occurred.
		/// </summary>
		private bool ProcessRun(NmailAgent nmailAgent, DateTime ToDate, string strExecuteProgram, string strArguments)
		{
			string strCheckedProcess							= nmailAgent.Process_Name;
			bool isResult										= false;
			string retValue										= "";
			// Output is decoded as euc-kr unless the job's ENCODINGTYPE names another encoding; an
			// unknown name keeps euc-kr.
			Encoding Enc										= Encoding.GetEncoding("euc-kr");

			if (nmailAgent.Encoding_Type.Trim().Length > 0)
			{
				try
				{
					if (nmailAgent.Encoding_Type.ToUpper() == "UTF-8" || nmailAgent.Encoding_Type.ToUpper() == "UTF8")
					{
						Enc											= Encoding.UTF8;
					}
					else
					{
						Enc											= Encoding.GetEncoding(nmailAgent.Encoding_Type);
					}
				}
				catch
				{
				}
			}

			try
			{
				ProcessStartInfo psInfo							= new ProcessStartInfo(strExecuteProgram);
				psInfo.Arguments								= strArguments;
				// Redirecting standard output and error requires UseShellExecute to be false.
				psInfo.UseShellExecute							= false;
				psInfo.RedirectStandardOutput					= true;
				psInfo.RedirectStandardError					= true;
				psInfo.StandardErrorEncoding					= Enc;
				psInfo.StandardOutputEncoding					= Enc;

				Process PHPProcess								= new Process();
				PHPProcess.StartInfo							= psInfo;

				if (nmailAgent.Nmail_Service_Type.ToUpper() == "SERVICE")
				{
					// Handlers must be attached before Start, and the Begin calls after it, for
					// the asynchronous line events to arrive.
					PHPProcess.OutputDataReceived					+= new DataReceivedEventHandler(CapturingOutput);
					PHPProcess.ErrorDataReceived					+= new DataReceivedEventHandler(CapturingError);						
					PHPProcess.Start();
					PHPProcess.BeginOutputReadLine();
					PHPProcess.BeginErrorReadLine();
				}
				else if (nmailAgent.Nmail_Service_Type.ToUpper() == "TASK")
				{					
					PHPProcess.Start();
					// Standard error is read and dropped in the background, so a task that
					// writes much to it does not block on a full pipe.
					PHPProcess.BeginErrorReadLine();
					// Set right after Start, so the next tick reschedules the job even if reading
					// its output fails later.
					nmailAgent.Process_Executed					= true;
					
					StreamReader Results;
					string CaptureOut;
					DateTime dtStart							= PHPProcess.StartTime;

					DebugMode(dtStart.ToString("yyyy-MM-dd HH:mm:ss") + " " + strCheckedProcess + " 프로세스 실행" );

					Results										= PHPProcess.StandardOutput;
					DebugMode("프로세스 출력값 설정");
					// Reads standard output until the stream closes, then waits up to a second for
					// the exit and repeats until HasExited is true.
					do
					{
						CaptureOut								= Results.ReadLine();
						while (CaptureOut != null)
						{
							retValue							= retValue + CaptureOut + "\r\n";
							CaptureOut							= Results.ReadLine();
						}
						PHPProcess.WaitForExit(1000);
						DebugMode("프로세스 종료코드: " + PHPProcess.ExitCode.ToString());
						DebugMode("프로세스 종료확인: " + PHPProcess.HasExited);
					}
					while (PHPProcess.HasExited == false);
					DebugMode(retValue);


					DebugMode(PHPProcess.ExitTime.ToString("yyyy-MM-dd HH:mm:ss") + " " + strCheckedProcess + " 프로세스 실행 종료 (종료코드: " + PHPProcess.ExitCode.ToString() + ")" );
					// TASK output goes to <program folder>webLogs\<job>-yyyyMMdd.txt, dated by the
					// tick time; SERVICE output goes to the job's own weblogs folder instead.
					string fileDir								= _ProgramPath + "webLogs";
					string fileName								= strCheckedProcess + "-" + ToDate.ToString("yyyyMMdd") + ".txt";
					ProcessLog(fileDir + @"" + "\\" + fileName, retValue, Enc);
				}
				isResult										= true;
			}
			catch (Exception ex)
			{
				DebugMode(strCheckedProcess + " 서비스를 실행하는 도중 오류가 발생했습니다.");
				DebugMode("오류 메세지: " + ex.Message);
				DebugMode("오류위치: " + ex.StackTrace);
			}
			return isResult;
		}

		/// <summary>
		/// 표준 출력(오류가 발생하지 않는 상황)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CapturingOutput(object sender, DataReceivedEventArgs e)
		{
			//프로세스 ID
			string strProcessID				= "";
			//로그 파일명
			string strLogFile				= "";
			//NmailPHPAgent 폴더
			string strNmailPHPDir			= this._ProgramPath + @"" + "NmailPHPAgent";
			//프로세스 ID가 찾은 여부 (true: 찾음, false: 찾지 못함)
			bool isExistProcess				= false;
			int nPoint						= 0;
			string strEncoding				= "";
			// Runs on a background thread for each output line of a SERVICE job. It finds the job
			// by matching the sender's pid against every .pid file, uses that job's ENCODINGTYPE,
			// and appends the line to <base>\weblogs\<job>-yyyyMMdd.txt; these lookups are
			// repeated for every line.
			Encoding Enc					= Encoding.GetEncoding("euc-kr");

			try
			{
				Process TmpProc				= (Process)sender;
				strProcessID				= TmpProc.Id.ToString();

				//프로세스 PID로 파일을 검색하여 프로세스 명을 일치여부에 따라 로그 파일명을 설정함.
				DirectoryInfo dirInfo		= new DirectoryInfo(strNmailPHPDir);

				//확장자가 pid인 프로세스 PID 파일을 가져옴.
				foreach (FileInfo fInfo in dirInfo.GetFiles("*.pid"))
				{
					string strPID			= "";
					//PID 파일에서 프로세스 정보 읽어들임.
					using (FileStream fstream = new FileStream(fInfo.FullName, FileMode.Open,FileAccess.Read, FileShare.None))
					{
						//파일의 크기만 큼 바이트 배열을 선언하고 데이터를 읽어들인 후 PID 파일의 내용을 문자열로 반환함.
						byte[] buffer		= new byte[fstream.Length];
						fstream.Read(buffer, 0, buffer.Length);
						// Decoded with euc-kr and compared to the sender's pid without surrounding
						// white space, so a pid file with a trailing newline matches too.
						strPID				= Enc.GetString(buffer);
					}
					//프로세스 ID가 PID 파일과 일치할 경우 프로세스명을 캡쳐
					if (strProcessID == strPID.Trim())
					{
						// The .pid file name without its extension is the job name, the same name
						// InitProcess derived from the .ini file.
						strLogFile			= fInfo.Name;
						isExistProcess		= true;
						#region //프로세스 명으로 확장자를 제외해서 프로세스명 확인하여 ini 파일의 인코딩 정보를 확인하여 Enc 에 설정함.
						nPoint				= strLogFile.LastIndexOf(".");
						if (nPoint > 0)
						{
							strLogFile		= strLogFile.Substring(0, nPoint);
						}

						if (File.Exists(strNmailPHPDir + "\\" + strLogFile + ".ini") == true)
						{
							using (FileStream fstream = new FileStream(strNmailPHPDir + "\\" + strLogFile + ".ini", FileMode.Open,FileAccess.Read, FileShare.None))
							using (StreamReader str = new StreamReader(fstream))
							{
								string strReadLine	= "";
								while (strReadLine != null)
								{
									// Unlike InitProcess, the header line must equal
									// "[NMAILPHPAGENT]" exactly, ignoring case; the file is read
									// with the reader's default encoding.
									if (strReadLine.ToUpper().Equals("[NMAILPHPAGENT]"))
									{
										while (strReadLine != null)
										{
											strReadLine	= str.ReadLine();												
											// The key is the text before the first '=' with no
											// trimming, and the value is everything after the last
											// '=', with no quote stripping, unlike InitProcess.
											if (strReadLine != null && strReadLine.Split('=')[0].ToUpper().Equals("ENCODINGTYPE"))
											{
												nPoint	= strReadLine.LastIndexOf("=");
												if (nPoint > 0)
												{
													strEncoding		= strReadLine.Substring(nPoint+1);
													break;
												}
											}
										}
									}
									strReadLine	= str.ReadLine();
								}
							}
						}
						
						if (strEncoding.Trim().Length > 0)
						{
							try
							{
								// A value that is not a known encoding name keeps euc-kr.
								if (strEncoding.ToUpper() == "UTF-8" ||  strEncoding.ToUpper() == "UTF8")
								{
									Enc					= Encoding.UTF8;
								}
								else
								{
									Enc					= Encoding.GetEncoding(strEncoding);
								}
							}
							catch
							{
								//문자열이 잘못 된 경우에는 기본 설정을 유지.
							}
						}
						#endregion
						break;
					}
				}
				
				// _LogPath holds the last job's folder, so the job's own folder is looked up.
				string strLogPath			= this._LogPath;
				foreach (NmailAgent na in _NmailAgentCollection)
				{
					// When no .pid file matched, strLogFile is still "" and no job matches, so
					// _LogPath stays in use.
					if (na.Process_Name == strLogFile)
					{
						strLogPath			= na.Nmail_Base_Directory + @"" + "\\weblogs";
					}
				}
				// For job "mailer" with Nmail_Base_Directory "D:\app" the file is
				// D:\app\weblogs\mailer-yyyyMMdd.txt, dated by the current time.
				strLogFile					= strLogPath + @"" + "\\" + strLogFile + "-" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
			}
			catch(Exception ex)
			{
				WriteLog.RecordEventLog(_ServiceName, ex.Message, EventLogEntryType.Warning);
				// Any failure in the lookup writes the line to a service-named file in _LogPath
				// instead.
				strLogFile					= this._LogPath + @"" + "\\" + _ServiceName + "-" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
			}

			//프로세스 ID 가 NmailPHPAgent 폴더에 있는 PID 파일이 아니면 파일명을 서비스명으로 지정함.
			if (!isExistProcess)
			{
				strLogFile					= this._LogPath + @"" + "\\" + _ServiceName + "-" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
			}
			// A null Data marks the end of the stream, and nothing is written for it.
			if (e.Data != null)
			{
				ProcessLog(strLogFile, e.Data, Enc);
			}
		}

		/// <summary>
		/// 오류 이벤트가 발생했을 때
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CapturingError(object sender, DataReceivedEventArgs e)
		{
			// Appends each standard-error line of a SERVICE job, with its pid and process name, to
			// <program folder>webLogs\<service name>.txt in _ENCODING.
			try
			{
				//서비스 명으로 로그 파일 작성
				string logFile					= _ServiceName + ".txt";
				string logDir					= this._ProgramPath + "webLogs";
				string logData					= "";				

				Process TmpProc					= (Process)sender;
				if (e.Data != null)
				{
					logData						= "프로세스 ID " + TmpProc.Id.ToString() + " 번 에서 실행 오류가 발생했습니다.\r\n"
												+ "프로세스명: " + TmpProc.ProcessName + "\r\n"
												+ "오류내용: " + e.Data;
					ProcessLog(logDir + @"" + "\\" + logFile, logData);
				}
			}
			catch(Exception ex)
			{
				DebugMode("------------------------------------------------------------------------------------------------------------------------------");
				DebugMode("로그를 쓰는 도중 오류가 발생했습니다.");
				DebugMode("오류 메세지: " + ex.Message);
				DebugMode("오류위치: " + ex.StackTrace);
			}
			
		}

		/// <summary>
		/// 로그 처리
		/// </summary>
		/// <param name="logFile"></param>
		/// <param name="data"></param>
		private void ProcessLog(string logFile, string data)
		{
			// Uses the encoding chosen in OnStart.
			ProcessLog(logFile, data, this._ENCODING);
		}

		/// <summary>
		/// 로그 처리
		/// </summary>
		/// <param name="logFile"></param>
		/// <param name="data"></param>
		private void ProcessLog(string logFile, string data, Encoding Enc)
		{
			// Appends one line, with CRLF added, to logFile. FileMode.Append creates the file but
			// not its folder. Any failure, such as a missing folder or another writer holding the
			// file under FileShare.None, is written to the debug log, and the line is dropped.
			try
			{					
				if (logFile.Trim().Length > 0 && data != "癤")		//웹 로그 맨 첫줄은 화면에 표시 안함
				{
					string strLogMsg			= data.Replace("癤?", "") + "\r\n";
					using (FileStream fstream = new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.None))
					{
						byte[] byteLogMsg		= Enc.GetBytes(strLogMsg);
						fstream.Write(byteLogMsg, 0, byteLogMsg.Length);
					}
				}
			}
			catch (Exception ex)
			{
				DebugMode("------------------------------------------------------------------------------------------------------------------------------");
				DebugMode("로그를 쓰는 도중 오류가 발생했습니다.");
				DebugMode("오류 메세지: " + ex.Message);
				DebugMode("오류위치: " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Value 앞에서 cutString을 제거함
		/// </summary>
		/// <param name="value"></param>
		/// <param name="cutString"></param>
		/// <returns></returns>
		private string CutFirstString(string value, string cutString)
		{
			// Null, empty or blank input gives "", so a blank ini value ends up empty. The prefix
			// is removed only when the value is longer than cutString plus one: "\"abc\"" becomes
			// "abc\"", while "\"a" is returned unchanged.
			string strResult	= "";
			if (string.IsNullOrEmpty(value) == false && string.IsNullOrEmpty(cutString) == false
				&& value.Trim().Length > 0 && cutString.Trim().Length > 0)
			{
				if (value.Trim().Length < cutString.Trim().Length)
				{
					return value;
				}
				else if (value.StartsWith(cutString) == true && value.Length > (cutString.Length + 1))
				{
					strResult	= value.Substring(cutString.Length);
				}
				else
				{
					strResult	= value;
				}
			}
			return strResult;
		}

		private string CutLastString(string value, string cutString)
		{
			// Mirror of CutFirstString for the end: "abc\"" becomes "abc", and "a\"" is returned
			// unchanged because it is only two characters long.
			string strResult	= "";
			if (string.IsNullOrEmpty(value) == false && string.IsNullOrEmpty(cutString) == false
				&& value.Trim().Length > 0 && cutString.Trim().Length > 0)
			{
				if (value.Trim().Length < cutString.Trim().Length)
				{
					return value;
				}
				else if (value.EndsWith(cutString) == true && value.Length > (cutString.Length + 1))
				{
					strResult	= value.Substring(0, value.Length - cutString.Length);
				}
				else
				{
					strResult	= value;
				}
			}
			return strResult;
		}
		/// <summary>
		/// 문자열을 정수로 변환하고 변환에 실패하면 기본값을 반환함
		/// </summary>
		/// <param name="value"></param>
		/// <param name="iDefault"></param>
		/// <returns></returns>
		private int ConvertIntValue(string value, int iDefault)
		{
			// Any parse failure, whether bad format, null or overflow, returns iDefault: "abc"
			// with default 10 gives 10, while " 3 " gives 3.
			int nValue															= 0;
			try
			{
				nValue															= int.Parse(value);
			}
			catch
			{
				nValue															= iDefault;
			}
			return nValue;
		}

		private void DebugMode(string msg)
		{
			// Writes through WriteLog.RecordLog into the program folder only in debug mode; in
			// normal mode, messages from every caller are discarded.
			if (this._DEBUG == true)
			{
				WriteLog.RecordLog(_ProgramPath, _ServiceName, msg);
			}
		}
		#endregion
	}
}
