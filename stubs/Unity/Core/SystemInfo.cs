// Stand-in for Unity's UnityEngine.SystemInfo: the device's identifier (stable for this machine, user and persistent
// data folder: each data folder stands for one device).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName + "/"
                + Path.GetFullPath(Host.PersistentDataPath)))).ToLowerInvariant();
    }
}
