/*
 * Declares an interface with no members, so any class can implement it.
 */
namespace Source.Core.ResourceServices
{
  public interface IAtlasLoader
  {
  }
}
