using SBM;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    /// <summary>
    /// A place the shared Spinner can sit while a request runs (a button, an entry). While the spinner is there,
    /// the target's contents are hidden and its button can't be pressed again.
    /// </summary>
    public class SpinnerTarget : SBMBehaviour
    {
        [SerializeField] private Transform _spinnerLocator;
        [SerializeField] private GameObject[] _hideWhileSpinning = new GameObject[0];
        [SerializeField] private Selectable _selectable;

        public Transform SpinnerLocator => _spinnerLocator != null ? _spinnerLocator : transform;

        public void SetSpinner(bool isSpinning)
        {
            for (int i = 0; i < _hideWhileSpinning.Length; i++)
            {
                if (_hideWhileSpinning[i] != null)
                {
                    _hideWhileSpinning[i].SetActive(!isSpinning);
                }
            }

            if (_selectable != null)
            {
                _selectable.interactable = !isSpinning;
            }
        }
    }
}
