/*
 * Holds the settings and run state of each agent in plain properties, each reading and writing its
 * own backing field with no checks or side effects, and gathers agents in a typed ArrayList. The
 * collection's Add and indexer take and return NmailAgent. Other ArrayList members still accept
 * any object.
 */
using System.Collections;
using System.ServiceProcess;
using System.Timers;

namespace NmailPHPAgent
{
    // Nmail-PHP Agent for Program
    public class NmailAgent
    {
        /// <summary>
        /// These ints and the flag below are left at their language defaults, 0 and false, until a
        /// caller sets them.
        /// </summary>
        private int _Nmail_App_Hourly_Interval;
        private int _Nmail_App_Hourly_Start;
        private int _Nmail_App_Daily_Interval;

        private bool _Process_Executed;

        private int _Execute_Count;

        /// <summary>
        /// String fields start empty rather than null, so reading an unset property yields ""
        /// unless a caller explicitly assigns null.
        /// </summary>
        private string _PHP_Client = "";
        private string _PHP_Parameters = "";
        private string _Process_Id = "";
        private string _Process_Name = "";
        private string _Nmail_Base_Directory = "";
        private string _Nmail_App_Directory = "";
        private string _Nmail_App_Parameters = "";
        private string _Nmail_Service_Type = "";
        private string _Nmail_App_Daily_Start = "";

        /// <summary>
        /// This is the only field with a non-empty default, so Encoding_Type returns this name
        /// until it is overwritten.
        /// </summary>
        private string _Encoding_Type = "euc-kr";

        private string _Next_Execute_Time = "";


        public NmailAgent()
        {

        }


        public string PHP_Client { get => _PHP_Client; set => _PHP_Client = value; }
        public string PHP_Parameters { get => _PHP_Parameters; set => _PHP_Parameters = value; }
        public string Process_ID { get => _Process_Id; set => _Process_Id = value; }
        public string Process_Name { get => _Process_Name; set => _Process_Name = value; }
        public string Nmail_Base_Directory { get => _Nmail_Base_Directory; set => _Nmail_Base_Directory = value; }
        public string Nmail_App_Directory { get => _Nmail_App_Directory; set => _Nmail_App_Directory = value; }
        public string Nmail_App_Parameters { get => _Nmail_App_Parameters; set => _Nmail_App_Parameters = value; }
        public string Nmail_Service_Type { get => _Nmail_Service_Type; set => _Nmail_Service_Type = value; }

        public int Nmail_App_Hourly_Interval { get => _Nmail_App_Hourly_Interval; set => _Nmail_App_Hourly_Interval = value; }
        public int Nmail_App_Hourly_Start { get => _Nmail_App_Hourly_Start; set => _Nmail_App_Hourly_Start = value; }
        public int Nmail_App_Daily_Interval { get => _Nmail_App_Daily_Interval; set => _Nmail_App_Daily_Interval = value; }
        public string Nmail_App_Daily_Start { get => _Nmail_App_Daily_Start; set => _Nmail_App_Daily_Start = value; }

        public bool Process_Executed { get => _Process_Executed; set => _Process_Executed = value; }
        public string Next_Execute_Time { get => _Next_Execute_Time; set => _Next_Execute_Time = value; }

        public int Execute_Count { get => _Execute_Count; set => _Execute_Count = value; }
        public string Encoding_Type { get => _Encoding_Type; set => _Encoding_Type = value; }
    }

    public class NmailAgentCollection : ArrayList
    {
        public NmailAgentCollection()
        {
            // Default Construct Method 
        }

        public int Add(NmailAgent nmailAgent)
        {
            // Passes the result of ArrayList.Add through, which is the zero-based index where the
            // agent was placed.
            return (base.Add(nmailAgent));
        }

        public NmailAgent this[int i]
        {
            // The cast throws InvalidCastException if a non-agent object was stored through a base
            // ArrayList member; a stored null comes back as null.
            get { return ((NmailAgent)base[i]); }
            // Stores the value unchecked; an index outside 0 to Count-1 throws
            // ArgumentOutOfRangeException.
            set { base[i] = value; }
        }
    }
}
