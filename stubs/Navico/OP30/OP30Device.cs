// Stand-in for an OP30 keypad on the SimNet bus: holds its settings and the sound it plays.
using Navico.Nmea2000;

namespace Navico.OP30
{
	public class OP30Device : Nmea2000Device, IOP30Device
	{
		public OP30Device(byte nmea2000Address, uint nmea2000UniqueId) : base(nmea2000Address, "OP30")
		{
			Nmea2000UniqueId = nmea2000UniqueId;
		}

		public uint Nmea2000UniqueId { get; }
		public sbyte SoundVolume { get; set; }
		public sbyte LightIntensity { get; set; }
		public uint MasterId { get; set; }
		public byte GroupId { get; set; }
		/// <summary>A test or the example makes the keypad dirty and clean again.</summary>
		public bool IsDirty { get; set; }
		/// <summary>The sound playing, 0 for none.</summary>
		public byte Sound { get; private set; }

		public void PlaySound(byte sound, byte duration)
		{
			if (IsDirty)
			{
				throw new OP30Exception("SimNet error 24: the keypad is dirty");
			}
			Sound = sound;
		}
	}
}
