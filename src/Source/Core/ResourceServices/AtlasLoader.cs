using System;
using System.Collections;
using SBM;
using SBM.DependencyInjection;
using Source.Core.AssetBundleServices;
using UnityEngine.U2D;

namespace Source.Core.ResourceServices
{
  /* This class is responsible for intercepting atlas load
   * requests from Sprite components and loading them from 
   * the appropriate atlas bundle. 
   */
  public sealed class AtlasLoader : SBMBehaviour, IAtlasLoader, IInitialize
  {
    [Inject]
    public IAssetBundleService AssetBundleService { get; set; }
    [Inject]    
    public IResourceService ResourceService { get; set; }
    
    protected override void Awake()
    {
      /* Base awake adds us to our parent container, required for dependency injection.*/
      base.Awake();

      /* Add our SpriteAtlas request handler */
      SpriteAtlasManager.atlasRequested += OnSpriteAtlasRequested;
    }
    
    public void Initialize() 
    {
      if (AssetBundleService == null)
        LogError("asset bundle service not initialized!");

      if (ResourceService == null)
        LogError("ResourceService is null");
    }
    
    /// <summary>
    /// The atlas request event is static, so the handler must be removed here or it keeps firing
    /// into this destroyed loader.
    /// </summary>
    protected override void OnDestroy()
    {
      base.OnDestroy();

      /* Remove our SpriteAtlas request handler */
      SpriteAtlasManager.atlasRequested -= OnSpriteAtlasRequested;

      /* Cleanup references */
      AssetBundleService = null;
      ResourceService = null;
    }

    /// <summary>
    /// If AssetBundleService is null the coroutine ends without invoking onAtlasLoaded, so the
    /// requesting sprites get no atlas.
    /// </summary>
    private IEnumerator LoadAtlas(string tag, Action<SpriteAtlas> onAtlasLoaded)
    {
      /* Wait for the asset bundle service to come online if it has not already */
      if (AssetBundleService != null)
      {
        // Polls once per frame until the bundle service reports loaded, with no timeout.
        while (!AssetBundleService.Loaded)
        { yield return null; }
      
        /* Get the location of the atlas */
        SpriteAtlasLocation spriteatlasLocation = ResourceService.GetSpriteAssetLocation(tag);

        /* Load our atlas async */
        AssetBundleLoadAsyncOperation<SpriteAtlas> operation = ResourceService.GetAsset<SpriteAtlas>(spriteatlasLocation.AsssetBundleName, tag);

        /* Wait for the load to finish */
        yield return operation;
        if (operation != null)
        {
          /* Invoke the Atlas Manager callback */
          SpriteAtlas spriteAtlas = operation.Asset;
          if (spriteAtlas != null)
          { onAtlasLoaded(spriteAtlas); }
          else
          { LogError("Sprite atlas loaded is invalid! Atlas: {0} Location: {1}", tag, spriteatlasLocation); }
        }
        else
        { LogError("Unable to get assetbundle for {0}! Location: {1}", tag, spriteatlasLocation); }
      }
    }

    /// <summary>
    /// Each request runs its own coroutine, so several atlases can load at once.
    /// </summary>
    private void OnSpriteAtlasRequested(string tag, Action<SpriteAtlas> onAtlasLoaded)
    { StartCoroutine(LoadAtlas(tag, onAtlasLoaded)); }
  }
}
