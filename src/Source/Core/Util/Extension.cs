/*
 * Formats a Color as eight-digit RGBA hex without '#'; for example, opaque red gives FF0000FF.
 */
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Core.Util
{
    public static class ColorExtension
    {
        public static string ToHex(this Color color)
        {
            return ColorUtility.ToHtmlStringRGBA(color);
        }
    }
}
