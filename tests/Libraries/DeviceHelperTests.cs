/*
 * Expects the hardware signature to be non-empty and identical on two calls in the same run.
 */
using DeviceHelper;
using Xunit;

namespace AcadBlockExtractor.Tests.Libraries
{
    public class DeviceHelperTests
    {
        [Fact]
        public void GetDeviceHardwareSignature_IsStableAndNotEmpty()
        {
            var first = DeviceHelp.GetDeviceHardwareSignature();
            Assert.NotEmpty(first);
            Assert.Equal(first, DeviceHelp.GetDeviceHardwareSignature());
        }
    }
}
