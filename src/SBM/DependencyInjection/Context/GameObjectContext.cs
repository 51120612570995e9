using System.Collections.Generic;
using SBM.DependencyInjection.Containers;
using UnityEngine;

namespace SBM.DependencyInjection.Context
{
    /// <summary>
    /// A context for one object (a facade, its visual asset): a child container of the nearest context above
    /// it (or of the current scene's), filled by the installers on the object, injecting the object's hierarchy
    /// and its Components list. A copy made with a plain Instantiate while the context above it runs is run in its
    /// Awake, before Instantiate returns (as NeonService's facades are used at once); else it runs with the context
    /// above it, or in Start unless ManualInject ran it earlier.
    /// </summary>
    public class GameObjectContext : ContextBehaviour
    {
        [SerializeField] private List<MonoBehaviour> _components = new List<MonoBehaviour>();

        private GameObjectContext _crossLink;

        /// <summary>
        /// Behaviours injected by this context besides those of its own hierarchy.
        /// </summary>
        public List<MonoBehaviour> Components => _components;

        /// <summary>
        /// Makes this context also resolve what <paramref name="other"/> binds.
        /// </summary>
        public void CreateCrossLink(GameObjectContext other)
        {
            _crossLink = other;
            if (Container != null && other != null)
            {
                other.Install();
                Container.AddLink(other.Container);
            }
        }

        /// <summary>
        /// Installs, injects and initializes this context now.
        /// </summary>
        public void ManualInject()
        {
            Run();
        }

        protected virtual void Awake()
        {
            if (DiContainer.Instantiating == null && ParentIsRunning())
            {
                Run();
            }
        }

        protected virtual void Start()
        {
            Run();
        }

        private bool ParentIsRunning()
        {
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                ContextBehaviour context = parent.GetComponent<ContextBehaviour>();
                if (context != null)
                {
                    return context.IsRunning;
                }
            }

            SceneContext scene = SceneContext.Current;
            return scene != null && scene.IsRunning;
        }

        protected override DiContainer FindParentContainer()
        {
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                ContextBehaviour context = parent.GetComponent<ContextBehaviour>();
                if (context != null)
                {
                    context.Install();
                    return context.Container;
                }
            }

            SceneContext scene = SceneContext.Current;
            if (scene != null)
            {
                scene.Install();
                return scene.Container;
            }

            return null;
        }

        protected override IEnumerable<GameObject> InjectionRoots()
        {
            yield return gameObject;
        }

        protected override void BindContext(DiContainer container)
        {
            container.Bind<GameObjectContext>().AsSingle(this);
            if (_crossLink != null)
            {
                _crossLink.Install();
                container.AddLink(_crossLink.Container);
            }
        }

        protected override void InjectExtra(DiContainer container)
        {
            foreach (MonoBehaviour component in _components)
            {
                if (component != null)
                {
                    container.Inject(component);
                }
            }
        }
    }
}
