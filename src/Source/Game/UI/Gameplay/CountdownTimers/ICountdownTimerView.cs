/*
 * Countdown view contract: initializes and ticks, shows countdown text, toggles display, and plays
 * one audio cue per countdown step or round event.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.Tickers;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
	public interface ICountdownTimerView : IInitialize, ITickable
	{
		void ShowCountdown(string text);
		void Display(bool show);
		void PlayThreeAudio();
		void PlayTwoAudio();
		void PlayOneAudio();
		void PlayStartingAudio();
		void PlayFightAudio();
		void PlayOneMinuteRemainingAudio();
		void PlayOvertimeAudio();
		void PlayRoundOverAudio();

	}
}
