namespace Torrimex.Obdatra.SounderCommon
{
	/// <summary>
	/// A sounder setting of ISounderService; its values belong to the sounder, which this library
	/// does not hold.
	/// </summary>
	public enum SounderPulsePower
	{
	}
}
