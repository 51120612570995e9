/*
 * Declares a signal class whose payload is a ParticleAttractor.ParticleType value.
 */
using SBM.DependencyInjection.Signals;

public class ParticleLifetimeCompleteSignal : Signal<ParticleAttractor.ParticleType> { }
