using System.ServiceProcess;

namespace NmailPHPAgent
{
    static class Program
    {

        static void Main(string[] args)
        {
            ServiceBase[] ServicesToRun;

            // It loads several services to be started in the same process.
            ServicesToRun = new ServiceBase[] 
            { 
			    new SvcNmailPHPAgent() 
            };

            // Blocks until every listed service stops; it must be launched by the Service Control
            // Manager, not run directly.
            ServiceBase.Run(ServicesToRun);

        }
    }

}
