using System;
using System.Windows;

namespace xCapture.Wpf.Views.Animations
{
	/// <summary>
	/// UIElement extension methods.
	/// </summary>
	public static class UIElementExtensions
	{
		/// <summary>
		/// Animates the UIElement in.
		/// </summary>
		/// <param name="element">The element to animate.</param>
		/// <param name="animationType">Type of the animation.</param>
		/// <param name="duration">The duration of the animation.</param>
		/// <param name="delay">The delay before the animation begins.</param>
		/// <returns>The timeline playing the animation.</returns>
		[Obsolete("This method has been maintained for backward compatibility. Please move to TimeSpan values instead of Double.", false)]
		public static AnimationInfo AnimateIn(this UIElement element, AnimationType animationType, Duration duration = new Duration(), Double delay = 0.0)
		{
			// AnimationType is mapped to AnimationTypes by member name, so a name missing from
			// AnimationTypes makes Enum.Parse throw ArgumentException. A Duration with no
			// TimeSpan, such as the default, falls back to Constants.DEFAULT_DURATION seconds.
			// Delay is in seconds, so 0.5 becomes 500 ms.
			return element.AnimateIn((AnimationTypes)Enum.Parse(typeof(AnimationTypes), animationType.ToString()), ConvertDoubleToTimeSpan(duration.HasTimeSpan ? duration.TimeSpan.TotalSeconds : Constants.DEFAULT_DURATION), TimeSpan.FromSeconds(delay));
		}

		/// <summary>
		/// Animates the UIElement in.
		/// </summary>
		/// <param name="element">The element to animate.</param>
		/// <param name="animationType">Type of the animation.</param>
		/// <param name="duration">The duration of the animation.</param>
		/// <param name="delay">The delay before the animation begins.</param>
		/// <returns>The timeline playing the animation.</returns>
		public static AnimationInfo AnimateIn(this UIElement element, AnimationTypes animationType, TimeSpan duration = new TimeSpan(), TimeSpan delay = new TimeSpan())
		{
			// Default arguments pass a zero duration and zero delay to Animator unchanged.
			return Animator.AnimateIn(element,
			                          animationType,
			                          duration,
			                          delay);
		}

		/// <summary>
		/// Animates the UIElement out.  The element's IsVisible property will be set to false upon completion of the animation.
		/// </summary>
		/// <param name="element">The element to animate.</param>
		/// <param name="animationType">Type of the animation.</param>
		/// <param name="duration">The duration of the animation.</param>
		/// <param name="delay">The delay before the animation begins.</param>
		/// <returns>The timeline playing the animation.</returns>
		[Obsolete("This method has been maintained for backward compatibility. Please move to TimeSpan values instead of Double.", false)]
		public static AnimationInfo AnimateOut(this UIElement element, AnimationType animationType, Duration duration = new Duration(), Double delay = 0.0)
		{
			// Same mapping as AnimateIn: the enum is matched by member name and a Duration with no
			// TimeSpan uses Constants.DEFAULT_DURATION. Delay is given in seconds.
			return element.AnimateOut((AnimationTypes)Enum.Parse(typeof(AnimationTypes), animationType.ToString()), ConvertDoubleToTimeSpan(duration.HasTimeSpan ? duration.TimeSpan.TotalSeconds : Constants.DEFAULT_DURATION), TimeSpan.FromSeconds(delay));
		}

		/// <summary>
		/// Animates the UIElement out.  The element's IsVisible property will be set to false upon completion of the animation.
		/// </summary>
		/// <param name="element">The element to animate.</param>
		/// <param name="animationType">Type of the animation.</param>
		/// <param name="duration">The duration of the animation.</param>
		/// <param name="delay">The delay before the animation begins.</param>
		/// <returns>The timeline playing the animation.</returns>
		public static AnimationInfo AnimateOut(this UIElement element, AnimationTypes animationType, TimeSpan duration = new TimeSpan(), TimeSpan delay = new TimeSpan())
		{
			return Animator.AnimateOut(element,
			                           animationType,
			                           duration,
			                           delay);
		}

		/// <summary>
		/// Converts seconds, fractions and a minute or more included, to a TimeSpan.
		/// </summary>
		private static TimeSpan ConvertDoubleToTimeSpan(Double timeSpanDouble)
		{
			return TimeSpan.FromSeconds(timeSpanDouble);
		}
	}
}
