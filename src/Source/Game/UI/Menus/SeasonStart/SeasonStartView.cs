/*
 * Displays the current season's name, snippet and description and drives a countdown clock for it.
 * When the menu transitions in, it reads the leaderboard data cached by the injected leaderboard
 * context and fills the text fields and the clock from its season data. Each tick while the view
 * is active, it passes the server timestamp to the clock. If the server time cannot be read, it
 * passes 0 instead. The continue button's listener is added in Awake and removed in OnDestroy, and
 * pressing it pops this screen.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Core.WebServices.Responses.User;
using Source.Core.Caches;
using Source.Game.UI.Menus.Leaderboard;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.SeasonStart
{
	public sealed class SeasonStartView : MenuView, ITickable
	{
		/// <summary>
		/// The injection is write-only and only fills the backing field, which OnMenuTransitionIn
		/// reads.
		/// </summary>
		[Inject]
		private ILeaderboardContext LeaderboardContext
		{
			set
			{
				_leaderboardContext = value;
			}
		}
		
		[Inject]
		private Source.Core.Caches.ServerTime ServerTime
		{
			set
			{
				_serverTime = value;
			}
		}
		
		private ILeaderboardContext _leaderboardContext;
		/// <summary>
		/// Stays null until a transition in finds cached data, and while it is null Tick leaves the
		/// clock alone.
		/// </summary>
		private LeaderboardContextData _leaderboardData;
		private ServerTime _serverTime;
		
		[SerializeField] TMP_Text _seasonDateText;
		[SerializeField] TMP_Text _titleText;
		[SerializeField] TMP_Text _descriptionText;
		[SerializeField] SeasonCountdownClock _countdownClock;
		[SerializeField] PressedButton _continueButton;
		
		protected override void Awake()
		{
			base.Awake();
			
			if(_continueButton != null)
			{
				_continueButton.onClick.AddListener(OnContinuePressed);
			}
		}
		
		protected override void OnMenuTransitionIn(object menuContext)
		{
			if(_leaderboardContext != null)
			{
				_leaderboardData = _leaderboardContext.CachedLeaderboardData;
				
				if(_leaderboardData != null)
				{
					Populate(_leaderboardData.SeasonData);
				}
				else
				{
					LogError("Season start requires a cached leaderboard to display correctly");
				}
			}
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			if(_continueButton != null)
			{
				_continueButton.onClick.RemoveListener(OnContinuePressed);
			}

			_leaderboardContext = null;
			_serverTime = null;
		}
		
		public void Tick()
		{
			if(isActiveAndEnabled)
			{
				long serverTimestamp;
				// Server time is queried on every active tick, before the data and clock checks.
				bool okay = _serverTime.TryGetServerTime(out serverTimestamp);

				if(_leaderboardData != null && _countdownClock != null)
				{					
					if(okay)
					{
						_countdownClock.UpdateClock(serverTimestamp);
					}
					else
					{
						// When server time is unavailable, the clock is given 0 rather than
						// keeping the last timestamp.
						_countdownClock.UpdateClock(0);
					}
				}
			}
		}
		
		private void Populate(SeasonData seasonData)
		{
			// Set the date text.
			if(_seasonDateText != null)
			{
				_seasonDateText.text = seasonData.Name;
			}
			
			if(_titleText != null)
			{
				_titleText.text = seasonData.Snippet;
			}
			
			if(_descriptionText != null)
			{
				_descriptionText.text = seasonData.Description;
			}

			if(_countdownClock != null)
			{
				_countdownClock.Populate(seasonData);
			}
		}
		
		private void OnContinuePressed()
		{
			// Close out of the screen.
			if(_requestActiveMenuSignal != null)
			{
				// Pops this screen and returns to whichever screen sits behind it.
				_requestActiveMenuSignal.Fire(ScreenTransitionType.Pop, ScreenId.Back);
			}
		}
	}
}
