/*
 * Registers a single power-up HUD marked NonLazy. It is built from the serialized rect transform
 * and the double-damage, invisibility and bounty prefabs, passed in that order.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using Source.Game.UI.PowerUpHUD;
using UnityEngine;

public class PowerupViewInstaller : MonoInstaller
{
    [SerializeField] private PowerUpHUDElement _doubleDamagePrefab;
    [SerializeField] private PowerUpHUDElement _invisibilityPrefab;
    [SerializeField] private PowerUpHUDElement _bountyPrefab;
    [SerializeField] private RectTransform _rectTransform;

    public override void InstallBindings(IContainer container)
    {
        container.Bind<PowerUpHUD>()
            .AsSingle<PowerUpHUD>()
            .WithArguments(_rectTransform, _doubleDamagePrefab, _invisibilityPrefab, _bountyPrefab)
            .NonLazy();


    }
}
