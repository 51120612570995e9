/*
 * Holds the visual definition records for avatars, robots, perks, weapons, pickups and store
 * items, loaded from the data asset bundle, and serves lookups by ID plus asynchronous loads of
 * their art. LoadVisualData must run first: it requests every record type in one pass, and each
 * completion callback fills one list, with weapons also filling the ID map that GetWeapon reads.
 * Art requests pass a bundle name and an asset name from a record to the resource service. Menu
 * weapon, perk and avatar loads run as coroutines that cache what they load, and the Release
 * methods hand the same asset names back. Dispose empties and drops the record lists.
 */
using NorviRio.Core;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.AssetBundleServices;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.UI;
using Source.Game.UI.Menus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.Data
{
	public sealed class VisualDataService : IVisualDataService, IDisposable
	{
		private const int EpicRarity = 3;

		/// <summary>
		/// Bundle that supplies card backgrounds for weapons below rarity 3; see GetCardBackground.
		/// </summary>
		private static readonly string WeaponSharedAssetBundle = "weapons_shared";

		private IDataService _dataService;

		private IResourceService _resourceService;

		private List<AvatarVisualData> _avatars;

		private List<RobotVisualData> _robots;

		private List<PerkVisualData> _perks;

		private List<WeaponVisualData> _weapons;

		/// <summary>
		/// ID-keyed index over the same weapon records as _weapons, built in OnWeaponsLoaded and
		/// read by GetWeapon, and through it by GetProjectile and the weapon asset loads.
		/// </summary>
		private Dictionary<int, WeaponVisualData> _weaponMap;

		private List<PickupVisualData> _pickups;

		private List<StoreVisualData> _storeItems;

		private ISBMLog _logger;

		private ICoroutine _coroutineService;

		/// <summary>
		/// Each collection property returns null, not an empty collection, until its load callback
		/// has run, and again after Dispose.
		/// </summary>
		public ReadOnlyCollection<AvatarVisualData> Avatars => _avatars?.AsReadOnly();

		public ReadOnlyCollection<RobotVisualData> Robots => _robots?.AsReadOnly();

		public ReadOnlyCollection<PerkVisualData> Perks => _perks?.AsReadOnly();

		public ReadOnlyCollection<WeaponVisualData> Weapons => _weapons?.AsReadOnly();

		/// <summary>
		/// Tracks only the weapon callback; the other lists are filled by their own callbacks, so
		/// any of them can still be null while this is true.
		/// </summary>
		public bool Loaded => _weapons != null;

		public VisualDataService(IDataService dataService, IResourceService resourceService, ISBMLog logger, ICoroutine coroutineService)
		{
			_logger = logger;
			_dataService = dataService;
			_resourceService = resourceService;
			_coroutineService = coroutineService;
		}

		/// <summary>
		/// Returns the service to its unloaded state: Loaded turns false and list lookups return
		/// null. The logger is dropped too, which is why the Release methods test _logger before
		/// logging.
		/// </summary>
		public void Dispose()
		{
			if (_avatars != null && _avatars.Count > 0)
			{
				_avatars.Clear();
			}
			if (_robots != null && _robots.Count > 0)
			{
				_robots.Clear();
			}
			if (_perks != null && _perks.Count > 0)
			{
				_perks.Clear();
			}
			if (_weapons != null && _weapons.Count > 0)
			{
				_weapons.Clear();
			}
			if (_pickups != null && _pickups.Count > 0)
			{
				_pickups.Clear();
			}
			if (_weaponMap != null && _weaponMap.Count > 0)
			{
				_weaponMap.Clear();
			}
			_avatars = null;
			_robots = null;
			_perks = null;
			_weapons = null;
			_logger = null;
			_pickups = null;
			_weaponMap = null;
		}

		/// <summary>
		/// Issues one GetAllAssets request per record type against the same data bundle. Each
		/// On...Loaded callback then fills its own field. Lookups for a type return null until its
		/// callback has run.
		/// </summary>
		public void LoadVisualData()
		{
			if (_resourceService != null)
			{
				string assetBundleName = AssetBundleUtility.GetAssetBundleName(AssetBundleType.data, string.Empty);
				_resourceService.GetAllAssets<AvatarVisualData>(assetBundleName, OnAvatarDataLoaded);
				_resourceService.GetAllAssets<RobotVisualData>(assetBundleName, OnRobotDataLoaded);
				_resourceService.GetAllAssets<PerkVisualData>(assetBundleName, OnPerkDataLoaded);
				_resourceService.GetAllAssets<WeaponVisualData>(assetBundleName, OnWeaponsLoaded);
				_resourceService.GetAllAssets<PickupVisualData>(assetBundleName, OnPickupLoaded);
				_resourceService.GetAllAssets<StoreVisualData>(assetBundleName, OnStoreVisualDataLoaded);
			}
			else
			{
				_logger.LogError("unable to get resource service!");
			}
		}

		/// <summary>
		/// Linear scan that returns the first non-null entry matching both ID and variant. For
		/// example, ID 7 with variant 2 skips an entry with ID 7 and variant 0. A null or empty
		/// list gives null.
		/// </summary>
		private T GetDetailData<T>(List<T> collection, int id, int variantID) where T : VisualDetailInfo
		{
			T result = null;
			if (collection != null && collection.Count > 0)
			{
				int i = 0;
				for (int count = collection.Count; i < count; i++)
				{
					T val = collection[i];
					if (val != null && val.ID == id && val.VariantID == variantID)
					{
						result = val;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Linear scan by ID; if IDs repeat the first match wins, null entries are skipped, and a
		/// null or empty list gives null.
		/// </summary>
		private T GetData<T>(List<T> collection, int id) where T : VisualInfo
		{
			T result = null;
			if (collection != null && collection.Count > 0)
			{
				int i = 0;
				for (int count = collection.Count; i < count; i++)
				{
					T val = collection[i];
					if (val != null && val.ID == id)
					{
						result = val;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// TryGetValue leaves value at null on a miss, and a null map skips the call, so both cases
		/// return null.
		/// </summary>
		private T GetData<T>(Dictionary<int, T> collection, int id) where T : VisualInfo
		{
			T value = null;
			collection?.TryGetValue(id, out value);
			return value;
		}

		public AvatarVisualData GetAvatar(int id)
		{
			return GetData(_avatars, id);
		}

		public RobotVisualData GetRobot(int id)
		{
			return GetData(_robots, id);
		}

		public PerkVisualData GetPerk(int id)
		{
			return GetData(_perks, id);
		}

		/// <summary>
		/// Reads the map, so this costs one hash lookup rather than a scan of _weapons.
		/// </summary>
		public WeaponVisualData GetWeapon(int id)
		{
			return GetData(_weaponMap, id);
		}

		/// <summary>
		/// Projectile visuals live on the weapon record, so the ID here is a weapon ID; an unknown
		/// weapon gives null.
		/// </summary>
		public ProjectileVisualData GetProjectile(int id)
		{
			ProjectileVisualData result = null;
			WeaponVisualData weapon = GetWeapon(id);
			if (weapon != null)
			{
				result = weapon.Projectile;
			}
			return result;
		}

		/// <summary>
		/// Matches on pickup type rather than ID, returning the first entry of that type.
		/// </summary>
		public PickupVisualData GetPickup(SpawnItemType pickupType)
		{
			PickupVisualData result = null;
			int i = 0;
			for (int count = _pickups.Count; i < count; i++)
			{
				PickupVisualData val = _pickups[i];
				if (val != null && val.PickupType == pickupType)
				{
					result = val;
					break;
				}
			}
			return result;
		}

		public StoreVisualData GetStoreVisualData(int id)
		{
			return GetData(_storeItems, id);
		}

		public void GetAsset<T>(IEquippable equippable, AssetType assetType, AssetLoadedHandler<T> onAssetsLoaded = null) where T : UnityEngine.Object
		{
			GetEquippableAsset(equippable, assetType, onAssetsLoaded);
		}

		public void GetWeaponAsset<T>(int id, AssetType assetType, AssetLoadedHandler<T> onAssetsLoaded = null) where T : UnityEngine.Object
		{
			GetEquippableAsset(GetWeapon(id), assetType, onAssetsLoaded);
		}

		public void GetPerkAsset<T>(int id, AssetType assetType, AssetLoadedHandler<T> onAssetsLoaded = null) where T : UnityEngine.Object
		{
			GetEquippableAsset(GetPerk(id), assetType, onAssetsLoaded);
		}

		/// <summary>
		/// Maps the requested AssetType to the matching asset-name field of the record and loads
		/// that asset from the record's own bundle. For example, PrefabLowRes loads InGamePrefab
		/// and PrefabHighRes loads MenuPrefab. The wrapper delegates tolerate a null handler. An
		/// AssetType with no case is logged, and the handler is never called.
		/// </summary>
		private void GetEquippableAsset<T>(IEquippable equippable, AssetType assetType, AssetLoadedHandler<T> onAssetsLoaded) where T : UnityEngine.Object
		{
			if (equippable == null) return; // no visual data loaded for it: no art
			string assetBundleName = equippable.AssetBundleName;
			switch (assetType)
			{
			case AssetType.PrefabLowRes:
				_resourceService.GetAsset(assetBundleName, equippable.InGamePrefab, delegate(T asset)
				{
					onAssetsLoaded?.Invoke(asset);
				});
				break;
			case AssetType.PrefabHighRes:
				_resourceService.GetAsset(assetBundleName, equippable.MenuPrefab, delegate(T asset)
				{
					onAssetsLoaded?.Invoke(asset);
				});
				break;
			case AssetType.MaterialLowRes:
				_resourceService.GetAsset(assetBundleName, equippable.MaterialLowRes, delegate(T asset)
				{
					onAssetsLoaded?.Invoke(asset);
				});
				break;
			case AssetType.MaterialTeamOne:
				_resourceService.GetAsset(assetBundleName, equippable.MaterialTeamOne, delegate(T asset)
				{
					onAssetsLoaded?.Invoke(asset);
				});
				break;
			case AssetType.MaterialTeamTwo:
				_resourceService.GetAsset(assetBundleName, equippable.MaterialTeamTwo, delegate(T asset)
				{
					onAssetsLoaded?.Invoke(asset);
				});
				break;
			case AssetType.MaterialHighRes:
				_resourceService.GetAsset(assetBundleName, equippable.MaterialHighRes, delegate(T asset)
				{
					onAssetsLoaded?.Invoke(asset);
				});
				break;
			case AssetType.MaterialHighResIBL:
				_resourceService.GetAsset(assetBundleName, equippable.MaterialHighResIBL, delegate(T asset)
				{
					onAssetsLoaded?.Invoke(asset);
				});
				break;
			case AssetType.Outline:
				_resourceService.GetAsset(assetBundleName, equippable.Outline, delegate(T asset)
				{
					onAssetsLoaded?.Invoke(asset);
				});
				break;
			case AssetType.CardEffect:
				_resourceService.GetAsset(assetBundleName, equippable.CardEffect, delegate(T asset)
				{
					onAssetsLoaded?.Invoke(asset);
				});
				break;
			default:
				_logger.LogError("No asset specified for loading: " + assetType);
				break;
			}
		}

		/// <summary>
		/// Chooses the data-service lookup from the runtime type of the visual record, using the
		/// same ID. Any other equippable type is logged and yields null.
		/// </summary>
		private BaseData GetData(IEquippable equippable)
		{
			BaseData result;
			if (equippable is WeaponVisualData)
			{
				result = _dataService.GetWeapon(equippable.ID);
			}
			else if (equippable is PerkVisualData)
			{
				result = _dataService.GetPerk(equippable.ID);
			}
			else if (equippable is AvatarVisualData)
			{
				result = _dataService.GetAvatar(equippable.ID);
			}
			else
			{
				result = null;
				_logger.LogError("Unable to get data for equippable of type: {0}", equippable.GetType());
			}
			return result;
		}

		/// <summary>
		/// Loads the whole sprite atlas, then picks the sprite named after the CardSprite path
		/// without folder or extension, so "Cards/blade.png" becomes "blade".
		/// </summary>
		public void GetCardSprite(IEquippable equippable, AssetLoadedHandler<Sprite> assetLoadedHandler)
		{
			if (equippable == null) return; // no visual data loaded for it: no card art
			_resourceService.GetAsset(equippable.AssetBundleName, equippable.CardSpriteAtlas, delegate(SpriteAtlas spriteAtlas)
			{
				string name = Path.GetFileNameWithoutExtension(equippable.CardSprite);
				Sprite sprite = spriteAtlas.GetSprite(name);
				if (sprite == null)
				{
					_logger.LogError("Sprite is null AssetBundleName: {0} CardSpriteAtlas: {1} SpriteName: {2} ID: {3}", equippable.AssetBundleName, equippable.CardSpriteAtlas, name, equippable.ID);
				}
				// The handler is still called when the sprite is missing, so callers can receive
				// null after the error is logged.
				assetLoadedHandler?.Invoke(sprite);
			});
		}

		/// <summary>
		/// Pairs the game data with the visual record through the same ID.
		/// </summary>
		public void LoadMenuWeapon(int weaponID, bool isBlueprint, AssetLoadedHandler<MenuAvatarWeapon> onWeaponLoaded)
		{
			Weapon weapon = _dataService.GetWeapon(weaponID);
			WeaponVisualData weapon2 = GetWeapon(weaponID);
			LoadMenuWeapon(weapon, weapon2, isBlueprint, onWeaponLoaded);
		}

		public void LoadMenuWeapon(Weapon weapon, EquippableVisualData weaponVisualData, bool isBlueprint, AssetLoadedHandler<MenuAvatarWeapon> onWeaponLoaded)
		{
			_coroutineService.StartCoroutine(LoadMenuWeaponCoroutine(weapon, weaponVisualData, isBlueprint, onWeaponLoaded));
		}

		public void LoadMenuPerk(int perkID, bool isBlueprint, AssetLoadedHandler<MenuAvatarWeapon> onPerkLoaded)
		{
			Perk perk = _dataService.GetPerk(perkID);
			PerkVisualData perk2 = GetPerk(perkID);
			LoadMenuPerk(perk, perk2, isBlueprint, onPerkLoaded);
		}

		public void LoadMenuPerk(Perk perk, EquippableVisualData perkVisualData, bool isBlueprint, AssetLoadedHandler<MenuAvatarWeapon> onPerkLoaded)
		{
			_coroutineService.StartCoroutine(LoadMenuPerkCoroutine(perk, perkVisualData, isBlueprint, onPerkLoaded));
		}

		/// <summary>
		/// Non-blueprint mode loads the menu prefab and its IBL material. Blueprint mode loads only
		/// BlueprintPrefab and leaves materialOperation null.
		/// </summary>
		private IEnumerator LoadMenuWeaponCoroutine(Weapon weapon, EquippableVisualData weaponVisualData, bool isBlueprint, AssetLoadedHandler<MenuAvatarWeapon> onWeaponLoaded)
		{
			// If either the game data or the visual record is null, nothing runs and the callback
			// never fires.
			if (weapon != null && weaponVisualData != null)
			{
				AssetBundleLoadAsyncOperation<GameObject> prefabOperation = null;
				AssetBundleLoadAsyncOperation<Material> materialOperation = null;
				if (!isBlueprint)
				{
					prefabOperation = _resourceService.GetAsset<GameObject>(weaponVisualData.AssetBundleName, weaponVisualData.MenuPrefab);
					materialOperation = _resourceService.GetAsset<Material>(weaponVisualData.AssetBundleName, weaponVisualData.MaterialHighResIBL);
				}
				else
				{
					prefabOperation = _resourceService.GetAsset<GameObject>(weaponVisualData.AssetBundleName, weaponVisualData.BlueprintPrefab);
				}
				// Both requests are issued before either is awaited; the prefab is awaited first.
				yield return prefabOperation;
				yield return materialOperation;
				// Caches under the same asset names that ReleaseMenuWeapon later releases, so the
				// isBlueprint flag passed there must match this one.
				if (!isBlueprint)
				{
					_resourceService.CacheAsset(weaponVisualData.MenuPrefab, prefabOperation.Asset);
					_resourceService.CacheAsset(weaponVisualData.MaterialHighResIBL, materialOperation.Asset);
				}
				else
				{
					_resourceService.CacheAsset(weaponVisualData.BlueprintPrefab, prefabOperation.Asset);
				}
				// The callback receives the MenuAvatarWeapon component of the new instance, not
				// the cached prefab.
				GameObject weaponModel = UnityEngine.Object.Instantiate(prefabOperation.Asset);
				Transform menuAsset = weaponModel.transform;
				MenuAvatarWeapon weaponAvatar = weaponModel.GetComponent<MenuAvatarWeapon>();
				if (materialOperation != null)
				{
					// Instantiate copies the material, so SetMaterial affects only this instance,
					// and the cached material stays as loaded.
					Material material = UnityEngine.Object.Instantiate(materialOperation.Asset);
					weaponAvatar.SetMaterial(material);
				}
				if (onWeaponLoaded != null)
				{
					onWeaponLoaded(weaponAvatar);
				}
			}
		}

		/// <summary>
		/// Same sequence as LoadMenuWeaponCoroutine, driven by the perk records; the callback again
		/// receives a MenuAvatarWeapon.
		/// </summary>
		private IEnumerator LoadMenuPerkCoroutine(Perk perk, EquippableVisualData perkVisualData, bool isBlueprint, AssetLoadedHandler<MenuAvatarWeapon> onPerkLoaded)
		{
			if (perk != null && perkVisualData != null)
			{
				AssetBundleLoadAsyncOperation<GameObject> prefabOperation = null;
				AssetBundleLoadAsyncOperation<Material> materialOperation = null;
				if (!isBlueprint)
				{
					prefabOperation = _resourceService.GetAsset<GameObject>(perkVisualData.AssetBundleName, perkVisualData.MenuPrefab);
					materialOperation = _resourceService.GetAsset<Material>(perkVisualData.AssetBundleName, perkVisualData.MaterialHighResIBL);
				}
				else
				{
					prefabOperation = _resourceService.GetAsset<GameObject>(perkVisualData.AssetBundleName, perkVisualData.BlueprintPrefab);
				}
				yield return prefabOperation;
				yield return materialOperation;
				if (!isBlueprint)
				{
					_resourceService.CacheAsset(perkVisualData.MenuPrefab, prefabOperation.Asset);
					_resourceService.CacheAsset(perkVisualData.MaterialHighResIBL, materialOperation.Asset);
				}
				else
				{
					_resourceService.CacheAsset(perkVisualData.BlueprintPrefab, prefabOperation.Asset);
				}
				GameObject perkinstance = UnityEngine.Object.Instantiate(prefabOperation.Asset);
				Transform asset = perkinstance.transform;
				MenuAvatarWeapon perkAvatarWeapon = perkinstance.GetComponent<MenuAvatarWeapon>();
				if (materialOperation != null)
				{
					Material material = UnityEngine.Object.Instantiate(materialOperation.Asset);
					perkAvatarWeapon.SetMaterial(material);
				}
				if (onPerkLoaded != null)
				{
					onPerkLoaded(perkAvatarWeapon);
				}
			}
		}

		/// <summary>
		/// Weapon backgrounds below rarity 3 come from the shared weapon bundle. For example,
		/// rarity 2 loads from weapons_shared, while rarity 3 loads from the weapon's own bundle.
		/// Perks and avatars always use their own bundle.
		/// </summary>
		public void GetCardBackground(IEquippable equippable, AssetLoadedHandler<Sprite> onCardBackgroundLoaded)
		{
			if (equippable == null) return; // no visual data loaded for it: no card art
			BaseData data = GetData(equippable);
			string text = equippable.AssetBundleName;
			if (equippable is WeaponVisualData)
			{
				Weapon weapon = data as Weapon;
				if (weapon.RarityID < 3)
				{
					text = WeaponSharedAssetBundle;
				}
			}
			_resourceService.GetAsset(text, equippable.CardBackground, onCardBackgroundLoaded);
		}

		public void LoadAvatar(int avatarID, AssetType assetType, AssetLoadedHandler<GameObject> prefabLoadedHandler)
		{
			_coroutineService.StartCoroutine(LoadAvatarRoutine(avatarID, assetType, prefabLoadedHandler));
		}

		/// <summary>
		/// PrefabHighRes selects the menu prefab, and every other AssetType falls back to the
		/// in-game prefab. The prefab is cached under its asset name and passed on without being
		/// instantiated. An unknown avatar ID is logged, and the handler is not called.
		/// </summary>
		private IEnumerator LoadAvatarRoutine(int avatarID, AssetType assetType, AssetLoadedHandler<GameObject> prefabLoadedHandler)
		{
			AvatarVisualData avatarVisualData = GetAvatar(avatarID);
			if (avatarVisualData != null)
			{
				string text = ((assetType != AssetType.PrefabHighRes) ? avatarVisualData.InGamePrefab : avatarVisualData.MenuPrefab);
				AssetBundleLoadAsyncOperation<GameObject> avatarPrefabOperation = _resourceService.GetAsset<GameObject>(avatarVisualData.AssetBundleName, text);
				yield return avatarPrefabOperation;
				GameObject prefab = avatarPrefabOperation.Asset;
				_resourceService.CacheAsset(text, prefab);
				prefabLoadedHandler?.Invoke(prefab);
			}
			else
			{
				_logger.LogError("Unable to load avatar data for ID: {0}", avatarID);
			}
		}

		/// <summary>
		/// Loads AssetName from the store record's bundle; an unknown ID is logged, and the handler
		/// is not called.
		/// </summary>
		public void GetStoreItemAsset(int storeVisualDataID, AssetLoadedHandler<GameObject> prefabLoadedHandler)
		{
			StoreVisualData storeVisualData = GetStoreVisualData(storeVisualDataID);
			if (storeVisualData != null)
			{
				_resourceService.GetAsset(storeVisualData.AssetBundleName, storeVisualData.AssetName, prefabLoadedHandler);
			}
			else
			{
				_logger.LogError($"Unable to load {"storeVisualData"} for ID: {storeVisualDataID}");
			}
		}

		/// <summary>
		/// Releases under the atlas name, the key GetCardSprite loaded from, rather than the
		/// sprite's own name.
		/// </summary>
		public void ReleaseCardSprite(IEquippable equippable, Sprite sprite)
		{
			if (equippable != null && sprite != null && _resourceService != null)
			{
				_resourceService.ReleaseAsset(equippable.CardSpriteAtlas, sprite);
			}
			else if (_logger != null)
			{
				_logger.LogError("Unable to release sprite Equippable null: {0} Sprite null: {1}", equippable == null, sprite == null);
			}
		}

		/// <summary>
		/// Releases under the names the load coroutine cached, so isBlueprint must match the value
		/// used when loading. A null menu object does nothing.
		/// </summary>
		public void ReleaseMenuWeapon(MenuAvatarWeapon menuAvatarWeapon, EquippableVisualData weaponVisualData, bool isBlueprint)
		{
			if (menuAvatarWeapon != null)
			{
				if (!isBlueprint)
				{
					_resourceService.ReleaseAsset(weaponVisualData.MaterialHighResIBL, menuAvatarWeapon.Material);
					_resourceService.ReleaseAsset(weaponVisualData.MenuPrefab, menuAvatarWeapon.gameObject);
				}
				else
				{
					_resourceService.ReleaseAsset(weaponVisualData.BlueprintPrefab, menuAvatarWeapon.gameObject);
				}
			}
		}

		/// <summary>
		/// Keyed by the CardEffect asset name; a null visual record makes this a no-op.
		/// </summary>
		public void ReleaseCardEffect(WeaponVisualData weaponVisualData, GameObject specialEffect)
		{
			if (weaponVisualData != null)
			{
				_resourceService.ReleaseAsset(weaponVisualData.CardEffect, specialEffect);
			}
		}

		/// <summary>
		/// Keyed by the CardBackground asset name, the name GetCardBackground requested.
		/// </summary>
		public void ReleaseCardBackground(IEquippable equippable, Sprite sprite)
		{
			if (equippable != null && sprite != null && _resourceService != null)
			{
				_resourceService.ReleaseAsset(equippable.CardBackground, sprite);
			}
			else if (_logger != null)
			{
				_logger.LogError("Unable to release sprite Equippable null: {0} Sprite null: {1}", equippable == null, sprite == null);
			}
		}

		/// <summary>
		/// Each callback replaces its list with a new list copied from the delivered array, so
		/// running LoadVisualData again swaps in fresh lists.
		/// </summary>
		private void OnAvatarDataLoaded(AvatarVisualData[] data)
		{
			_avatars = new List<AvatarVisualData>(data);
		}

		private void OnRobotDataLoaded(RobotVisualData[] data)
		{
			_robots = new List<RobotVisualData>(data);
		}

		private void OnPerkDataLoaded(PerkVisualData[] data)
		{
			_perks = new List<PerkVisualData>(data);
		}

		/// <summary>
		/// Builds the list and the ID map from the same array. Dictionary.Add throws on a repeated
		/// key, so weapon IDs in the bundle must be unique.
		/// </summary>
		private void OnWeaponsLoaded(WeaponVisualData[] data)
		{
			_weapons = new List<WeaponVisualData>(data);
			_weaponMap = new Dictionary<int, WeaponVisualData>(data.Length);
			int i = 0;
			for (int num = data.Length; i < num; i++)
			{
				_weaponMap.Add(data[i].ID, data[i]);
			}
		}

		private void OnPickupLoaded(PickupVisualData[] data)
		{
			_pickups = new List<PickupVisualData>(data);
		}

		private void OnStoreVisualDataLoaded(StoreVisualData[] assetsFound)
		{
			_storeItems = new List<StoreVisualData>(assetsFound);
		}
	}
}
