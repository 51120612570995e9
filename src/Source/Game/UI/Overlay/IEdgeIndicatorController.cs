namespace Source.Game.UI.Overlay
{
    /// <summary>
    /// The edge indicator system of the gameplay HUD (arrows at the screen's edge pointing at teammates,
    /// pickups and bounty targets off screen). It is bound non-lazily and runs by itself through its
    /// Initialize, Tick and Dispose; callers need nothing else from it.
    /// </summary>
    public interface IEdgeIndicatorController
    {
    }
}
