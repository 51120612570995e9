namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Provides helper methods for clan types.
    /// </summary>
    public static class ClanTypeExtensions {
        /// <summary>
        /// Returns the clan's type in string form.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The type name.</returns>
        public static string GetName(this ClanType type) {
            switch (type) {
                case ClanType.Open:
                    return "Open";
                case ClanType.InviteOnly:
                    return "Invite-Only";
                case ClanType.Closed:
                    return "Closed";
                // Invalid and any undefined numeric value cast to ClanType fall through to
                // "Unknown"; these are display names, so InviteOnly maps to "Invite-Only".
                default:
                    return "Unknown";
            }
        }
    }
}
