// Stand-in for the OP30 keypad interface (a SimNet device).
namespace Navico.OP30
{
	public interface IOP30Device
	{
		/// <summary>True while the keypad has not yet taken its last settings.</summary>
		bool IsDirty { get; }
		sbyte LightIntensity { get; set; }
		void PlaySound(byte sound, byte duration);
	}
}
