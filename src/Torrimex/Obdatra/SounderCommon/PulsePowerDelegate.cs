namespace Torrimex.Obdatra.SounderCommon
{
	/// <summary>
	/// Called when the sounder's pulse power changes.
	/// </summary>
	public delegate void PulsePowerDelegate(SounderPulsePower pulsePower);
}
