/*
 * Extension methods on the Region enum that map each of the four values they list to a display
 * name or a two-letter code. Any other value, such as an unlisted integer cast to Region, logs an
 * error through Unity's Debug.LogError and returns an empty string rather than throwing, so
 * callers must handle an empty result.
 */
using UnityEngine;

namespace Source.Core.WebServices
{
    public static class RegionExtensions
    {
        public static string GetName(this Region region)
        {
            // Empty is the fallback that the default branch leaves in place.
            var name = string.Empty;
            switch (region)
            {
                case Region.NA:
                    name = "North America";
                    break;
                case Region.SA:
                    name = "South America";
                    break;
                case Region.EU:
                    name = "Europe";
                    break;
                case Region.AP:
                    name = "Asia Pacific";
                    break;
                default:
                    Debug.LogError("RegionExtensions.GetName called with invalid region");
                    break;
            }

            return name;
        }

        public static string GetCode(this Region region)
        {
            // For example, Region.EU gives "EU" here and "Europe" from GetName.
            var code = string.Empty;
            switch (region)
            {
                case Region.NA:
                    code = "NA";
                    break;
                case Region.SA:
                    code = "SA";
                    break;
                case Region.EU:
                    code = "EU";
                    break;
                case Region.AP:
                    code = "AP";
                    break;
                default:
                    Debug.LogError("RegionExtensions.GetCode called with invalid region");
                    break;
            }

            return code;
        }
    }
}
