/*
 * Marker interface for light controllers; it declares no members.
 */
namespace Source.Game.Graphics {
    public interface ILightController {
    }
}
