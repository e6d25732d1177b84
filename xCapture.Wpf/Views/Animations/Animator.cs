using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace xCapture.Wpf.Views.Animations
{
    /// <summary>
    /// The animations that Animator plays.
    /// </summary>
    public enum AnimationTypes
    {
        Fade
    }

    /// <summary>
    /// The older name of AnimationTypes, mapped to it by member name.
    /// </summary>
    public enum AnimationType
    {
        Fade
    }

    public static class Constants
    {
        /// <summary>
        /// Seconds an animation lasts when no duration is given.
        /// </summary>
        public const double DEFAULT_DURATION = 0.5;
    }

    /// <summary>
    /// The animation that Animator started on an element.
    /// </summary>
    public class AnimationInfo
    {
        public UIElement Element { get; set; }

        public AnimationTypes AnimationType { get; set; }

        public AnimationTimeline Timeline { get; set; }
    }

    /// <summary>
    /// Animates elements in and out.
    /// </summary>
    public static class Animator
    {
        public static AnimationInfo AnimateIn(UIElement element, AnimationTypes animationType, TimeSpan duration, TimeSpan delay)
        {
            element.Visibility = Visibility.Visible;
            return Animate(element, animationType, 0, 1, duration, delay);
        }

        /// <summary>
        /// The element is hidden when the animation ends.
        /// </summary>
        public static AnimationInfo AnimateOut(UIElement element, AnimationTypes animationType, TimeSpan duration, TimeSpan delay)
        {
            var info = Animate(element, animationType, 1, 0, duration, delay);
            info.Timeline.Completed += (s, e) => element.Visibility = Visibility.Collapsed;
            element.BeginAnimation(UIElement.OpacityProperty, info.Timeline);
            return info;
        }

        private static AnimationInfo Animate(UIElement element, AnimationTypes animationType, double from, double to, TimeSpan duration, TimeSpan delay)
        {
            var timeline = new DoubleAnimation(from, to, new Duration(duration)) { BeginTime = delay };
            if (to > from)
                element.BeginAnimation(UIElement.OpacityProperty, timeline);
            return new AnimationInfo { Element = element, AnimationType = animationType, Timeline = timeline };
        }
    }
}
