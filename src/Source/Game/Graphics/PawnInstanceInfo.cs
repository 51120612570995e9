/*
 * A component that carries a colour and an array of body-part values, plus an installer that binds
 * the instance assigned in the inspector.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.Graphics
{
    public class BatchInstanceInfo : MonoBehaviour
    {
        public Color    _color;
        public float[]  _bodyParts;
    }

    public class BatchInstanceInfoInstaller : MonoInstaller
    {
        
        [SerializeField] private BatchInstanceInfo _batchInstanceInfo;
        
        public override void InstallBindings(IContainer container)
        {
            // Binds the serialized instance itself, so every consumer gets that same component.
            container.Bind<BatchInstanceInfo>().AsSingle(_batchInstanceInfo);
        }
    }
}
