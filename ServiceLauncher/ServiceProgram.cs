using SfaServices;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
namespace ServiceLauncher
{
	internal static class ServiceProgram
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Main()
		{
			ServiceBase[] array = new ServiceBase[]
			{
				new Service1()
			};
			// Blocks until the service control manager stops every listed service.
			ServiceBase.Run(array);
		}
	}
}
