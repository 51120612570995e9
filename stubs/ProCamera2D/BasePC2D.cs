// Stand-in for ProCamera2D's Com.LuisPedroFonseca.ProCamera2D.BasePC2D: the base of the camera's
// extensions (the package's and the game's). It knows the ProCamera2D it extends (the one on its own
// object, else the scene's) and lets subclasses react to a camera reset.
namespace Com.LuisPedroFonseca.ProCamera2D
{
    public abstract class BasePC2D : UnityEngine.MonoBehaviour
    {
        public ProCamera2D ProCamera2D { get; set; }

        protected virtual void Awake()
        {
            if (ProCamera2D == null)
            {
                ProCamera2D = GetComponent<ProCamera2D>();
            }
            if (ProCamera2D == null)
            {
                ProCamera2D = ProCamera2D.Instance;
            }
        }

        protected virtual void OnDestroy()
        {
            if (ProCamera2D != null)
            {
                ProCamera2D.OnReset -= OnReset;
            }
        }

        public virtual void OnReset()
        {
        }
    }
}
