// Stand-in for the Neon engine's Neon.Core.GameEngine.GameContext: which side an engine runs on.
// The other spellings are the ones older callers use.
namespace Neon.Core.GameEngine
{
    public enum GameContext
    {
        Client,
        Server,
        GameClient = Client,
        GameServer = Server,
        CLIENT = Client,
        SERVER = Server,
    }
}
