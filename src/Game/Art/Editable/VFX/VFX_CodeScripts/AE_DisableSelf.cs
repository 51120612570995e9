/*
 * Component whose Disable method deactivates the GameObject it is attached to.
 */
using UnityEngine;

public class AE_DisableSelf : MonoBehaviour
{
    public AE_DisableSelf()
    {
    }

    public void Disable()
    {
        this.gameObject.SetActive(false);
    }
}
