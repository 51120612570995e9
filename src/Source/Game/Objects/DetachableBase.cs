/*
 * Template for objects that leave their parent and later rejoin one. Detach keeps the world
 * position, while Attach keeps local values; each then calls its subclass hook.
 */
using SBM;
using UnityEngine;

namespace Source.Game.Objects
{
    public abstract class DetachableBase : SBMBehaviour
    {
        public void Detach()
        {
            _transform.SetParent(null, true);
            DetachImplementation();
        }

        public void Attach(Transform t)
        {
            _transform.SetParent(t, false);
            AttachImplementation(t);
        }

        protected abstract void DetachImplementation();
        protected abstract void AttachImplementation(Transform t);
    }
}
