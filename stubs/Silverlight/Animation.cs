// Stand-in for Silverlight's System.Windows.Media.Animation: storyboards of double animations,
// run in real time on the frame clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// Only Forever or a single pass is kept here; Silverlight's RepeatBehavior can also repeat a
    /// set number of times or for a set duration.
    /// </summary>
    public struct RepeatBehavior
    {
        internal bool IsForever;

        public static RepeatBehavior Forever
        {
            get
            {
                RepeatBehavior forever = new RepeatBehavior();
                forever.IsForever = true;
                return forever;
            }
        }
    }

    public class Timeline : DependencyObject
    {
        internal DependencyObject Target;
        internal PropertyPath TargetProperty;
        internal string TargetName;

        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public bool AutoReverse { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }

        public event EventHandler Completed;

        // One run's length, without repeats; an Automatic duration lasts a second
        internal TimeSpan Length
        {
            get
            {
                TimeSpan duration = Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.FromSeconds(1);
                return duration + (AutoReverse ? duration : TimeSpan.Zero);
            }
        }

        internal void RaiseCompleted()
        {
            if (Completed != null)
                Completed(this, EventArgs.Empty);
        }
    }

    public class DoubleAnimation : Timeline
    {
        private double _start;
        private PropertyInfo _property;

        public double? From { get; set; }
        public double? To { get; set; }

        // The target's property is found by the last name in the path, e.g. (UIElement.Opacity)
        internal void Begin()
        {
            string name = TargetProperty.Path.Trim('(', ')');
            _property = Target.GetType().GetProperty(name.Substring(name.LastIndexOf('.') + 1));
            _start = From ?? (double)_property.GetValue(Target);
        }

        // Sets the value at time t of the storyboard; nothing before BeginTime
        internal void Apply(TimeSpan t)
        {
            TimeSpan local = t - BeginTime.Value;
            if (local < TimeSpan.Zero)
                return;
            double duration = (Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.FromSeconds(1)).TotalSeconds;
            double progress = duration > 0 ? local.TotalSeconds / duration : 1;
            if (AutoReverse && progress > 1)
                progress = 2 - progress;
            progress = Math.Max(0, Math.Min(1, progress));
            double to = To ?? _start;
            _property.SetValue(Target, _start + (to - _start) * progress);
        }
    }

    public class Storyboard : Timeline
    {
        internal static List<Storyboard> Running = new List<Storyboard>();
        private static Stopwatch _clock = Stopwatch.StartNew();
        private TimeSpan _startTime;

        public List<Timeline> Children { get; } = new List<Timeline>();

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.Target = target;
        }

        public static void SetTargetProperty(Timeline timeline, PropertyPath path)
        {
            timeline.TargetProperty = path;
        }

        public static void SetTargetName(Timeline timeline, string name)
        {
            // The name is only stored: Begin and Apply use the object given to SetTarget, whereas
            // Silverlight looks this name up in the name scope when the storyboard begins.
            timeline.TargetName = name;
        }

        // Begins again from the start if running
        public void Begin()
        {
            _startTime = _clock.Elapsed;
            for (int i = 0; i < Children.Count; i++)
                ((DoubleAnimation)Children[i]).Begin();
            if (!Running.Contains(this))
                Running.Add(this);
        }

        // Stops without Completed
        public void Stop()
        {
            // Animated properties keep the last values set here; in Silverlight, Stop returns them
            // to the values they had without the animation.
            Running.Remove(this);
        }

        // Advances every running storyboard; one begun during this frame starts on the next
        internal static void Tick()
        {
            Storyboard[] running = Running.ToArray();
            for (int i = 0; i < running.Length; i++)
                Dispatcher.Guard(running[i].advance);
        }

        private void advance()
        {
            if (!Running.Contains(this))
                return;
            // One pass lasts the storyboard's Duration, else until its last child ends
            TimeSpan pass = TimeSpan.Zero;
            if (Duration.HasTimeSpan)
                pass = Duration.TimeSpan;
            else
                for (int i = 0; i < Children.Count; i++)
                    if (Children[i].BeginTime.Value + Children[i].Length > pass)
                        pass = Children[i].BeginTime.Value + Children[i].Length;
            TimeSpan period = AutoReverse ? pass + pass : pass;
            TimeSpan t = _clock.Elapsed - _startTime;
            bool done = !RepeatBehavior.IsForever && t >= period;
            if (done)
                t = AutoReverse ? TimeSpan.Zero : pass;
            else if (period > TimeSpan.Zero)
            {
                t = TimeSpan.FromTicks(t.Ticks % period.Ticks);
                if (t > pass)
                    t = period - t;
            }
            for (int i = 0; i < Children.Count; i++)
                ((DoubleAnimation)Children[i]).Apply(t);
            if (done)
            {
                Running.Remove(this);
                RaiseCompleted();
            }
        }
    }
}
