namespace xCapture.Wpf
{
    using System;
    using System.Diagnostics;
    using System.Windows;

    /// <summary>
    /// Detects a second tap or click close in time and place to the previous one
    /// </summary>
    public class CheckDoubleTapOrClick
    {
        private Point lastTap;
        private double maxDistance;
        private double maxTimeElapsed;
        private readonly Stopwatch stopWatch = new Stopwatch();

        public CheckDoubleTapOrClick()
        {
            maxDistance = 40;
            maxTimeElapsed = 0.7;
        }

        public bool doubleHappened(Point newTap)
        {
            bool isDouble = false;
            // A tap counts as a double when it comes within 0.7 s of the last tap and lies under
            // 40 units from it. For example, taps 30,30 apart are 42.4 units apart, so they are
            // not a double. The very first tap has no last tap to compare with.
            if (stopWatch.IsRunning && stopWatch.Elapsed < TimeSpan.FromSeconds(maxTimeElapsed))
            {
                double dx = newTap.X - lastTap.X;
                double dy = newTap.Y - lastTap.Y;
                isDouble = Math.Sqrt(dx * dx + dy * dy) < maxDistance;
            }

            // Every tap becomes the new reference, so a third quick tap also counts as a double.
            lastTap = new Point(newTap.X, newTap.Y);
            stopWatch.Restart();
            return isDouble;
        }
    }
}
