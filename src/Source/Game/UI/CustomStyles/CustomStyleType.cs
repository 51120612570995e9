/*
 * Four text style kinds, numbered 0 to 3 from Body to ImportantText.
 */
namespace Source.Game.UI.CustomStyles
{
    public enum CustomStyleType
    {
          Body
        , Caps
        , Header
        , ImportantText
    } 
}
