namespace Source.Game.UI.Gameplay.CountdownTimers
{
    public interface ICountdownTimerController
    {
    }
}
