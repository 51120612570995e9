/*
 * An empty interface that requires nothing of the types implementing it.
 */
namespace Source.Game.UI.KillLog
{
    public interface IKillLogView
    {
    }
}
