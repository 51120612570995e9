// Stand-in for Steamworks.NET's Steamworks.Packsize and Steamworks.DllCheck: the self-checks of the
// wrapper. The stand-in is built together with its callers, so its layout and version always match.
namespace Steamworks
{
    public static class Packsize
    {
        public static bool Test()
        {
            // Always true here; Steamworks.NET measures its struct packing.
            return true;
        }
    }

    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }
}
