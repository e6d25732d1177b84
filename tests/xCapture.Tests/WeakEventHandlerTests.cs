/*
 * Checks that a static method wrapped in WeakEventHandler and invoked through its Handler delegate
 * runs once, counted by the shared static calls field.
 */
using System;
using Xunit;
using xCapture.Core;

namespace xCapture.Tests
{
    public class WeakEventHandlerTests
    {
        private static int calls;

        private static void Count(object sender, EventArgs e)
        {
            calls++;
        }

        [Fact]
        public void AStaticHandlerIsCalled()
        {
            EventHandler<EventArgs> raised = new WeakEventHandler<EventArgs>(Count).Handler;

            raised(this, EventArgs.Empty);

            Assert.Equal(1, calls);
        }
    }
}
