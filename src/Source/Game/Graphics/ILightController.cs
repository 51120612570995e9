namespace Source.Game.Graphics
{
    /// <summary>
    /// The scene's light controller, which feeds the registered lights to the shaders; bound so that
    /// the scene cameras can be delay-injected into it.
    /// </summary>
    public interface ILightController
    {
    }
}
