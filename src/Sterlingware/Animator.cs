/*
 * Builds a storyboard of one DoubleAnimation on a dependency property, starts it and returns it so
 * the caller can stop or watch it; Polygon fades a destroyed target this way.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Sterlingware.Silverlight
{
    public static class Animator
    {
        // Begins a storyboard of one animation of target's property and returns it
        public static Storyboard Animate(DependencyObject target, PropertyPath path, double from, double to,
            double seconds, double beginSeconds, bool autoReverse)
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = from;
            animation.To = to;
            animation.Duration = new Duration(TimeSpan.FromSeconds(seconds));
            animation.BeginTime = TimeSpan.FromSeconds(beginSeconds);
            // With AutoReverse the value returns to from, so after the delay the run lasts twice
            // the given seconds.
            animation.AutoReverse = autoReverse;
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, path);

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            storyboard.Begin();
            return storyboard;
        }
    }
}
