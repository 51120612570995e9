/*
 * Collects the public methods of the concrete subclass that carry DebugButton into Scripts, each
 * as a delegate bound to this instance. OpenMenu forwards a menu to the injected view and does
 * nothing while View is still unset.
 */
using System.Collections.Generic;
using System.Reflection;
using SBM.DependencyInjection;
using UnityEngine;

namespace Source.Core.Debugging
{
    /// <summary>
    ///     A debug script container.
    /// </summary>
    public abstract class DebugScripter
    {
        private List<DebugScript> _scripts;

        [Inject]
        internal IDebugView View { get; set; }

        public List<DebugScript> Scripts => _scripts;

        public DebugScripter()
        {
            _scripts = new List<DebugScript>();
            MethodInfo[] methods = GetType().GetMethods();

            for (int i = 0; i < methods.Length; i++)
            {
                var attributeArray = methods[i].GetCustomAttributes(typeof(DebugButton), false);

                if (attributeArray.Length > 0)
                {
                    // CreateDelegate throws if a marked method does not match the
                    // DebugScriptHandler signature, which makes construction fail.
                    var handler = (DebugScriptHandler)System.Delegate.CreateDelegate(typeof(DebugScriptHandler), this, methods[i]);

                    _scripts.Add(new DebugScript { Handler = handler });
                }
            }
        }

        protected void OpenMenu(DebugMenu menu)
        {
            // View is set by injection after construction, so it can still be null here.
            if (View != null)
            {
                View.ShowMenu(menu);
            }
        }
    }
}
