using SBM.DependencyInjection;
using SBM.DependencyInjection.Containers;
using Source.Game.Controllers.Input;
using Source.Game.Game_Inits.Menus.PostGame;
using Source.Game.Objects.Pawns.View;
using Source.Game.UI.View;
using Source.Game.UI.View.Boosts.Weapon;
using Source.Game.UI.View.Boosts.Weapon.Projectile;
using Source.Game.UI.View.Gameplay;
using Source.Game.UI.View.Gameplay.Notifications;
using Source.Game.UI.View.Gameplay.ScoreBoard;
using Source.Game.UI.View.Gameplay.ScoreBoard.Tabs;
using Source.Game.Weapons.Views.Projectile;
using UnityEngine;

namespace Source.Game.Objects.Robots.View
{
    /// <summary>
    /// Specifies the bindings for all scene-specific services.
    /// </summary>
    public class RobotViewInstaller : ActorVisualInstaller<RobotAnimator>
    {
        [SerializeField]
        private RobotBones _actorbones;

        public override void InstallBindings(IContainer container)
        {
            base.InstallBindings(container);

            container.Bind<IPawnWeapon>().AsSingle<RobotWeapon>();
            container.Bind<IPawnBones>().AsSingle(_actorbones);
            container.Bind<Animator>().AsSingle(_animator);
        }
    }
}
