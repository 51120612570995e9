namespace Source.Game.Objects.Pawns.Client
{
	/// <summary>
	/// The various flags sent by the server
	/// that are stored on the client. These
	/// are purely cosmetic, not used for gameplay
	/// logic.
	/// </summary>
	public enum PawnFlag
	{
		/// <summary>
		/// Still is the first member, so it is value 0 and the default; None below shares it.
		/// </summary>
		Still,
		MoveLeft,
		MoveRight,
		Jetpacking,
		Jump,
		Grounded,
		WeaponCharging,
		WeaponOverheating,
		IsInvisible,
		IsDoubleDamage,
		OnFire,
		IsStunned,
		IsSuperSpeed,
		IsSuperShield,
		IsSelfHeal,
		IsTriggerHappy,
		IsCarryingBomb,

		// Names other copies of the client use for the same values.
		None = Still,
	}
}
