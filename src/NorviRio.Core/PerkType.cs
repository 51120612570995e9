namespace NorviRio.Core
{
	/// <summary>
	/// The perks a character can charge and activate.
	/// </summary>
	public enum PerkType
	{
		None,
		TriggerHappy,
		SuperSpeed,
		SuperShield,
		SelfHeal,
		DroneMachinegun,
		DroneLightning,
		DroneRocket,
		DroneFlame,
		SentryMachinegun,
		SentryRailgun,
		SentryRocket,
		AirstrikeRocket,
		AirstrikeNapalm,
	}
}
