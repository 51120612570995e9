/*
 * Base class for a debug panel that is shown or hidden by toggling its own GameObject. Configure
 * places the panel under a supplied parent and stores a second canvas parent for subclasses to
 * use. Initialize only checks that the serialized canvas group was assigned. MenuItemName gives
 * the label a menu lists it under.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Game.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Core.Debugging
{
    public abstract class DebugMenu : SBMBehaviour, IDebugMenu, IInitialize, IDisplayable
    {
        protected Transform        _panelParent;
        protected Transform        _canvasParent;
        [SerializeField] protected CanvasGroup      _canvasGroup;

        //---------------------------------------------------------------------
        // IDebugMenu
        //---------------------------------------------------------------------

        public virtual string MenuItemName
        {
            // Uses the runtime type, so a subclass that does not override this is listed under its
            // own class name.
            get
            {
                string name = string.Empty;
                var    type = GetType();
                if (type != null)
                {
                    name = type.Name;
                }

                return name;
            }
        }

        /// <summary>
        /// Reads activeSelf, the object's own flag, so this can be true while an inactive parent
        /// still hides the panel.
        /// </summary>
        public bool Visible => gameObject.activeSelf;

        public virtual bool Popup => false;

        public virtual void Initialize()
        {
            if (_canvasGroup == null)
            {
                LogError("Canvas group reference not set! GameObject: {0}", name);
            }
        }

        public void Configure(Transform panelParent, Transform canvasParent)
        {
            _panelParent = panelParent;
            _canvasParent = canvasParent;

            if (_transform != null)
            {
                // Reparents with worldPositionStays false so the panel keeps its local layout
                // values under the new parent. This runs before the null checks, so a null panel
                // parent moves it to the scene root and also logs an error.
                _transform.SetParent(_panelParent, false);
            }
            
            if (_panelParent == null)
            {
                LogError("Panel parent reference not found! GameObject: {0}", name);
            }

            if (_canvasParent == null)
            {
                LogError("Canvas parent reference not found! GameObject: {0}", name);
            }
        }

        public virtual void Display(bool show = true)
        {
            gameObject.SetActive(show);
        }
    }
}
