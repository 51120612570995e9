/*
 * Shows originalSprite at start, then switches the image to levelUpSprite on the first frame swap
 * is true.
 */
using UnityEngine;
using UnityEngine.UI;

public class AE_SwitchIcon : MonoBehaviour
{
    public bool swap;
    public Sprite originalSprite;
    public Sprite levelUpSprite;
    public Image image;

    private bool _switched;

    // Use this for initialization
    void Start()
    {
        _switched = false;
        // A swap requested before Start is discarded here.
        swap = false;
        if (image != null)
        {
            image.sprite = originalSprite;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // _switched makes the change one-way; clearing swap later does not restore originalSprite.
        if (!_switched && image != null && levelUpSprite != null && swap)
        {
            image.sprite = levelUpSprite;
            _switched = true;
        }
    }
}
