// Stand-in for the Google Play Games plugin's GooglePlayGames.PlayGamesPlatform: activating it makes
// the platform instance exist; Google Play isn't present here, so nobody gets signed in through it.
namespace GooglePlayGames
{
    public sealed class PlayGamesPlatform
    {
        private static PlayGamesPlatform _instance;

        public static PlayGamesPlatform Activate()
        {
            if (_instance == null)
            {
                _instance = new PlayGamesPlatform();
            }
            return _instance;
        }
    }
}
