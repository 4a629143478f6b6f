// Stand-in for the native SimNet driver (a device driver this library cannot have): holds the
// SimNet device instance.
namespace Torrimex.Obdatra.SimNetInterface
{
	public static class SimNetDllImport
	{
		private static byte _DevInstance;

		public static byte ubGetSimNetDevInstance()
		{
			return _DevInstance;
		}

		public static void SetSimNetDevInstance(byte instance)
		{
			_DevInstance = instance;
		}
	}
}
