/*
 * Reports whether UI elements or world points fall inside a chosen RectTransform, and reshapes
 * that rect and toggles a RectMask2D whenever the menu screen changes. Initialize subscribes
 * OnMenuChanged to the injected menu signal and Dispose removes it, so the two calls must be
 * paired. The class also holds two fixed sets of stencil values, which it exposes through
 * read-only properties.
 */
using System;
using Source.Game.UI.Menus;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using UnityEngine;
using UnityEngine.UI;

public class ValidRenderArea : IInitialize, IDisposable
{
	#region Injected 

	[Inject]
	public MenuChangedSignal MenuChangedSignal { get; set; }

	#endregion Injected 

	#region Private Variables

	private StencilInfo _renderStencilInfo;
	private StencilInfo _dontRenderStencilInfo;
	private SBMCoroutine _transitionRoutine;
	private RectTransform _validRenderRect;
	private RectMask2D _mask2D;
	private ISBMLog _logger;
	
	// Cache vector3 array for corners to avoid GC
	private Vector3[] _corners;

	#endregion Private Variables

	#region Public Methods

	public ValidRenderArea(RectTransform validRenderRect, RectMask2D mask2D, ISBMLog logger, 
		MenuChangedSignal menuChangedSignal, ICoroutine coroutineService)
	{
		_logger = logger;
		_validRenderRect = validRenderRect;
		_mask2D = mask2D;
		// Construction still continues after the error is logged.
		if (_validRenderRect == null)
		{
			_logger.LogError("_validRenderRect failed to be injected");
		}

		// Both stencil sets are fixed here, and because StencilInfo is a struct the properties
		// hand out copies.
		_renderStencilInfo = new StencilInfo()
	    {
		    ReferenceValue = 255,
		    CompareFunction = 3,
		    StencilOperation = 2,
		    WriteMask = 4,
		    ReadMask = 2
	    };
		
	    _dontRenderStencilInfo = new StencilInfo()
	    {
		    ReferenceValue = 99,
		    CompareFunction = 3,
		    StencilOperation = 0,
		    WriteMask = 255,
		    ReadMask = 255
	    };

	    _corners = new Vector3[4];
    }

	#endregion Public Methods
	
	#region Properties

	public StencilInfo RenderStencilInfo => _renderStencilInfo;
	public StencilInfo DontRenderStencilInfo => _dontRenderStencilInfo;

	#endregion Properties

	#region Nested Types

	/// <summary>
	/// A value holder for five integer stencil settings, matching the five shader property IDs
	/// below.
	/// </summary>
	public struct StencilInfo
	{
		public int ReferenceValue;
		public int CompareFunction;
		public int StencilOperation;
		public int WriteMask;
		public int ReadMask;
	}

	/// <summary>
	/// Each ID is resolved once through Shader.PropertyToID, so callers can set shader properties
	/// by int instead of by name string.
	/// </summary>
	public struct ShaderStencilPropertyIDs
	{
		public static readonly int StencilCompID = Shader.PropertyToID("_StencilComp");
		public static readonly int StencilReferenceValueID = Shader.PropertyToID("_StencilID");
		public static readonly int StencilOpID = Shader.PropertyToID("_StencilOp");
		public static readonly int StencilWriteMask = Shader.PropertyToID("_StencilWriteMask");
		public static readonly int StencilReadMask = Shader.PropertyToID("_StencilReadMask");
	}
    
	#endregion Nested Types
    
	#region Public Methods

	/// <summary>
	/// Returns true as soon as any one of the four world corners of rect lies inside, so partial
	/// overlap counts. A rect that fully encloses the valid area with none of its corners inside
	/// returns false.
	/// </summary>
	public bool IsInValidRenderRect(RectTransform rect)
	{
		bool isInside = false;
		// Get the corners of the other
		rect.GetWorldCorners(_corners);
        
		// Convert
		for (int i = 0; i < _corners.Length; i++)
		{
			// Convert world space corner back to local space within _validRenderRect
			Vector3 corner = _corners[i];
			// Moving into the valid rect's local space lets its local rect bounds be tested
			// directly.
			Vector3 localRenderRectCorner = _validRenderRect.InverseTransformPoint(corner);

			// check if inside
			if (_validRenderRect.rect.Contains(localRenderRectCorner))
			{
				isInside = true;
				break;
			}
		}
        
		return isInside;
    }
    
    public bool IsInValidRenderRect(Vector3 position)
    {
	    Vector3 localRenderRectCorner = _validRenderRect.InverseTransformPoint(position);

	    // Passing true lets Contains accept a rect with negative width or height.
	    return _validRenderRect.rect.Contains(localRenderRectCorner, true);
    }

    public void Initialize()
    {
	    // If the signal was never injected, nothing subscribes and the rect keeps its current
	    // shape.
	    MenuChangedSignal?.Register(OnMenuChanged);
    }

    private void OnMenuChanged(MenuChangeData obj)
    {
	    // For these screens we don't want to clip the view rect
	    if (obj.NewScreen == ScreenId.EndRoundRewards)
	    {
		    // EndRoundRewards gets a rect whose height matches its anchors, centred with no
		    // vertical offset.
		    Vector2 sizeDelta = _validRenderRect.sizeDelta;
		    sizeDelta.y = 0;
		    _validRenderRect.sizeDelta = sizeDelta;
		    Vector2 annchoredPos = _validRenderRect.anchoredPosition;
		    annchoredPos.y = 0;
		    _validRenderRect.anchoredPosition = annchoredPos;
	    }
	    else
	    {
		    Vector2 sizeDelta = _validRenderRect.sizeDelta;
		    // Other screens get a rect 100 units shorter than its anchors, with its centre moved
		    // by half that, so y = -100 gives an anchored y of -50.
		    sizeDelta.y = -100;
		    _validRenderRect.sizeDelta = sizeDelta;
		    Vector2 annchoredPos = _validRenderRect.anchoredPosition;
		    annchoredPos.y = sizeDelta.y / 2;
		    _validRenderRect.anchoredPosition = annchoredPos;
	    }

	    // If we are entering the season start or season results screen disable the mask
	    if (_mask2D != null)
	    {
		    // The mask is turned off for these four screens and on for every other screen.
		    _mask2D.enabled = (obj.NewScreen != ScreenId.SeasonStart && 
		                       obj.NewScreen != ScreenId.SeasonResults && 
		                       obj.NewScreen != ScreenId.BlueprintComplete &&
		                       obj.NewScreen != ScreenId.EndRoundRewards);
	    }
    }

    public void Dispose()
    {
	    if (MenuChangedSignal != null)
	    {
		    // Removes the handler added in Initialize so the signal no longer calls into this
		    // object after disposal.
		    MenuChangedSignal.UnRegister(OnMenuChanged);
	    }
    }
    #endregion Public Methods
}
