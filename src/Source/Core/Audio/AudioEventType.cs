/*
 * Names the audio events the game can raise, grouped by name prefix.
 */
namespace Source.Core.Audio
{
	public enum AudioEventType
	{
		VO_One,
		VO_Two,
		VO_Three,
		VO_Fight,
		VO_Starting,
		VO_OneMinute,
		VO_Overtime,
		VO_RoundOver,
		HUD_Hit_Confirm,
		HUD_Kill_Confirm,
		SFX_HardLanding
	}
}
