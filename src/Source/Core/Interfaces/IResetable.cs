/*
 * Contract for returning an object to a starting state with one parameterless call.
 */
namespace Source.Core.Interfaces
{
    public interface IResetable
    {
        void Reset();
    }
}
