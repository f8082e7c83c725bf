using System.Windows;

namespace Syretro.Common.Animations
{
    public static class ControlAnimationExtender
    {
        /// <summary>
        /// Starts an empty list of animations of the element. The owner is the storyboards'
        /// containing object: a storyboard the list returns is stopped through it
        /// (Storyboard.Stop(owner)).
        /// </summary>
        public static PinnedToElementTimelineList CreateAnimationList(this FrameworkElement element, DependencyObject owner)
        {
            return new PinnedToElementTimelineList(element, owner as FrameworkElement ?? element);
        }
    }
}
