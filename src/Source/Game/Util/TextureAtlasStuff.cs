/*
 * Packs several textures into one atlas per shader name and records where each source landed, so
 * mesh UVs can be remapped into it. Two paths fill the same per-shader dictionaries. BeginPack,
 * then PackTexture or PackObject, then EndPack write pixels row by row with a cursor held in
 * fields; PackTextures and PackSprites hand the whole set to Texture2D.PackTextures instead. Each
 * path records a RegionAtlas per texture with its pixel rectangle and UV bounds, found later by
 * name through GetRegion, and creates a material for the shader. Each shader name can be filled
 * once, because both paths add the atlas with Dictionary.Add.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Source.Game.Util
{
    /// <summary>
    /// Placement of one source texture: pixel origin and size in the atlas, plus the same rectangle
    /// in 0..1 UV space from (_u1, _v1) to (_u2, _v2).
    /// </summary>
    public struct RegionAtlas
    {
        public float _x;
        public float _y;
        public float _width;
        public float _height;
        public float _u1;
        public float _v1;
        public float _u2;
        public float _v2;
        public string _name;

        public RegionAtlas(float x, float y, float width, float height, float u1, float v1, float u2, float v2, string regionId)
        {
            this._x = x;
            this._y = y;
            this._width = width;
            this._height = height;
            this._u1 = u1;
            this._v1 = v1;
            this._u2 = u2;
            this._v2 = v2;
            this._name = regionId;
        }

        /// <summary>
        /// Linearly maps a 0..1 coordinate pair into the region's UV bounds. Example: x 0.5 in a
        /// region from u 0.25 to 0.5 gives 0.375; inputs outside 0..1 land outside the region.
        /// </summary>
        public Vector2 ToRectCoordinates(float x, float y)
        {
            float xCoordLerp = (x * (this._u2 - this._u1)) + this._u1;
            float yCoordLerp = (y * (this._v2 - this._v1)) + this._v1;
            return new Vector2(xCoordLerp, yCoordLerp);
        }
    }
    
    public sealed class TexturePacker: System.IDisposable
    {
        /// <summary>
        /// Regions per shader name in packing order; GetRegion returns the first name match.
        /// </summary>
        private Dictionary<string, List<RegionAtlas>> _atlasRegions;
        private Dictionary<string, Material> _packedMaterials;
		private Dictionary<string, Texture2D> _repackedTextures;
        /// <summary>
        /// Write cursor, atlas size and tallest texture of the current row; used only between
        /// BeginPack and EndPack.
        /// </summary>
        private int _currentWriteWidth;
        private int _currentWriteHeight;
        private int _currentMaxWidth;
        private int _currentMaxHeight;
        private int _currentRowHeight;
        /// <summary>
        /// Shader name of the open manual pack; when it is null or empty, PackTexture and
        /// PackObject do not write.
        /// </summary>
        private string _currentShaderId;

		public TexturePacker()
		{
            _atlasRegions = new Dictionary<string, List<RegionAtlas>>();
            _packedMaterials = new Dictionary<string, Material>();
            _repackedTextures = new Dictionary<string, Texture2D>();
		}

		/// <summary>
		/// Clears and nulls the three dictionaries; the textures and materials they held are not
		/// destroyed here.
		/// </summary>
		public void Dispose()
        {
            if (_atlasRegions != null)
            {
                _atlasRegions.Clear();
            }
            
            if (_packedMaterials != null)
            {
                _packedMaterials.Clear();
            }
			
			if (_repackedTextures != null)
            {
                _repackedTextures.Clear();
            }

            _atlasRegions = null;
            _packedMaterials = null;
            _repackedTextures = null;
        }
        
         // THIS CALL SHOULD NEVER BE CALLED IN RUNTIME BECAUSE IT'S EXPENSIVE AND CAUSES GARBAGE COLLECTION
         // INSTEAD IT'S INTENDED TO BE USED AS AN EDITOR TOOL TO AUTOMATE INTO VARIOUS PIPELINES
         public void BeginPack(int width, int height, string shaderName)
         {
             _currentMaxWidth = width;
             _currentMaxHeight = height;
             _currentWriteHeight = _currentWriteWidth = _currentRowHeight = 0;
             _repackedTextures.Add(shaderName, new Texture2D(width, height));
             _currentShaderId = shaderName;

             if (_packedMaterials != null && !_packedMaterials.ContainsKey(shaderName))
             {
                 _packedMaterials.Add(shaderName, new Material(Shader.Find(shaderName)));
             }
         }

		/// <summary>
		/// Must follow BeginPack. Apply uploads the pixels written by PackTexture, the atlas
		/// becomes the material's main texture, and clearing the shader name closes the session.
		/// </summary>
		public void EndPack()
        {
            _currentWriteWidth = _currentWriteHeight = 0;
            _currentMaxWidth = _currentMaxHeight = 0;
            Texture2D currentTexture = _repackedTextures[this._currentShaderId];
            currentTexture.Apply();
            Material currentMaterial = _packedMaterials[this._currentShaderId];
            currentMaterial.mainTexture = currentTexture;
            this._currentShaderId = string.Empty;
        }

		/// <summary>
		/// Shelf packing: textures go left to right along a row, and one that would pass the right
		/// edge starts a new row above the tallest texture of the current row. Example in a
		/// 1024-wide atlas: after a 600-wide, 300-tall texture, a 500-wide one wraps to (0, 300),
		/// and at 200 tall its region spans v from 300/1024 to 500/1024. A null texture or no open
		/// pack writes nothing.
		/// </summary>
		public void PackTexture(Texture2D texture, string regionId)
        {
            if (texture != null && !string.IsNullOrEmpty(this._currentShaderId) && _repackedTextures.ContainsKey(this._currentShaderId))
            {
                int textureWidth = texture.width;
                int textureHeight = texture.height;
                Texture2D repackedTexture = _repackedTextures[_currentShaderId];
                Color32[] sourceColorData = texture.GetPixels32();

                if (repackedTexture != null)
                {
                    if (_currentWriteWidth + textureWidth > _currentMaxWidth)
                    {
                        _currentWriteHeight += _currentRowHeight;
                        _currentWriteWidth = 0;
                        _currentRowHeight = 0;
                    }

                    // SetPixels32 with a block needs exactly width times height colors, which
                    // GetPixels32 of the source provides; the source must be readable.
                    repackedTexture.SetPixels32(_currentWriteWidth, _currentWriteHeight, textureWidth, textureHeight, sourceColorData);

                    if (_atlasRegions != null)
                    {
                        // LOOK UP THE REGION
                        if (!_atlasRegions.ContainsKey(_currentShaderId))
                        {
                            List<RegionAtlas> newRegionAtlases = new List<RegionAtlas>();
                            newRegionAtlases.Add(new RegionAtlas(_currentWriteWidth, _currentWriteHeight, textureWidth, textureHeight,
                                _currentWriteWidth / (float)_currentMaxWidth, _currentWriteHeight / (float)_currentMaxHeight, (_currentWriteWidth + textureWidth) / (float)_currentMaxWidth,
                                (_currentWriteHeight + textureHeight) / (float)_currentMaxHeight, regionId));
                            _atlasRegions.Add(_currentShaderId, newRegionAtlases);
                        }

                        else
                        {
                            _atlasRegions[_currentShaderId].Add(new RegionAtlas(_currentWriteWidth, _currentWriteHeight, textureWidth, textureHeight,
                                _currentWriteWidth / (float)_currentMaxWidth, _currentWriteHeight / (float)_currentMaxHeight, (_currentWriteWidth + textureWidth) / (float)_currentMaxWidth,
                                (_currentWriteHeight + textureHeight) / (float)_currentMaxHeight, regionId));
                        }
                    }

                    // The row height and cursor advance only after the region is recorded, so the
                    // region holds this texture's own origin.
                    _currentRowHeight = Mathf.Max(_currentRowHeight, textureHeight);
                    _currentWriteWidth += textureWidth;
                }
            }
        }

        // AUTO-PACK TEXTURE WITH A RENDERER
        public void PackObject(GameObject obj, string regionId)
        {
            if (!string.IsNullOrEmpty(this._currentShaderId) && _repackedTextures != null && _repackedTextures.ContainsKey(_currentShaderId))
            {
                Renderer renderer = obj.GetComponent<Renderer>();
                Material material = renderer.material;
                Texture2D texture = material.GetTexture("_MainTex") as Texture2D;
                this.PackTexture(texture, regionId);
            }
            else
            {
                Debug.LogErrorFormat("Main Texture was null when attempting to pack it!");
            }
        }
        
        /// <summary>
        /// Gathers _MainTex from each object's material and packs them in one call; it does nothing
        /// when the shader name already has an atlas, so repeat calls have no effect.
        /// </summary>
        public void PackSprites(GameObject[] objects, string shaderId, int maxWidth = 4096, int maxHeight = 4096)
        {
            if (!_repackedTextures.ContainsKey(shaderId))
            {
                Texture2D[] textures = new Texture2D[objects.Length];

                for (int i = 0; i < textures.Length; i++)
                {
                    GameObject o = objects[i];
                    Renderer r = o.GetComponent<Renderer>();
                    Material m = r.GetComponent<Renderer>().material;
                    Texture2D t = m.GetTexture("_MainTex") as Texture2D;
                    textures[i] = t;
                }
                
                PackTextures(textures, shaderId, maxWidth, maxHeight);
            }
        }

        /// <summary>
        /// Texture2D.PackTextures places all textures, may resize the atlas, and returns one UV
        /// rectangle per input in input order. Pixel rectangles therefore come from the atlas size
        /// after the call: a rect with xMin 0.5 on a 2048-wide result gives _x 1024. Regions are
        /// named after each texture, so a second texture with the same name cannot be reached
        /// through GetRegion, and an existing material for the shader keeps its previous main
        /// texture.
        /// </summary>
        public void PackTextures(Texture2D[] textures, string shaderId, int maxWidth = 4096, int maxHeight = 4096)
        {
            Debug.LogErrorFormat("CREATING TEXTURE ATLAS FOR SHADER {0}", shaderId);
            Texture2D repackedTexture = null;
            repackedTexture = new Texture2D(maxWidth, maxHeight, TextureFormat.RGBA32, false); // no mipmaps
            int padding = 0;
            Rect[] rects = repackedTexture.PackTextures(textures, padding);
            
            for (int i = 0; i < rects.Length; i++)
            {
                Rect outRect = rects[i];
                Texture2D textureMap = textures[i];
                
                if (!_atlasRegions.ContainsKey(shaderId))
                {
                    List<RegionAtlas> atlasRegions = new List<RegionAtlas>();
                    atlasRegions.Add(new RegionAtlas(outRect.xMin * (float)repackedTexture.width, outRect.yMin * (float)repackedTexture.height, outRect.width * (float)repackedTexture.width,
                        outRect.height * (float)repackedTexture.height, outRect.xMin, outRect.yMin, outRect.xMax, outRect.yMax, textureMap.name));
                    _atlasRegions.Add(shaderId, atlasRegions);
                }
                else
                {
                    _atlasRegions[shaderId].Add(new RegionAtlas(outRect.xMin * (float)repackedTexture.width, outRect.yMin * (float)repackedTexture.height, outRect.width * (float)repackedTexture.width,
                        outRect.height * (float)repackedTexture.height, outRect.xMin, outRect.yMin, outRect.xMax, outRect.yMax, textureMap.name));
                }
            }
            
            repackedTexture.Apply();
            _repackedTextures.Add(shaderId, repackedTexture);

            if (_packedMaterials != null && !_packedMaterials.ContainsKey(shaderId))
            {
                Material material = new Material(Shader.Find(shaderId));
                material.mainTexture = repackedTexture;
                _packedMaterials.Add(shaderId, material);
            }
        }

        /// <summary>
        /// Linear search that returns default, with zero bounds and a null name, when the shader or
        /// the name is unknown; a miss shows as a null _name.
        /// </summary>
        public RegionAtlas GetRegion(string shaderName, string objectRegionName)
        {
            RegionAtlas sprite = default;
            
            if (_atlasRegions != null)
            {
                if (_atlasRegions.ContainsKey(shaderName))
                {
                    List<RegionAtlas> regions = _atlasRegions[shaderName];
                    
                    for (int i = 0; i < regions.Count; i++)
                    {
                        RegionAtlas currentSpriteRegion = regions[i];
                       
                        if (currentSpriteRegion._name == objectRegionName)
                        {
                            sprite = currentSpriteRegion;
                            break;
                        }
                    }
                }
            }
            
            return sprite;
        }

        /// <summary>
        /// Returns null when no material exists for the shader name.
        /// </summary>
        public Material GetBatchMaterial(string shaderName)
        {
            Material mat = null;
            
            if (_packedMaterials != null)
            {
                if (_packedMaterials.ContainsKey(shaderName))
                {
                    mat = _packedMaterials[shaderName];
                }
            }
            return mat;
        }
        
        /// <summary>
        /// Returns null when no atlas exists under atlasId.
        /// </summary>
        public Texture2D GetAtlas(string atlasId)
        {
            Texture2D texture = null;

            if (_repackedTextures.ContainsKey(atlasId))
            {
                texture = _repackedTextures[atlasId];
            }
            
            return texture;
        }

        /// <summary>
        /// Overwrites one region's pixels in place and uploads the atlas. colorData must hold width
        /// times height colors for that region, and a region list must exist for the atlas; an
        /// unknown region name leaves the default zero-size rectangle at the origin.
        /// </summary>
        public void SetRegion(string atlasName, string regionName, Color32[] colorData)
        {
            if (_repackedTextures.ContainsKey(atlasName))
            {
                List<RegionAtlas> atlasInfo = _atlasRegions[atlasName];
                Texture2D atlasTexture = _repackedTextures[atlasName];
                RegionAtlas atlasRegion = default;
                
                for (int i = 0; i < atlasInfo.Count; i++)
                {
                    RegionAtlas region = atlasInfo[i];
                        
                    if (region._name == regionName)
                    {
                        atlasRegion = region;
                        break;
                    }
                }
                
                atlasTexture.SetPixels32((int)atlasRegion._x, (int)atlasRegion._y, (int)atlasRegion._width, (int)atlasRegion._height, colorData);
                atlasTexture.Apply();
            }
        }
    }
}
