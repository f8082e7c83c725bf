using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace Syretro.Common.Animations
{
    /// <summary>
    /// Animations of one element, built one call at a time and run as one storyboard, all at
    /// once (Begin) or one after another (BeginSequential). When the storyboard completes, each
    /// end value is pinned to the element: it becomes the element's own value and the animation
    /// lets the property go, so a later plain set (Opacity = 1) shows. A property that a newer
    /// list has taken over in the meantime is left to that list. Durations are in milliseconds,
    /// 300 when not given; the Easing forms ease with a CubicEase when no function is given.
    /// </summary>
    public class PinnedToElementTimelineList
    {
        private const int DefaultDuration = 300;

        /// <summary>
        /// Per element: the storyboard that last took each property.
        /// </summary>
        private static readonly DependencyProperty LatestStoryboardsProperty = DependencyProperty.RegisterAttached(
            "LatestStoryboards", typeof(Dictionary<DependencyProperty, Storyboard>), typeof(PinnedToElementTimelineList));

        private readonly FrameworkElement _element;
        private readonly FrameworkElement _owner;
        private readonly List<Step> _steps = new List<Step>();

        private class Step
        {
            public AnimationTimeline Animation;
            public DependencyProperty Property;
            public object EndValue;
            public TimeSpan Duration;
        }

        internal PinnedToElementTimelineList(FrameworkElement element, FrameworkElement owner)
        {
            _element = element;
            _owner = owner;
        }

        /// <summary>
        /// Delay before the whole list starts.
        /// </summary>
        public TimeSpan BeginTime { get; set; }

        public PinnedToElementTimelineList LinearFadeIn(int milliseconds = DefaultDuration)
        {
            return Fade(milliseconds, 1, null);
        }

        public PinnedToElementTimelineList LinearFadeOut(int milliseconds = DefaultDuration)
        {
            return Fade(milliseconds, 0, null);
        }

        public PinnedToElementTimelineList LinearFadeTo(int milliseconds = DefaultDuration, double toValue = 1)
        {
            return Fade(milliseconds, toValue, null);
        }

        public PinnedToElementTimelineList EasingFadeIn(int milliseconds = DefaultDuration, IEasingFunction easingFunction = null)
        {
            return Fade(milliseconds, 1, easingFunction ?? new CubicEase());
        }

        public PinnedToElementTimelineList EasingFadeOut(int milliseconds = DefaultDuration, IEasingFunction easingFunction = null)
        {
            return Fade(milliseconds, 0, easingFunction ?? new CubicEase());
        }

        /// <summary>
        /// Slides the given sides of the margin; the others keep their value.
        /// </summary>
        public PinnedToElementTimelineList EasingMarginSlideTo(int milliseconds = DefaultDuration, double? left = null, double? top = null,
            double? right = null, double? bottom = null, IEasingFunction easingFunction = null)
        {
            return MarginSlide(milliseconds, left, top, right, bottom, easingFunction ?? new CubicEase());
        }

        public PinnedToElementTimelineList LinearMarginSlideTo(int milliseconds = DefaultDuration, double? left = null, double? top = null,
            double? right = null, double? bottom = null)
        {
            return MarginSlide(milliseconds, left, top, right, bottom, null);
        }

        /// <summary>
        /// With FillBehavior.Stop the clock lets go as soon as it ends; the end value is pinned
        /// either way.
        /// </summary>
        public PinnedToElementTimelineList EasingSizeSlideTo(int milliseconds = DefaultDuration, double? width = null, double? height = null,
            IEasingFunction easingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            return SizeSlide(milliseconds, width, height, easingFunction ?? new CubicEase(), fillBehavior);
        }

        public PinnedToElementTimelineList LinearSizeSlideTo(int milliseconds = DefaultDuration, double? width = null, double? height = null)
        {
            return SizeSlide(milliseconds, width, height, null, FillBehavior.HoldEnd);
        }

        /// <summary>
        /// A pause; it delays what follows only when the list begins sequentially.
        /// </summary>
        public PinnedToElementTimelineList Wait(int milliseconds)
        {
            _steps.Add(new Step { Duration = TimeSpan.FromMilliseconds(milliseconds) });
            return this;
        }

        public Storyboard Begin()
        {
            return Start(false, null);
        }

        /// <summary>
        /// The handler is called when every animation of the list has ended (not when the
        /// storyboard is stopped).
        /// </summary>
        public Storyboard Begin(EventHandler completed)
        {
            return Start(false, completed);
        }

        public Storyboard BeginSequential()
        {
            return Start(true, null);
        }

        private PinnedToElementTimelineList Fade(int milliseconds, double toValue, IEasingFunction easingFunction)
        {
            var animation = new DoubleAnimation { To = toValue, EasingFunction = easingFunction };
            return Add(UIElement.OpacityProperty, animation, toValue, milliseconds, FillBehavior.HoldEnd);
        }

        private PinnedToElementTimelineList MarginSlide(int milliseconds, double? left, double? top, double? right, double? bottom,
            IEasingFunction easingFunction)
        {
            var margin = _element.Margin;
            var toValue = new Thickness(left ?? margin.Left, top ?? margin.Top, right ?? margin.Right, bottom ?? margin.Bottom);
            var animation = new ThicknessAnimation { To = toValue, EasingFunction = easingFunction };
            return Add(FrameworkElement.MarginProperty, animation, toValue, milliseconds, FillBehavior.HoldEnd);
        }

        /// <summary>
        /// A size left to layout (NaN) cannot be animated from, so such a slide starts from the
        /// size on screen.
        /// </summary>
        private PinnedToElementTimelineList SizeSlide(int milliseconds, double? width, double? height, IEasingFunction easingFunction,
            FillBehavior fillBehavior)
        {
            if (width.HasValue)
                Add(FrameworkElement.WidthProperty, new DoubleAnimation
                {
                    From = double.IsNaN(_element.Width) ? _element.ActualWidth : (double?)null,
                    To = width.Value,
                    EasingFunction = easingFunction
                }, width.Value, milliseconds, fillBehavior);

            if (height.HasValue)
                Add(FrameworkElement.HeightProperty, new DoubleAnimation
                {
                    From = double.IsNaN(_element.Height) ? _element.ActualHeight : (double?)null,
                    To = height.Value,
                    EasingFunction = easingFunction
                }, height.Value, milliseconds, fillBehavior);

            return this;
        }

        private PinnedToElementTimelineList Add(DependencyProperty property, AnimationTimeline animation, object endValue, int milliseconds,
            FillBehavior fillBehavior)
        {
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
            animation.FillBehavior = fillBehavior;
            Storyboard.SetTarget(animation, _element);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));

            _steps.Add(new Step
            {
                Animation = animation,
                Property = property,
                EndValue = endValue,
                Duration = animation.Duration.TimeSpan
            });
            return this;
        }

        private Storyboard Start(bool sequential, EventHandler completed)
        {
            var storyboard = new Storyboard { BeginTime = BeginTime };
            var latest = GetLatestStoryboards();
            var offset = TimeSpan.Zero;

            foreach (var step in _steps)
            {
                if (step.Animation != null)
                {
                    if (sequential)
                        step.Animation.BeginTime = offset;
                    storyboard.Children.Add(step.Animation);
                    latest[step.Property] = storyboard;
                }
                offset += step.Duration;
            }

            storyboard.Completed += (sender, args) => Pin(storyboard, latest);
            if (completed != null)
                storyboard.Completed += completed;

            storyboard.Begin(_owner, HandoffBehavior.SnapshotAndReplace, true);
            return storyboard;
        }

        private void Pin(Storyboard storyboard, Dictionary<DependencyProperty, Storyboard> latest)
        {
            foreach (var step in _steps)
            {
                Storyboard current;
                if (step.Animation == null || !latest.TryGetValue(step.Property, out current) || current != storyboard)
                    continue;

                latest.Remove(step.Property);
                _element.SetValue(step.Property, step.EndValue);
            }

            storyboard.Remove(_owner);
        }

        private Dictionary<DependencyProperty, Storyboard> GetLatestStoryboards()
        {
            var latest = (Dictionary<DependencyProperty, Storyboard>)_element.GetValue(LatestStoryboardsProperty);
            if (latest == null)
            {
                latest = new Dictionary<DependencyProperty, Storyboard>();
                _element.SetValue(LatestStoryboardsProperty, latest);
            }
            return latest;
        }
    }
}
