/*
 * Signal carrying a ModeDetails value, an immutable pair of mode name and goal text.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Signals {
    /// <summary>
    /// Only the constructor sets the fields; default(ModeDetails) leaves both strings null.
    /// </summary>
    public struct ModeDetails {
        private string _modeName;
        private string _goalText;

        public ModeDetails(string modeName, string goalText) {
            this._modeName  = modeName;
            this._goalText = goalText;
        }
        public string ModeName {
            get { return _modeName; }
        }
        public string GoalText {
            get { return _goalText; }
        }
    }

    public sealed class SetModeDetailsSignal : Signal<ModeDetails> { }
}
