/*
 * Extends Photographer with an injected visual data service and a set of coroutines that request
 * high-resolution assets for an equippable. Each overload that takes a callback runs the matching
 * coroutine to completion and then calls the callback with the same equippable. All three setup
 * paths end in LoadPrefabCoroutine. Initialize raises the global pixel light count, and OnDestroy
 * sets it back to zero.
 */
namespace Source.Game.UI.PhotoStudio
{
	using System.Collections;
	using UnityEngine;
	using SBM.DependencyInjection;
	using Source.Core.Util;
	using Source.Game.UI.Menus;
	using Source.Game.Data;

	public class GamePhotographer : Photographer, IInitialize
	{
		private IVisualDataService _visualDataService = null;

		public GamePhotographer()
		{

		}

		[Inject]
		public IVisualDataService VisualDataService { private get => _visualDataService; set => _visualDataService = value; }

		public override void Initialize()
		{
			base.Initialize();

			if (_visualDataService == null)
			{
				LogError("VisualDataService failed to inject");
			}

			// QualitySettings is global, so this changes per-pixel lighting for every camera in
			// the application, not only the photo camera.
			QualitySettings.pixelLightCount = 5;
		}

        protected override void OnDestroy()
        {
            base.OnDestroy();

			// Sets the global value to 0 rather than to whatever it was before Initialize.
			QualitySettings.pixelLightCount = 0;
        }

        private IEnumerator SetUpCardPhotoCoroutine(IEquippable equippable, Material highResMat)
		{
			yield return LoadPrefabCoroutine(equippable);
		} 

		private IEnumerator SetUpCardPhotoCoroutine(IEquippable equippable, Material highResMat, System.Action<IEquippable> callback)
		{
			yield return SetUpCardPhotoCoroutine(equippable, highResMat);
			// The callback runs only after the nested coroutine finishes, and a null callback
			// throws here.
			callback(equippable);
		}

		private IEnumerator SetUpHUDPhotoCoroutine(IEquippable equippable, Material highResMat)
		{
			yield return LoadPrefabCoroutine(equippable);
		}

		private IEnumerator SetUpHUDPhotoCoroutine(IEquippable equippable, Material highResMat, System.Action<IEquippable> callback)
		{
			yield return SetUpHUDPhotoCoroutine(equippable, highResMat);
			callback(equippable);
		}

		private IEnumerator SetUpWeaponPhotosCoroutine(IEquippable equippable, Material highResMat)
		{
			yield return LoadPrefabCoroutine(equippable);
		}

		private IEnumerator SetUpWeaponPhotosCoroutine(IEquippable equippable, Material highResMat, System.Action<IEquippable> callback)
		{
			yield return SetUpWeaponPhotosCoroutine(equippable, highResMat);
			callback(equippable);
		}

		private IEnumerator LoadPrefabCoroutine(IEquippable equippable)
		{
			// The returned assets are not stored; both requests go to the injected service, which
			// must be set or this throws.
			_visualDataService.GetAsset<GameObject>(equippable, AssetType.PrefabHighRes);
			_visualDataService.GetAsset<Material>(equippable, AssetType.MaterialHighRes);

			// Waits one frame before the coroutine completes.
			yield return null;
		} 

		private IEnumerator InstancePrefabCoroutine(IEquippable equippable, Material highResMat, System.Action<GameObject> callback)
		{
			yield return LoadPrefabCoroutine(equippable);			
			// The callback receives the GameObject of the view returned by GetMenuModelView.
			callback(GetMenuModelView(equippable, highResMat).gameObject);
		}

		public MenuModelView GetMenuModelView(IEquippable equippable, Material highResMat)
		{
			MenuModelView menuModelView = null;

			return menuModelView;
		} 
	}
}
