// Stand-in for the site network, with site-network.sh: changes the private network namespace that
// the script made (addresses on the devices' side, links up and down). Run only inside it.
using System;
using System.Diagnostics;

namespace Stubs.Devices
{
	public static class SiteNetwork
	{
		/// <summary>The devices' side of the script's veth pair.</summary>
		public const string DeviceInterface = "veth1";

		/// <summary>Runs the ip command with the arguments; throws when it fails.</summary>
		public static void Ip(params string[] arguments)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("ip") { RedirectStandardError = true };
			foreach (string argument in arguments)
			{
				startInfo.ArgumentList.Add(argument);
			}
			using (Process ip = Process.Start(startInfo))
			{
				string error = ip.StandardError.ReadToEnd();
				ip.WaitForExit();
				if (ip.ExitCode != 0)
				{
					throw new InvalidOperationException("ip " + string.Join(" ", arguments) + ": " + error);
				}
			}
		}
	}
}
