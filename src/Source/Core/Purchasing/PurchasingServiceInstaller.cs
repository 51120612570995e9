/*
 * Binds IPurchasingService to one shared UnityPurchasingService instance in the container.
 */
using UnityEngine;
using SBM.Logging;
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;

namespace Source.Core.Purchasing 
{
    public class PurchasingServiceInstaller : MonoInstaller 
    {
        public override void InstallBindings(IContainer container) 
        {
            container.Bind<IPurchasingService>().AsSingle<UnityPurchasingService>();
        }
    }
}
