using UnityEngine;

namespace Boot
{
    /// <summary>
    /// What an animator's controller animates by one of its bool parameters, as a prefab holds it: the drawer it opens, shown
    /// while the parameter is set (a challenge level's maximized mode objects, while its DrawerOpen is), applied each frame
    /// after Update, as Unity applies an animator's state.
    /// </summary>
    internal sealed class Drawer : MonoBehaviour
    {
        [SerializeField] internal Animator _animator;
        [SerializeField] internal string _parameter;
        [SerializeField] internal GameObject _drawer;

        private void LateUpdate()
        {
            _drawer.SetActive(_animator.GetBool(Animator.StringToHash(_parameter)));
        }
    }
}
