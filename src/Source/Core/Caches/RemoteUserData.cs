/*
 * Caches one user's profile with a flag saying whether it is the full profile; presence is
 * assigned separately through its public setter.
 */
using Source.Core.WebServices.Data;

namespace Source.Core.Caches
{
    public sealed class RemoteUserData
    {
        public RemoteUserData()
        {
        }

        public bool IsFullProfile { get; private set; }

        public ProfileData Profile { get; private set; }

        public UserPresenceData Presence { get; set; }

        public void SetProfile(ProfileData profile, bool isFullProfile)
        {
            Profile = profile;
            IsFullProfile = isFullProfile;
        }
    }
}
