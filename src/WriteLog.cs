/*
 * Appends timestamped, tab-separated lines to a per-day log file under a given folder, creating
 * the folder and file when absent, and writes entries to the Windows event log.
 */
using Microsoft.Win32;
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.ServiceProcess;
using System.Text;

namespace NmailPHPAgent
{
    class WriteLog
    {
        public static void RecordLog(string strPath, string strProgramName, string strMessage)
        {
            DateTime dtNow = DateTime.Now;
            string strRecord = "";
            string strLogPath = strPath;
            // dtNow supplies both the file's date and the record's timestamp, so each record lands
            // in the file for the day it carries.
            string strLogFileName = "NmailPHPAgent-" + dtNow.ToString("yyyyMMdd") + ".log";

            // Drops one trailing backslash so joining with "\\" below gives a single separator.
            if (strLogPath.EndsWith("\\"))
            {
                strLogPath = strLogPath.Substring(0, strLogPath.Length - 1);
            }

            //判断指定目录是否存在，不存在则创建
            if (!Directory.Exists(strLogPath))
            {
                Directory.CreateDirectory(strLogPath);
            }

            //判断日志文件是否存在，不存在则创建。
            if (!File.Exists(strLogPath + "\\" + strLogFileName))
            {
                File.Create(strLogPath + "\\" + strLogFileName).Close();
            }

            using (FileStream fs = new FileStream(strLogPath + "\\" + strLogFileName, FileMode.Append, FileAccess.Write))
            {
                // Encoding.Default writes in the system's ANSI code page.
                using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.Default))
                {
                    strRecord = dtNow.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + strProgramName + "\t" + strMessage;
                    sw.WriteLine(strRecord);  //写入消息
                    sw.Flush();
                }
            }
        }

        public static void RecordEventLog(string svcName, string msg, EventLogEntryType evtLogType)
        {
            // svcName is passed as the event source name.
            EventLog.WriteEntry(svcName, msg, evtLogType);//向事件日志写入入口
        }
    }
}
