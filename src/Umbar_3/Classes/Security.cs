using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Umbar_3.Classes
{
    /// <summary>
    /// The access check. A machine is bound once from the installer's removable drive, whose key
    /// file must match the digest below; afterwards the settings carry this machine's hash.
    /// </summary>
    public static class Security
    {
        private const string KeyFileName = "umbar.key";
        private const string KeyFileDigest = "a43611b52c0b31e3bbad62fee37b96e5c5debb01eba71e02addd43b35a947c76";

        /// <summary>
        /// SHA-256 of this machine and Windows user, in hex; null if it cannot be computed.
        /// </summary>
        public static string GetHash()
        {
            try
            {
                return Sha256Hex(Encoding.UTF8.GetBytes($"{Environment.MachineName}\\{Environment.UserDomainName}\\{Environment.UserName}"));
            }
            catch
            {
                return null;
            }
        }

        public static bool VerifyHashOnFlashDrive()
        {
            try
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(x => x.IsReady && x.DriveType == DriveType.Removable))
                {
                    string path = Path.Combine(drive.RootDirectory.FullName, KeyFileName);
                    if (File.Exists(path) && Sha256Hex(File.ReadAllBytes(path)) == KeyFileDigest)
                        return true;
                }
            }
            catch { }
            return false;
        }

        public static bool VerifyLocal()
        {
            string hash = GetHash();
            if (hash != null && MySettings.Settings.Access_Hash == hash)
                return true;
            if (hash != null && VerifyHashOnFlashDrive())
            {
                MySettings.Settings.Access_Hash = hash;
                MySettings.Save();
                return true;
            }
            return false;
        }

        private static string Sha256Hex(byte[] data)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(data).Select(b => b.ToString("x2")));
            }
        }
    }
}
