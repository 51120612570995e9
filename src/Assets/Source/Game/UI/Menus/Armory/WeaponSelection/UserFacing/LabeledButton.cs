using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LabeledButton : PressedButton
{
    /// <summary>
    /// Text on the pressed button which is only it's child component
    /// </summary>
    [SerializeField]
    protected TextMeshProUGUI _text;

    public void SetDisabledState()
    {
        interactable = false;
    }
}
