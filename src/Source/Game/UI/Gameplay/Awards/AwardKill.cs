using UnityEngine;
using UnityEngine.UI;

using TMPro;

using SBM.Utility;

using NorviRio.Core;

using Source.Core.Tweens;
using Source.Core.Util;

namespace Source.Game.UI.Gameplay.Awards
{
    /// <summary>
    /// MonoBehavior class that encapsulates a designer specific kill award element.
    /// </summary>
    public sealed class AwardKill: AnimateUIElement
    {
        #region Constants

        /// <summary>
        /// {0} receives the victim's alias.
        /// </summary>
        private static readonly string DescriptionFormat = "Killed {0}";

        /// <summary>
        /// The multiplier and icon appear only from the third kill in a streak. Kills 1 and 2 show
        /// just the description.
        /// </summary>
        private const int KillStreak = 3;

        #endregion // Constants

        #region Fields

        [SerializeField]
        private Image _killIcon;

        [SerializeField]
        private TextMeshProUGUI _killMultiplier;

        [SerializeField]
        private TextMeshProUGUI _description;

        [SerializeField]
        private CustomColors _customColours;

        #endregion // Fields

        #region Monobehaviour

        /// <summary>
        /// MonoBehavior override.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if(_killMultiplier == null)
            {
                LogError("Kill multiplier reference not set! GameObject: {0}", name);
            }

            if(_description == null)
            {
                LogError("Description reference not set! GameObject: {0}", name);
            }

            if(_customColours == null)
            {
                LogError("Custom colours reference not set! GameObject: {0}", name);
            }
        }
        #endregion // Monobehaviour

        #region AnimateUIElement

        /// <summary>
        /// AnimateUIElement override.
        /// </summary>
        /// <param name="show">Show the UI Element.</param>
        protected override void Activate(bool show = true)
        {
            // The description follows visibility both ways, but the icon and multiplier are only
            // switched off here. Enter decides when they turn on.
            base.Activate(show);
            
            // hide the description
            _description.enabled = _show;

            // disable the kill icon and multiplier, they will be turned on in the enter if need be.
            if(!_show)
            {
                _killIcon.enabled = false;
                _killMultiplier.enabled = false;
            }

        }

        /// <summary>
        /// Shows the kill award.
        /// </summary>
        /// <param name="kills">Current kill streak count.</param>
        /// <param name="killType">The type of kill.</param>
        /// <param name="vicitm">Alias of the kill victim.</param>
        /// <param name="startScale">Beggining scale.</param>
        /// <param name="endScale">Ending scale.</param>
        /// <param name="time">The time the scale occurs during.</param>
        /// <param name="type">The easing type to use during scale.</param>
        public void Enter(int kills, AwardKillType killType, string vicitm, Vector3 startScale, Vector3 endScale, float time = 1, EasingTypes type = EasingTypes.CubicOut)
        {
            // show the award
            Enter(startScale, endScale, time, type);

            // regular kill
            if(killType == AwardKillType.Killed)
            {
                // set the kill streak amount and enable if needed.
                _killMultiplier.text = LUTUtility.GetIntStringFromLUT(kills);
                // The multiplier text is set even when hidden. For example, kills 2 gives hidden
                // and kills 3 gives shown.
                bool enable = (kills >= KillStreak);
                _killMultiplier.enabled = enable;
                _killIcon.enabled = enable;

                // set victim name
                _description.text = string.Format(DescriptionFormat, vicitm);
                // Regular kills are yellow; every other award type is light grey.
                _description.color = _customColours.Yellow;
            }
            else // assist, savoir, avenger, suicide
            {
                // set title text and color.
                _description.color = _customColours.LightGrey;

                // hide the kill icon and multiplier
                _killMultiplier.enabled = false;
                // Non-kill awards never show the streak multiplier or icon.
                _killIcon.enabled = false;

                // The description is the type label instead of the victim's name.
                _description.text = GetString(killType);
            }
        }

        #endregion // AnimateUIElement

        #region Private Methods

        /// <summary>
        /// Private method that gets the string representation of the AwardKillType.
        /// </summary>
        /// <param name="killType">AwardKillType label.</param>
        /// <returns>The label for the kill type.</returns>
        private string GetString(AwardKillType killType)
        {
            string label = string.Empty; 

            // Any type not listed falls to "Invalid". Killed never arrives here because Enter
            // handles it first.
            switch(killType)
            {
                case AwardKillType.Assist:
                    label = "Assist";
                    break;
                case AwardKillType.Savior:
                    label = "Savior";
                    break;
                case AwardKillType.Avenger:
                    label = "Avenger";
                    break;
                case AwardKillType.Suicide:
                    label = "Suicide";
                    break;
                case AwardKillType.SentryDestroyed:
                    label = "Sentry Destroyed";
                    break;
                case AwardKillType.DroneDestroyed:
                    label = "Drone Destroyed";
                    break;
                default:
                    label = "Invalid";
                    break;
            }

            return label;
        }
        #endregion // Private Methods
    }
}
