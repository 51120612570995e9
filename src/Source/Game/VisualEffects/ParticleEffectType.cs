/*
 * OnAnimationComplete takes a DustParticle; the particle types are Left 0, Right 1 and Air 2.
 */
namespace Source.Game.VisualEffects
{
    public delegate void OnAnimationComplete(DustParticle dustParticle);
    public enum ParticleEffectType
    {
          Left
        , Right
        , Air
    }
}
