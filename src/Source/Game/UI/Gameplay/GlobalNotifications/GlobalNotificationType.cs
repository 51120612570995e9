namespace Source.Game.UI.Gameplay.GlobalNotifications
{
	/// <summary>
	/// The various visuals that describe certain events or actions
	/// that happen through the game.
	/// </summary>
	public enum GlobalNotificationType
	{
		/// <summary>
		/// Members take values 0 to 10 in order, so insertions shift later values.
		/// </summary>
		KillStreak,
		KillStreakEnded,
		Pickup,
		BountyAvailable,
		BountyCompleted,
		BountyExpired,
		BountyLeft,
		BombPickedUp,
		BombDropped,
		BombScored,
		BombReset
	}
}
