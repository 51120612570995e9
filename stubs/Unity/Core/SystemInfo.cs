// Stand-in for Unity's UnityEngine.SystemInfo: the device's identifier (stable for this machine and user).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static string s_DeviceUniqueIdentifier;

        public static string deviceUniqueIdentifier => s_DeviceUniqueIdentifier ??=
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }
}
