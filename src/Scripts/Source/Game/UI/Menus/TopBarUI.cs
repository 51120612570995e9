/*
 * Keeps a currency canvas in step with menu navigation, and forces stencil values on a TextMeshPro
 * material. TopBarUI gets its menu signal through property injection. It subscribes in Initialize
 * and unsubscribes in Dispose, so Initialize must run after injection. UIMaskOverride acts once,
 * at Start.
 */
using TMPro;
using UnityEngine;
using SBM.DependencyInjection;

using Source.Game.UI.Menus;

public class TopBarUI : SBM.SBMBehaviour, IInitialize, System.IDisposable
{
    private MenuChangedSignal _menuChangedSignal;
    [SerializeField]
    private Canvas _currencyViewCanvas;

    [Inject]
    public MenuChangedSignal MenuChangedSignal { set => _menuChangedSignal = value; }

    public void Initialize()
    {
        if (_menuChangedSignal != null)
        {
            _menuChangedSignal.Register(OnMenuChanged);
        }
        else
        {
            _logger.LogError("_menuChangedSignal failed to be injected");
        }
    }

    public void Dispose()
    {
        if (_menuChangedSignal == null)
            return;

        _menuChangedSignal.UnRegister(OnMenuChanged);
        _menuChangedSignal = null;
    }

    private void OnMenuChanged(MenuChangeData data)
    {
        // On the store and the three selection screens, the canvas draws as an overlay at sorting
        // order zero. Any other screen switches it to camera space and leaves the sorting order as
        // last set.
        if (data.NewScreen == ScreenId.Store || data.NewScreen == ScreenId.WeaponSelection 
            || data.NewScreen == ScreenId.FlightSuitSelection || data.NewScreen == ScreenId.PerkSelection)
        {
            _currencyViewCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            _currencyViewCanvas.sortingOrder = 0;
        }
        else
        {
            _currencyViewCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        }
    }
}

public class UIMaskOverride : MonoBehaviour
{
    private void Start()
    {
        var tmp = GetComponent<TextMeshProUGUI>();
        tmp.materialForRendering.SetFloat("_Stencil", 255);
        tmp.materialForRendering.SetFloat("_StencilReadMask", 255);
    }
}
