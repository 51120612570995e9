/*
 * Fills the rank panel after a round: the XP gained label, a slider animated from the old rank and
 * XP to the new, and a rank icon that switches to the new rank's sprite only when the rank
 * changes. The slider asks GetXPToCompleteLevel for each level's threshold, which reads level
 * records from the injected data service. Injection supplies the data service and rank atlas, and
 * Initialize logs any that are missing.
 */
#region

using Source.Core.WebServices;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Lobby;
using SBM;
using SBM.DependencyInjection;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;

#endregion

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class RankContentsView : SBMBehaviour, IInitialize
    {
        #region Private Fields
        private const string RankPrefix = "Rank";
        private const string RankUpParam = "RankUp";

        #region SerializedFields
        [SerializeField]
        private AE_AnimateSlider _levelXPView;
        [SerializeField]
        private TMP_Text _xpGainText;
        [SerializeField]
        private AE_SwitchIcon _rankIcon;
        #endregion

        private IDataService _dataService;
        private IRankAtlas _rankAtlas;
        #endregion

        #region Injections

        [Inject]
        public IDataService DataService
        {
            set { _dataService = value; }
        }

        [Inject]
        public IRankAtlas RankAtlas
        {
            set { _rankAtlas = value; }
        }

        #endregion

        #region Awake

        protected override void Awake()
        {
            base.Awake();
            if (_levelXPView == null)
                LogError("_levelXPView is null!");

            if (_xpGainText == null)
                LogError("_xpGainText is null!");

            if (_rankIcon == null)
                LogError("_rankIcon is null!");
        }

        #endregion

        #region IInitialize

        public void Initialize()
        {
            if (_dataService is null)
                LogError("_dataService is null!");

            if (_rankAtlas is null)
                LogError("_rankAtlas is null!");
        }

        #endregion

        #region OnDestroy

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _dataService = null;
            _rankAtlas = null;
        }

        #endregion

        public void Populate(int oldRank, int newRank, int oldXP, int newXP)
        {
            if (_xpGainText != null)
            {
                // Shows the raw difference after a "+"; for example, 1200 to 1450 XP gives "+250".
                _xpGainText.text = "+" + (newXP - oldXP);
            }

            if (_levelXPView != null)
            {
                _levelXPView.Populate(RankUpParam, oldRank, newRank, oldXP, newXP, GetXPToCompleteLevel);
            }

            if (_rankIcon != null)
            {
                _rankIcon.originalSprite = _rankAtlas.GetSprite(oldRank);
                if (oldRank == newRank)
                {
                    //No level up so no new sprite
                    _rankIcon.levelUpSprite = _rankIcon.originalSprite;
                }
                else
                {
                    _rankIcon.levelUpSprite = _rankAtlas.GetSprite(newRank);
                }
            }
        }

        /// <summary>
        /// Returns the XP stored on the given level's record, or 0 when the data service has no
        /// such level.
        /// </summary>
        private int GetLevelXP(int level)
        {
            int xp = 0;
            Level existingLevel = _dataService.GetLevel(level);
            if (existingLevel is not null)
            {
                xp = existingLevel.XPRequireed;
            }

            return xp;
        }

        /// <summary>
        /// A level's threshold is the XP stored on the next level's record; for example, level 5
        /// reads level 6's value. At the highest level, where no next record exists, it falls back
        /// to the level's own value, and to 0 if that is missing too.
        /// </summary>
        private int GetXPToCompleteLevel(int level)
        {
            int xp = 0;

            int nextLevel = level + 1;
            Level existingLevel = _dataService.GetLevel(nextLevel);
            if (existingLevel is not null)
            {
                xp = existingLevel.XPRequireed;
            }
            else
            {
                xp = GetLevelXP(level);
            }

            return xp;
        }
    }
}
