namespace Torrimex.Obdatra.SounderCommon
{
	/// <summary>
	/// Called when the sounder's noise filter changes.
	/// </summary>
	public delegate void NoiseFilterDelegate(SounderNoiseFilter noiseFilter);
}
