namespace Torrimex.Obdatra.SingletonManagement
{
	/// <summary>
	/// The life stages of a singleton. Instantiating and Instantiated are other names for Creating
	/// and Created.
	/// </summary>
	public enum InstantiationState
	{
		Creating,
		Created,
		Disposing,
		Instantiating = Creating,
		Instantiated = Created
	}
}
