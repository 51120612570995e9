/*
 * Three status text states: Mode 0, Goal 1, ScoreStanding 2.
 */
namespace Source.Game.UI.RoundStateBar
{
    public enum StatusTextState
    {
        Mode,
        Goal,
        ScoreStanding
    }
}
