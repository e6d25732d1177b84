/*
 * Checks that a flash driver whose vendor library fails to start is never finalized. Each of the
 * three driver classes is subclassed with a finalizer that bumps one shared counter, each subclass
 * is built once so that its constructor throws, the garbage is collected, and the counter must
 * still be zero.
 */
using System;
using System.Runtime.CompilerServices;
using Xunit;
using xCapture.Core.Flash;

namespace xCapture.Tests
{
    public class FlashTests
    {
        private static int finalized;

        private class XudllFlash : BobcatFlash { ~XudllFlash() { finalized++; } }
        private class Xudll2Flash : SuperBobcatFlash { ~Xudll2Flash() { finalized++; } }
        private class RvcLibFlash : RVCLibFlash { ~RvcLibFlash() { finalized++; } }

        /// <summary>
        /// Kept out of line so that no reference to the half-built drivers can stay live in the
        /// test's own frame while it collects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartEachDriver()
        {
            // No vendor library is on this machine, so each driver's constructor throws.
            Assert.ThrowsAny<Exception>(() => new XudllFlash());
            Assert.ThrowsAny<Exception>(() => new Xudll2Flash());
            Assert.ThrowsAny<Exception>(() => new RvcLibFlash());
        }

        [Fact]
        public void ADriverWhoseLibraryFailsToStartIsNeverUninitializedAtCollection()
        {
            StartEachDriver();
            // Several rounds of collecting and waiting give every unreachable driver its chance to
            // be finalized before the counter is read.
            for (int i = 0; i < 3; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            Assert.Equal(0, finalized);
        }
    }
}
