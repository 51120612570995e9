/*
 * Contract for folding another object of the same class type into this one.
 */
namespace Source.Core.Interfaces
{
    public interface IMergeable<T> where T : class
    {
        bool Merge(T other);          
    }
}
