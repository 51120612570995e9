// Stand-in for the Neon engine's Neon.Core.BuiltInMessageTypes: message ids the engine itself reserves.
namespace Neon.Core
{
    public static class BuiltInMessageTypes
    {
        // Player input sent by the owning client every input interval
        public const ushort PlayerInput = 1;
    }
}
