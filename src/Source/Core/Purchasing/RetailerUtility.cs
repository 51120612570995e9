/*
 * Returns the retailer name, which is fixed to "google" on every platform.
 */
using UnityEngine;

namespace Source.Core.Purchasing
{
    public static class RetailerUtility
    {
        public static string GetCurrentRetailer()
        {   
            var retailer = "google";
            return retailer;
        }
    }
}
