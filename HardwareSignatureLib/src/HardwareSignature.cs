using System;
using System.Security.Cryptography;
using System.Text;
using DeviceId;

namespace HardwareSignatureLib
{
    public static class HardwareSignature
    {
        /// <summary>
        /// A stable device id read by the DeviceId package, hashed with SHA-256.
        /// includeUserName adds the user's name to what identifies the device.
        /// </summary>
        public static string GetEncryptedHardwareSignature(bool includeUserName)
        {
            var builder = new DeviceIdBuilder().AddMachineName().AddOsVersion();
            if (includeUserName)
                builder.AddUserName();
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
    }
}
