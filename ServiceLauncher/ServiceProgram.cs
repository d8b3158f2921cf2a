using SfaServices;
using System.ServiceProcess;
namespace ServiceLauncher
{
	internal static class ServiceProgram
	{
		private static void Main()
		{
			ServiceBase[] ServicesToRun = new ServiceBase[]
			{
				new Service1()
			};
			// Hands the services to the Windows Service Control Manager and blocks until they
			// stop.
			ServiceBase.Run(ServicesToRun);
		}
	}
}
