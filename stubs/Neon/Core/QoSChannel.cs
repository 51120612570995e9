// Stand-in for the Neon engine's Neon.Core.QoSChannel: the delivery class a message is sent with.
namespace Neon.Core
{
    public enum QoSChannel
    {
        Unreliable,
        Reliable,
        Ordered,
        Data,
        SequencedUnreliableOrdered,
        // Older spelling used by some callers
        UNRELIABLE_ORDERED = SequencedUnreliableOrdered,
    }
}
