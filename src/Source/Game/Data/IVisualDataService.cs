/*
 * Declares lookup of visual definitions for avatars, robots, perks, weapons, projectiles, pickups
 * and store items, plus loading of the assets they name. Asset requests return void and deliver
 * through an AssetLoadedHandler. Several have a matching Release method that takes back the
 * delivered asset, so code that loads a card sprite, a card background or a menu weapon has a call
 * to give it back.
 */
using System;
using System.Collections.ObjectModel;
using NorviRio.Core;
using Source.Core.Audio;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Game.Graphics;
using Source.Game.UI;
using Source.Game.UI.Menus;
using UnityEngine;

namespace Source.Game.Data
{
    public interface IVisualDataService : IDisposable
    {
        /// <summary>
        /// Read-only views; callers can enumerate entries but cannot add or remove them.
        /// </summary>
        ReadOnlyCollection<AvatarVisualData> Avatars { get; }

        ReadOnlyCollection<RobotVisualData> Robots { get; }

        ReadOnlyCollection<PerkVisualData> Perks { get; }
        
        ReadOnlyCollection<WeaponVisualData> Weapons { get; }

        bool Loaded { get; }

        void LoadVisualData();
        
        AvatarVisualData GetAvatar(int id);

        RobotVisualData GetRobot(int id);

        PerkVisualData GetPerk(int id);

        WeaponVisualData GetWeapon(int id);

        /// <summary>
        /// Looked up by weapon ID rather than by a projectile ID.
        /// </summary>
        ProjectileVisualData GetProjectile(int weaponID);

        /// <summary>
        /// Keyed by SpawnItemType rather than by an int ID.
        /// </summary>
        PickupVisualData GetPickup(SpawnItemType pickupType);

        StoreVisualData GetStoreVisualData(int id);


        /**
         * Retrieve Weapon asset with specified AssetType.
         */
        void GetAsset<T>(IEquippable equippable, AssetType assetType, AssetLoadedHandler<T> onAssetsLoaded = null) where T : UnityEngine.Object;

        /// <summary>
        /// The callback defaults to null and can be omitted; AssetType picks the variant, such as a
        /// low- or high-res prefab or a team material.
        /// </summary>
        void GetWeaponAsset<T>(int id, AssetType assetType, AssetLoadedHandler<T> onAssetsLoaded = null) where T : UnityEngine.Object;

        void GetPerkAsset<T>(int id, AssetType assetType, AssetLoadedHandler<T> onAssetsLoaded = null) where T : UnityEngine.Object;
        
        /**
         * Grab a Sprite asset directly from the weapon's AssetBundle.
         */
        void GetCardSprite(IEquippable equippable, AssetLoadedHandler<Sprite> assetLoadedHandler);
        
        /// <summary>
        /// Counterpart of GetCardSprite; takes the same equippable and the sprite it delivered.
        /// </summary>
        void ReleaseCardSprite(IEquippable equippable, Sprite sprite);
        
        /// <summary>
        /// Loads by weapon ID; the overload below takes weapon data and visual data, matching what
        /// ReleaseMenuWeapon takes.
        /// </summary>
        void LoadMenuWeapon(int weaponID, bool isBlueprint, AssetLoadedHandler<MenuAvatarWeapon> onWeaponLoaded);
        
        void LoadMenuWeapon(Source.Core.WebServices.Data.Weapon weapon, EquippableVisualData weaponVisualData, bool isBlueprint, AssetLoadedHandler<MenuAvatarWeapon> onWeaponLoaded);
        
        /// <summary>
        /// Perks load into the same MenuAvatarWeapon type as weapons.
        /// </summary>
        void LoadMenuPerk(int perkID, bool isBlueprint, AssetLoadedHandler<MenuAvatarWeapon> onPerkLoaded);
        
        void LoadMenuPerk(Source.Core.WebServices.Data.Perk perk, EquippableVisualData perkVisualData, bool isBlueprint, AssetLoadedHandler<MenuAvatarWeapon> onPerkLoaded);

        /// <summary>
        /// Release the MenuAvatarWeapon and 
        /// </summary>
        /// <param name="menuAvatarWeapon"></param>
        /// <param name="weaponVisualData"></param>
        /// <param name="isBlueprint"></param>
        void ReleaseMenuWeapon(MenuAvatarWeapon menuAvatarWeapon, EquippableVisualData weaponVisualData, bool isBlueprint);
        
        /// <summary>
        /// Release a loaded card effect from resource services with a given type
        /// </summary>
        /// <param name="weaponVisualData">weapon visual data of the card effect to release</param>
        /// <param name="specialEffect">actual effect underlying asset to release</param>
        void ReleaseCardEffect(WeaponVisualData weaponVisualData, GameObject specialEffect);

        /// <summary>
        /// Pairs with ReleaseCardBackground the same way the card sprite calls pair.
        /// </summary>
        void GetCardBackground(IEquippable equippable, AssetLoadedHandler<Sprite> onCardBackgroundLoaded);

        void ReleaseCardBackground(IEquippable equippable, Sprite sprite);

        /// <summary>
        /// Delivers a GameObject; AssetType picks which variant is loaded.
        /// </summary>
        void LoadAvatar(int id, AssetType assetType, AssetLoadedHandler<GameObject> prefabLoadedHandler);

        /// <summary>
        /// Keyed by store visual data ID, the same ID that GetStoreVisualData takes.
        /// </summary>
        void GetStoreItemAsset(int storeVisualDataID, AssetLoadedHandler<GameObject> prefabLoadedHandler);
    }
}
