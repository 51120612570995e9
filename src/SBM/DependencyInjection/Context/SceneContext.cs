using System.Collections.Generic;
using SBM.DependencyInjection.Containers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SBM.DependencyInjection.Context
{
    /// <summary>
    /// The context of a scene: runs the installers it is handed and injects every object of its scene.
    /// It installs in Awake when it already has its installers (as a loaded scene would), otherwise at the
    /// latest in Start, where it also initializes.
    /// Its container's parent is <see cref="ParentContext"/> when set, else the project context: the one context
    /// marked <see cref="IsProjectContext"/>, which survives scene loads and holds the project-wide bindings.
    /// </summary>
    public class SceneContext : ContextBehaviour
    {
        private static readonly List<SceneContext> Contexts = new List<SceneContext>();

        [SerializeField] private bool _projectContext;
        [SerializeField] private SceneContext _parentContext;

        private Scene _scene;

        /// <summary>
        /// The project context, if one is alive.
        /// </summary>
        public static SceneContext Project { get; private set; }

        private static SceneContext _starting;

        /// <summary>
        /// The context that is starting (its objects' copies are made in its Initialize), else the context of the active
        /// scene (where new objects go) when it is installed, else the newest scene context that is installed, else the
        /// project context.
        /// </summary>
        public static SceneContext Current
        {
            get
            {
                if (_starting != null)
                {
                    return _starting;
                }

                Scene active = SceneManager.GetActiveScene();
                for (int i = Contexts.Count - 1; i >= 0; i--)
                {
                    if (Contexts[i] != null && Contexts[i].Container != null && Contexts[i]._scene == active && !Contexts[i]._projectContext)
                    {
                        return Contexts[i];
                    }
                }

                for (int i = Contexts.Count - 1; i >= 0; i--)
                {
                    if (Contexts[i] != null && Contexts[i].Container != null)
                    {
                        return Contexts[i];
                    }
                }

                return Project;
            }
        }

        /// <summary>
        /// Marks this context as the project-wide one (kept across scene loads, parent of the others).
        /// </summary>
        public bool IsProjectContext
        {
            get => _projectContext;
            set
            {
                _projectContext = value;
                RegisterProject();
            }
        }

        /// <summary>
        /// The context whose bindings this one sees (an additive scene's host scene); the project context when null.
        /// </summary>
        public SceneContext ParentContext
        {
            get => _parentContext;
            set => _parentContext = value;
        }

        protected virtual void Awake()
        {
            _scene = gameObject.scene;
            Contexts.Add(this);
            RegisterProject();
            if (Installers.Count > 0)
            {
                Install();
            }
        }

        protected virtual void Start()
        {
            SceneContext outer = _starting;
            _starting = this;
            try
            {
                Run();
            }
            finally
            {
                _starting = outer;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Contexts.Remove(this);
            if (Project == this)
            {
                Project = null;
            }
        }

        protected override DiContainer FindParentContainer()
        {
            if (_parentContext != null && _parentContext != this)
            {
                _parentContext.Install();
                return _parentContext.Container;
            }

            if (!_projectContext && Project != null && Project != this)
            {
                Project.Install();
                return Project.Container;
            }

            return null;
        }

        protected override IEnumerable<GameObject> InjectionRoots()
        {
            // The project context injects its own object, which DontDestroyOnLoad took out of its scene
            if (_scene.IsValid() && !_projectContext)
            {
                return _scene.GetRootGameObjects();
            }

            return new[] { gameObject };
        }

        private void RegisterProject()
        {
            if (_projectContext && Project == null)
            {
                Project = this;
                DontDestroyOnLoad(gameObject);
            }
        }
    }
}
