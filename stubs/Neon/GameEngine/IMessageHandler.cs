// Stand-in for the Neon engine's Neon.Core.GameEngine.IMessageHandler<T>: an entity that accepts an
// in-process message of type T.
namespace Neon.Core.GameEngine
{
    public interface IMessageHandler<T>
    {
        void ReceiveMessage(T msg);
    }

    /// <summary>
    /// An entity whose past state the engine can rewind to (lag compensation) and then restore.
    /// </summary>
    public interface IRewindable
    {
        bool Rewind(double time);
        void Restore();
    }
}
