/*
 * Declares a factory for IInternalAudioEvent that only forwards the container and initial size (10
 * by default) to ObjectFactory.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Factories;

namespace Source.Core.Audio
{
    public sealed class InternalAudioEventFactory : ObjectFactory<IInternalAudioEvent>
    {
        public InternalAudioEventFactory(IContainer container, int initialSize = 10) : base(container, initialSize)
        {
        }
    }
}
