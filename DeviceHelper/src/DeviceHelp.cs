/*
 * Returns the library's encrypted hardware signature, requested with false, or an empty string if
 * the call throws.
 */
using System;
using HardwareSignatureLib;

namespace DeviceHelper
{
    public static class DeviceHelp
    {
        public static string GetDeviceHardwareSignature()
        {
            try
            {
                return HardwareSignature.GetEncryptedHardwareSignature(false);
            }
            catch (Exception)
            {

            }
            // Reached only when an exception was caught and discarded.
            return string.Empty;
        }
    }
}
