using NorviRio.Core;

namespace Source.Game.UI.Gameplay.Awards
{
    /// <summary>
    /// Class that holds data for each award's event.
    /// </summary>
    public class AwardEventArgs
    {
        #region Fields

        private AwardKillType _killType;
        private int _score;
        private AwardMedalType _medalType;
        private string _alias;
        private bool _suicide;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="killType">The type of kill that accured.</param>
        /// <param name="score">The score.</param>
        /// <param name="suicide">Did the local player commit suicide.</param>
        /// <param name="alias">Alias of kill victim.</param>
        public AwardEventArgs(AwardKillType killType, int score, bool suicide, string alias) : this(killType, AwardMedalType.Invalid, score, alias, suicide)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="medalType">Medal type.</param>
        /// <param name="score">The score.</param>
        public AwardEventArgs(AwardMedalType medalType, int score) : this(AwardKillType.Invalid, medalType, score, string.Empty, false)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="killType">The type of kill that occurred.</param>
        /// <param name="medalType">The type of medal earned.</param>
        /// <param name="score">The score.</param>
        /// <param name="suicide">Did the local player commit suicide.</param>
        /// <param name="alias">Alias of kill victim.</param>
        public AwardEventArgs(AwardKillType killType, AwardMedalType medalType, int score, string alias, bool suicide)
        {
            // Each event carries either a kill or a medal. The kill constructor sets the medal to
            // Invalid, and the medal constructor sets the kill to Invalid with an empty alias and
            // no suicide.
            _killType = killType;
            _score = score;
            _medalType = medalType;
            // The short kill constructor takes suicide before alias, but this one takes alias
            // before suicide. Their differing types stop a silent swap.
            _alias = alias;
            _suicide = suicide;
        }
        #endregion // Constructor

        #region Public Propertie

        /// <summary>
        /// Gets the type of kill that occurred.
        /// </summary>
        public AwardKillType AwardKillType
        {
            get
            {
                // This is Invalid when the event was built with the medal constructor.
                return _killType;
            }
        }

        /// <summary>
        /// Obtains the score.
        /// </summary>
        public int Score
        {
            get
            {
                return _score;
            }
        }

        /// <summary>
        /// Gets the type of medal earned.
        /// </summary>
        public AwardMedalType AwardMedalType
        {
            get
            {
                // This is Invalid when the event was built with the short kill constructor.
                return _medalType;
            }
        }

        /// <summary>
        /// Obtains whether the local player committed suicide.
        /// </summary>
        public bool Suicide
        {
            get
            {
                return _suicide;
            }
        }

        /// <summary>
        /// Gets the alias.
        /// </summary>
        public string Alias
        {
            get
            {
                return _alias;
            }
        }
        #endregion // Properties

        #region Overrides

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>Return a string representing this object.</returns>
        public override string ToString()
        {
            // Both types are always printed, so the one that does not apply shows as Invalid.
            return string.Format("Kills: {0} Medals: {1} Score: {2} Alias: {3} Suicide: {4}", _killType, _medalType, _score, _alias, _suicide);
        }
        #endregion // Overrides
    }
}
