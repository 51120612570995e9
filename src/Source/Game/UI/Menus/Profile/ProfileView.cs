/*
 * Shows a player's profile screen, drawing the basic profile from a view model at once and filling
 * the detailed statistics panels only after a full user record arrives. Entering the menu selects
 * the profile in the view model, shows a placeholder in place of the detailed panels and calls
 * RefreshAll. The full-user callback then swaps the placeholder out and fills the XP, presence,
 * achievements, win/loss, kills/deaths and career panels. Friend, clan and join buttons call the
 * view model with callbacks that stop their spinner, report failures and, on success, rerun
 * RefreshAll so button visibility follows the new state.
 */
using SBM.DependencyInjection;
using Neon.Core.Client;
using Source.Core.ZalbenexClientService;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Game.Atlases;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Profile
{
  public sealed class ProfileView : MenuView
  {
    /// <summary>
    /// Hex colour placed inside a TextMeshPro rich-text colour tag in the remove-friend
    /// confirmation, so the alias is drawn in this colour.
    /// </summary>
    private const string TextColor = "#ffcc33";

    /// <summary>
    /// Injected dependencies; OnDestroy clears every one of them. Several calls guard them with
    /// null checks, but the populate methods dereference ViewModel, CustomColors and MedalAtlas
    /// directly, so these must be bound before the menu is shown.
    /// </summary>
    [Inject] IBadgeAtlas BadgeAtlas { get; set; }
    [Inject] MedalsAtlas MedalAtlas { get; set; }
    [Inject] CustomColors CustomColors { get; set; }
    [Inject] IProfileViewModel ViewModel { get; set; }
    [Inject] BlockingMessage Message { get; set; }
    [Inject] Spinner Spinner { get; set; }
    [Inject] IMessageBox MessageBox { get; set; }
    [Inject] IRankAtlas RankAtlas { get; set; }
    [Inject] RequestingGameSignal RequestingGameSignal { get; set; }
    [Inject] ConnectionFailedSignal ConnectionFailedSignal { get; set; }
    [Inject] RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }
    [Inject] ClanAtlas ClanAtlas { get; set; }
    [Inject] IZalbenexClientService ClientService { get; set; }

    /// <summary>
    /// Set by RequestingGameSignal and reset only by the connection-failed and request-failed
    /// handlers; while it is true OnJoinPressed returns without doing anything.
    /// </summary>
    private bool _isJoiningGame;

    /// <summary>
    /// Inspector-assigned references. Awake, OnDestroy and SetRefreshingFullUser skip unassigned
    /// ones, but the populate methods assume every field they touch is set.
    /// </summary>
    [Header("PlayerInfo")]
    [SerializeField] TMPro.TextMeshProUGUI _rankText;
    [SerializeField] Image _rankImage;
    [SerializeField] TMPro.TextMeshProUGUI _xpText;
    [SerializeField] Slider _xpSlider;
    [SerializeField] FriendUI _friendUI;
    [SerializeField] TMPro.TMP_Text _onlineStatusText;
    [SerializeField] Button _editBadgeButton;
    [SerializeField] Button _addFriendButton;
    [SerializeField] Button _removeFriendButton;
    [SerializeField] GameObject _friendRequestedButtonGroup;
    [SerializeField] Button _friendAcceptButton;
    [SerializeField] Button _friendRejectButton;
    [SerializeField] Button _joinButton;
    [SerializeField] TMPro.TextMeshProUGUI _currentValorNumberText;
    [SerializeField] TMPro.TextMeshProUGUI _currentValorRankText;
    [SerializeField] Button _clanButton;
    [SerializeField] Button _inviteToClanButton;
    /// <summary>
    /// Shown when the detailed stats are ready; SetRefreshingFullUser always shows exactly one of
    /// this and the next object.
    /// </summary>
    [SerializeField] GameObject _fullUserContent;
    [SerializeField] GameObject _refreshingFullUserContent;
    /// <summary>
    /// One spinner target per action button, so the spinner appears on the button whose request is
    /// pending and is stopped on that same target in its callback.
    /// </summary>
    [SerializeField] SpinnerTarget _viewClanSpinnerTarget;
    [SerializeField] SpinnerTarget _addFriendSpinnerTarget;
    [SerializeField] SpinnerTarget _removeFriendSpinnerTarget;
    [SerializeField] SpinnerTarget _acceptFriendSpinnerTarget;
    [SerializeField] SpinnerTarget _rejectFriendSpinnerTarget;
    [SerializeField] SpinnerTarget _joinGameSpinnerTarget;
    [SerializeField] SpinnerTarget _inviteToClanSpinnerTarget;

    [SerializeField, Header("AchievementsInfo")] TMPro.TextMeshProUGUI _challengesCompletionPercentageText;
    [SerializeField] Image _challengesRadialFillImage;
    [SerializeField] Image _bestMedalImage;
    [SerializeField] WeaponCard _topWeaponCard;
    [SerializeField] Button _challengesButton;
    [SerializeField] Button _medalsButton;

    [SerializeField, Header("WinLossInfo")] TMPro.TextMeshProUGUI _roundsText;
    [SerializeField] TMPro.TextMeshProUGUI _winsText;
    [SerializeField] TMPro.TextMeshProUGUI _lossesText;
    [SerializeField] TMPro.TextMeshProUGUI _tiesText;
    [SerializeField] WinLossGraph _winLossGraph;
    [SerializeField] TMPro.TextMeshProUGUI _avgWinLossRatioText;

    [SerializeField, Header("KillsDeathsInfo")] TMPro.TextMeshProUGUI _killsText;
    [SerializeField] TMPro.TextMeshProUGUI _assistsText;
    [SerializeField] TMPro.TextMeshProUGUI _deathsText;
    [SerializeField] TMPro.TextMeshProUGUI _accuracyText;
    [SerializeField] KillDeathGraph _killDeathGraph;
    [SerializeField] TMPro.TextMeshProUGUI _avgKillDeathRatioText;

    [SerializeField, Header("CareerInfo")] TMPro.TextMeshProUGUI _bestScoreNumberText;
    [SerializeField] TMPro.TextMeshProUGUI _mostKillsNumberText;
    [SerializeField] TMPro.TextMeshProUGUI _topStreakNumberText;
    [SerializeField] TMPro.TextMeshProUGUI _mostMedalsNumberText;
    [SerializeField] TMPro.TextMeshProUGUI _armoryCompletionPercentageText;
    [SerializeField] Image _armoryRadialFillImage;
    [SerializeField] TMPro.TextMeshProUGUI _timePlayedText;

    /// <summary>
    /// Attaches click handlers once per instance; any button whose reference is unassigned is
    /// skipped.
    /// </summary>
    protected override void Awake()
    {
      base.Awake();

      if (_editBadgeButton != null)
        _editBadgeButton.onClick.AddListener(OnEditBadgeButtonClicked);

      if (_medalsButton != null)
        _medalsButton.onClick.AddListener(OnMedalsButtonClicked);

      if (_challengesButton != null)
        _challengesButton.onClick.AddListener(OnChallengesButtonClicked);

      if (_addFriendButton != null)
        _addFriendButton.onClick.AddListener(OnAddFriendPressed);

      if (_removeFriendButton != null)
        _removeFriendButton.onClick.AddListener(OnRemoveFriendPressed);

      if (_friendAcceptButton != null)
        _friendAcceptButton.onClick.AddListener(OnAcceptFriendPressed);

      if (_friendRejectButton != null)
        _friendRejectButton.onClick.AddListener(OnRejectFriendPressed);

      if (_joinButton != null)
        _joinButton.onClick.AddListener(OnJoinPressed);

      if (_clanButton != null)
        _clanButton.onClick.AddListener(OnViewClanPressed);

      if (_inviteToClanButton != null)
        _inviteToClanButton.onClick.AddListener(OnInviteToClanPressed);
    }

    /// <summary>
    /// Subscribes to the game-request signals and the view model's UserUpdated event; OnDestroy
    /// detaches the same handlers.
    /// </summary>
    public override void Initialize()
    {
      base.Initialize();

      RequestingGameSignal?.Register(OnRequestingGame);
      ConnectionFailedSignal?.Register(OnConnectionFailed);
      RequestingGameFailedSignal?.Register(OnRequestingGameFailed);

      if (ViewModel != null)
      {
        ViewModel.UserUpdated += OnUserUpdated;
      }
    }

    /// <summary>
    /// The menu context must be a boxed int passed to SetBasicProfile; null passes 0, and any other
    /// type throws at the cast.
    /// </summary>
    protected override void OnMenuTransitionIn(object menuContext)
    {
      if (menuContext == null)
      {
        ViewModel?.SetBasicProfile(0);
      }
      else
      {
        ViewModel?.SetBasicProfile((int)menuContext);
      }

      // Hides the detailed panels before the request, so stats from a previously shown profile are
      // not visible while the new data loads.
      SetRefreshingFullUser(true);
      RefreshAll();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();

      if (_editBadgeButton != null)
        _editBadgeButton.onClick.RemoveListener(OnEditBadgeButtonClicked);

      if (_medalsButton != null)
        _medalsButton.onClick.RemoveListener(OnMedalsButtonClicked);

      if (_challengesButton != null)
        _challengesButton.onClick.RemoveListener(OnChallengesButtonClicked);

      // Unregistering needs the same method groups that Initialize registered.
      RequestingGameSignal?.UnRegister(OnRequestingGame);
      ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
      RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);

      if (ViewModel != null)
      {
        ViewModel.UserUpdated -= OnUserUpdated;
      }

      // Cleared only after unsubscribing, because ViewModel must still be non-null to detach
      // OnUserUpdated.
      BadgeAtlas = null;
      MedalAtlas = null;
      CustomColors = null;
      ViewModel = null;
      Message = null;
      Spinner = null;
      MessageBox = null;
      RankAtlas = null;
      RequestingGameSignal = null;
      ConnectionFailedSignal = null;
      RequestingGameFailedSignal = null;
      ClanAtlas = null;
      ClientService = null;
    }

    /// <summary>
    /// Repaints the basic info and button belt synchronously, then starts the asynchronous
    /// full-user request, whose callback fills the detailed panels. It does not show the
    /// placeholder, so after a friend or clan action the old detailed panels stay visible until the
    /// callback runs.
    /// </summary>
    void RefreshAll()
    {
      PopulatePlayerInfo();
      PopulateButtonBelt();
      ViewModel?.RequestFullUser(OnFullUserReceived);
    }

    void PopulatePlayerInfo()
    {
      _rankText.text = ViewModel.Level.ToString();
      if (RankAtlas != null)
      {
        _rankImage.sprite = RankAtlas.GetSprite(ViewModel.Level);
      }

      // XP needs the full user record, so it is cleared here and filled later by PopulateXP.
      _xpText.text = string.Empty;
      _xpSlider.value = 0;

      _currentValorNumberText.text = ViewModel.Valor.ToString();
      // A null or empty rank string is shown as "UNRANKED".
      _currentValorRankText.text = string.IsNullOrEmpty(ViewModel.ValorRanked) ? "UNRANKED" : ViewModel.ValorRanked;

      _friendUI.Populate(BadgeAtlas, ClanAtlas, ViewModel.GetProfile(), ViewModel.GetClan(), false, false);
    }

    void PopulateXP()
    {
      int xpRequired = ViewModel.XPRequired;
      // A required XP of -1 marks the top level: the text reads MAX and the bar is full.
      // Otherwise, for example, XP 150 of 600 shows "150 / 600" and a slider value of 0.25; the
      // float cast keeps the division from truncating to 0.
      if (xpRequired == -1)
      {
        _xpText.text = "MAX";
        _xpSlider.value = 1;
      }
      else
      {
        _xpText.text = string.Format("{0} / {1}", ViewModel.XP, xpRequired);
        _xpSlider.value = ViewModel.XP / (float)xpRequired;
      }
    }

    void PopulateOnlineStatus(UserPresenceData presence)
    {
      // A null presence means offline, and a non-zero RoomID means the player is in a match.
      bool online = presence != null;
      bool inGame = presence != null && presence.RoomID != 0;

      _friendUI.SetOnline(online, inGame);

      // The status line is shown only for friends; for anyone else only the online indicator on
      // _friendUI changes.
      _onlineStatusText.gameObject.SetActive(ViewModel.IsFriend);
      if (ViewModel.IsFriend)
      {
        if (inGame)
        {
          // For an unknown game mode id an error is logged, and the status text and colour keep
          // whatever they last showed.
          GameMode gameMode = ViewModel.GetGameMode(presence.GameModeID);
          if (gameMode != null)
          {
            _onlineStatusText.color = CustomColors.FriendInGameColor;
            // Private is checked before custom, so a match flagged as both reads as private.
            if (presence.IsPrivate)
            {
              _onlineStatusText.text = "PLAYING A PRIVATE MATCH";
            }
            else if (presence.IsCustom)
            {
              _onlineStatusText.text = "PLAYING A CUSTOM MATCH";
            }
            else
            {
              _onlineStatusText.text = "PLAYING " + gameMode.Name;
            }
          }
          else
          {
            LogError("Unknown game mode: " + presence.GameModeID);
          }

        }
        else if (online)
        {
          _onlineStatusText.text = "IN MENUS";
          _onlineStatusText.color = CustomColors.FriendOnlineColor;
        }
        else
        {
          _onlineStatusText.text = "OFFLINE";
          _onlineStatusText.color = Color.white;
        }
      }

      // The join button appears only for a friend in a non-private match. inGame is false when
      // presence is null, so the short-circuit keeps presence.IsPrivate from being read on null.
      _joinButton.gameObject.SetActive(ViewModel.IsFriend && inGame && !presence.IsPrivate);
      // Disabled when the local client is already in the same room as this player.
      _joinButton.interactable = !IsInSameGame(presence);
    }

    void PopulateButtonBelt()
    {
      // Badge editing, challenges and medals are offered only on the local player's own profile.
      _editBadgeButton.gameObject.SetActive(ViewModel.IsSelf);
      _challengesButton.gameObject.SetActive(ViewModel.IsSelf);
      _medalsButton.gameObject.SetActive(ViewModel.IsSelf);

      // Hidden for self, for friends and for users who sent a pending request, since the
      // accept/reject group replaces it for them. It stays visible but disabled once a request has
      // been sent.
      _addFriendButton.gameObject.SetActive(!ViewModel.IsSelf && !ViewModel.IsFriend && !ViewModel.IsRequestingToBeFriend);
      _addFriendButton.interactable = !ViewModel.HasSentFriendRequest;
      _removeFriendButton.gameObject.SetActive(ViewModel.IsFriend);
      _friendRequestedButtonGroup.SetActive(ViewModel.IsRequestingToBeFriend);

      // lhs is the viewed profile's clan id, 0 when there is no profile. rhs is the local player's
      // clan and profile.
      int lhsClanId = ViewModel.GetProfile()?.ClanID ?? 0;
      ClanData rhsClan = ViewModel.GetLocalClan();
      ProfileData rhsProfile = ViewModel.GetLocalProfile();
      // full means the viewed player is already in the local clan. An invite also needs the local
      // player's invite permission and the viewed player's valor to be at least the clan minimum;
      // rhsProfile is read only once rhsClan is non-null.
      bool full = rhsClan != null && rhsClan.ClanID == lhsClanId;
      bool canInviteToClan = rhsClan != null && rhsClan.CanInviteUsers(rhsProfile.UserID) && ViewModel.Valor >= rhsClan.MinValor;
      // A clan id of 0 means no clan, so there is nothing to view.
      _clanButton.interactable = lhsClanId != 0;
      _inviteToClanButton.gameObject.SetActive(!ViewModel.IsSelf && !full && canInviteToClan && !ViewModel.HasInvitedToClan);
    }

    void PopulateAchievementsInfo()
    {
      float challengeCompletionRatio = ViewModel.GetChallengeCompletionRatio();
      Medal topMedal = ViewModel.GetTopMedal();
      // With no top medal, the sprite is looked up under the "MedalMissing" key.
      Sprite topMedalSprite = MedalAtlas.GetSprite(topMedal?.Asset ?? "MedalMissing");
      Weapon topWeapon = ViewModel.GetTopWeapon();

      // The ratio is scaled to a whole percent; 0.456 shows "46%". Mathf.RoundToInt rounds halves
      // to even, so 0.125 shows "12%".
      _challengesCompletionPercentageText.text = string.Format("{0}%", Mathf.RoundToInt(challengeCompletionRatio * 100f));
      _challengesRadialFillImage.fillAmount = challengeCompletionRatio;
      _bestMedalImage.sprite = topMedalSprite;
      _topWeaponCard.SetWeapon(topWeapon);
    }

    void PopulateWinLossInfo()
    {
      int wins = ViewModel.TotalWins;
      int losses = ViewModel.TotalLosses;
      // Zero losses divide by 1, so the ratio equals the wins (7 wins, 0 losses shows 7.0).
      // Otherwise 10 wins and 4 losses give 2.5, shown with one decimal.
      float winLossRatio = wins / (float)((losses == 0) ? 1 : losses);

      _roundsText.text = ViewModel.TotalGames.ToString();
      _winsText.text = wins.ToString();
      _lossesText.text = losses.ToString();
      _tiesText.text = ViewModel.TotalTies.ToString();
      _winLossGraph.Graph(ViewModel.WinLossHistory);
      _avgWinLossRatioText.text = winLossRatio.ToString("F1");
    }

    void PopulateKillsDeathsInfo()
    {
      float kdRatio = ViewModel.AverageKDRatio;

      _killsText.text = ViewModel.TotalKills.ToString();
      _assistsText.text = ViewModel.TotalAssists.ToString();
      _deathsText.text = ViewModel.TotalDeaths.ToString();
      // Accuracy is rounded without scaling by 100, unlike the completion ratios, so it is treated
      // as already being on a 0–100 scale.
      _accuracyText.text = string.Format("{0}%", Mathf.RoundToInt(ViewModel.AverageAccuracy));
      _avgKillDeathRatioText.text = kdRatio.ToString("F1");
      // The graph gets the ratio, the positive and negative colours, and the five per-round
      // kill/death values.
      _killDeathGraph.Graph(kdRatio, CustomColors.ProfilePositiveColor, CustomColors.ProfileNegativeColor, ViewModel.KillDeathRound1,
       ViewModel.KillDeathRound2, ViewModel.KillDeathRound3, ViewModel.KillDeathRound4, ViewModel.KillDeathRound5);
    }

    void PopulateCareerInfo()
    {
      float armoryCompletionRatio = ViewModel.ArmoryCompletionRatio;
      _bestScoreNumberText.text = ViewModel.BestScore.ToString();
      _mostKillsNumberText.text = ViewModel.BestKills.ToString();
      _topStreakNumberText.text = ViewModel.BestKillStreak.ToString();
      _mostMedalsNumberText.text = ViewModel.BestMedals.ToString();
      _armoryCompletionPercentageText.text = string.Format("{0}%", Mathf.RoundToInt(armoryCompletionRatio * 100f));
      _armoryRadialFillImage.fillAmount = armoryCompletionRatio;
      // The total time is truncated to whole units by the int cast before formatting.
      _timePlayedText.text = UIUtilities.ToDisplayTime((int)ViewModel.TotalTime);
    }

    void SetRefreshingFullUser(bool refreshing)
    {
      if (_refreshingFullUserContent != null)
        _refreshingFullUserContent.gameObject.SetActive(refreshing);

      if (_fullUserContent != null)
        _fullUserContent.gameObject.SetActive(!refreshing);
    }

    bool IsInSameGame(UserPresenceData presence)
    {
      // Both sides need the same non-zero RoomID; a client RoomID of 0 means not in a room, so it
      // never matches.
      return presence != null && ClientService != null && ClientService.RoomID != 0 && ClientService.RoomID == presence.RoomID;
    }

    /// <summary>
    /// On null data the placeholder stays up and no detailed panel is filled; a later RefreshAll
    /// retries the request.
    /// </summary>
    void OnFullUserReceived(RemoteUserData data)
    {
      if (data == null)
      {
        Log("Full user data could not be retrieved");
        return;
      }

      // The placeholder is swapped out first, then every detailed panel is filled from the view
      // model, which now holds the full record.
      SetRefreshingFullUser(false);
      PopulateXP();
      PopulateOnlineStatus(data.Presence);
      PopulateAchievementsInfo();
      PopulateWinLossInfo();
      PopulateKillsDeathsInfo();
      PopulateCareerInfo();
    }

    void OnEditBadgeButtonClicked()
    {
      _requestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.Badges, true);
    }

    void OnMedalsButtonClicked()
    {
      _requestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.Medals, true);
    }

    void OnChallengesButtonClicked()
    {
      _requestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.Challenges, true);
    }

    /// <summary>
    /// The add-friend spinner keeps running until OnFriendAdded stops it.
    /// </summary>
    void OnAddFriendPressed()
    {
      Spinner?.SetIsSpinning(true, _addFriendSpinnerTarget);
      ViewModel?.AddFriend(OnFriendAdded);
    }

    void OnRemoveFriendPressed()
    {
      // The alias is wrapped in a colour tag, and the removal request is sent only after YES is
      // confirmed.
      string message = string.Format("Are you sure you want to remove <{0}>{1}</color>\nfrom your friend list?", TextColor, ViewModel.Alias);
      MessageBox?.Show("REMOVE FRIEND?", message, MessageBoxType.ConfirmCancelX, "YES", "CANCEL", () =>
      {
        Spinner?.SetIsSpinning(true, _removeFriendSpinnerTarget);
        ViewModel?.RemoveFriend(OnFriendRemoved);
      });
    }

    void OnAcceptFriendPressed()
    {
      Spinner?.SetIsSpinning(true, _acceptFriendSpinnerTarget);
      ViewModel?.AcceptFriend(OnFriendAccepted);
    }

    void OnRejectFriendPressed()
    {
      Spinner?.SetIsSpinning(true, _rejectFriendSpinnerTarget);
      ViewModel?.RejectFriend(OnFriendRejected);
    }

    void OnJoinPressed()
    {
      // Blocks a new join while a game request is reported in progress by the signals.
      if (_isJoiningGame)
        return;

      Spinner?.SetIsSpinning(true, _joinGameSpinnerTarget);
      ViewModel?.JoinGame(OnJoinGame);
    }

    /// <summary>
    /// response is dereferenced without a check. On success RefreshAll rebuilds the button belt
    /// from the view model's updated friend state.
    /// </summary>
    void OnFriendAdded(Response response)
    {
      Spinner?.SetIsSpinning(false, _addFriendSpinnerTarget);

      if (response.Success)
      {
        Message?.Display("Friend request sent");
        RefreshAll();
      }
      else
      {
        Message?.DisplayServerError(response);
      }
    }

    void OnFriendRemoved(Response response)
    {
      Spinner?.SetIsSpinning(false, _removeFriendSpinnerTarget);

      if (response.Success)
      {
        Message?.Display("Friend removed");
        RefreshAll();
      }
      else
      {
        Message?.DisplayServerError(response);
      }
    }

    void OnFriendAccepted(Response response)
    {
      Spinner?.SetIsSpinning(false, _acceptFriendSpinnerTarget);

      if (response.Success)
      {
        RefreshAll();
      }
      else
      {
        Message?.DisplayServerError(response);
      }
    }

    void OnFriendRejected(Response response)
    {
      Spinner?.SetIsSpinning(false, _rejectFriendSpinnerTarget);

      if (response.Success)
      {
        RefreshAll();
      }
      else
      {
        Message?.DisplayServerError(response);
      }
    }

    /// <summary>
    /// Only the spinner is stopped; the response is not inspected, and join progress is tracked
    /// through the game-request signals instead.
    /// </summary>
    void OnJoinGame(Response response)
    {
      Spinner?.SetIsSpinning(false, _joinGameSpinnerTarget);
    }

    void OnRequestingGame()
    {
      _isJoiningGame = true;
    }

    void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
    {
      _isJoiningGame = false;
    }

    void OnRequestingGameFailed()
    {
      _isJoiningGame = false;
    }

    void OnViewClanPressed()
    {
      if (Spinner != null && _viewClanSpinnerTarget != null)
      {
        Spinner.SetIsSpinning(true, _viewClanSpinnerTarget);
      }

      // ViewModel is not null-checked here, unlike most other handlers.
      ViewModel.RequestFullClan(OnFullClanReceived);
    }

    void OnFullClanReceived(RemoteClanData data)
    {
      if (Spinner != null && _viewClanSpinnerTarget != null)
      {
        Spinner.SetIsSpinning(false, _viewClanSpinnerTarget);
      }

      // The roster opens only for a full clan with its member list, and the clan id is passed as
      // the menu context.
      if (data != null && data.IsFullClan && data.HasMemberList)
      {
        _requestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ClanRoster, true, data.Clan.ClanID);
      }
      else if (Message != null)
      {
        Message.Display("Could not retrieve the clan");
      }
    }

    void OnInviteToClanPressed()
    {
      Spinner?.SetIsSpinning(true, _inviteToClanSpinnerTarget);
      ViewModel.InviteToClan(OnInvitedToClan);
    }

    void OnInvitedToClan(Response response)
    {
      Spinner?.SetIsSpinning(false, _inviteToClanSpinnerTarget);

      if (response.Success)
      {
        RefreshAll();
      }
      else
      {
        Message?.DisplayServerError(response);
      }
    }

    void OnUserUpdated(RemoteUserData userData)
    {
      // Ignores updates while the view is inactive or for a different user. If GetProfile returns
      // null, the comparison against null is false, so nothing refreshes. userData.Profile is read
      // without a check.
      if (userData != null && isActiveAndEnabled && userData.Profile.UserID == ViewModel.GetProfile()?.UserID)
      {
        RefreshAll();
      }
    }
  }
}
