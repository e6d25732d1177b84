/*
 * Checks that a Camera built with only an Index reports fixed settings for that index: at
 * Quality.High, index 0 gives 30 frames a second, a 1280 by 720 preview and 2592 by 1944 captures,
 * and index 0 has a torch while index 1 has none.
 */
using Xunit;
using xCapture.Core;
using xCapture.Core.Models;

namespace xCapture.Tests
{
    public class CameraTests
    {
        [Fact]
        public void ReadsItsSettingsByIndex()
        {
            var camera = new Camera { Index = 0 };

            Assert.Equal(30, camera.FramesPerSecond(Quality.High));
            Assert.Equal(new System.Drawing.Size(1280, 720), camera.PreviewVideoSize(Quality.High));
            Assert.Equal(new System.Drawing.Size(2592, 1944), camera.CaptureImageSize(Quality.High));
        }

        [Fact]
        public void HasATorchOnlyWithAFlash()
        {
            Assert.True(new Camera { Index = 0 }.HasTorch);
            Assert.False(new Camera { Index = 1 }.HasTorch);
        }
    }
}
