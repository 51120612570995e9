// Stand-in for the AppsFlyer plugin's AppsFlyer class (global namespace): it accepts the game's
// events and sends nothing anywhere.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
    }
}
