// Stand-in for Silverlight's System.Windows core (elements, application, dispatcher): plain
// classes with the members that the game calls, no dependency-property system, no rendering.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;

        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public struct Point
    {
        public double X, Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public class PropertyPath
    {
        public string Path { get; private set; }

        public PropertyPath(string path)
        {
            Path = path;
        }
    }

    public struct Duration
    {
        private TimeSpan? _timeSpan;

        public Duration(TimeSpan timeSpan)
        {
            _timeSpan = timeSpan;
        }

        // The default Duration is Automatic: it has no time span
        public bool HasTimeSpan { get { return _timeSpan.HasValue; } }
        public TimeSpan TimeSpan { get { return _timeSpan.Value; } }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DependencyObject
    {
    }

    public class UIElement : DependencyObject
    {
        // The element that holds this one, and its place on a Canvas
        internal UIElement Parent;
        internal double CanvasLeft, CanvasTop;

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public bool IsHitTestVisible { get; set; } = true;

        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event RoutedEventHandler GotFocus;

        // What the plug-in raises on input
        internal void RaiseKey(Key key, bool down)
        {
            // Only this element's own handlers run, and nothing can mark an event Handled; in
            // Silverlight, key, mouse-button and focus events bubble up through the parents, and
            // keys go to the focused element.
            KeyEventHandler handler = down ? KeyDown : KeyUp;
            if (handler != null)
                handler(this, new KeyEventArgs(key));
        }

        internal void RaiseMouseLeftButtonUp()
        {
            if (MouseLeftButtonUp != null)
                MouseLeftButtonUp(this, new MouseButtonEventArgs());
        }

        internal void RaiseGotFocus()
        {
            if (GotFocus != null)
                GotFocus(this, new RoutedEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        // Names given in this element's XAML, for FindName
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Thickness Margin { get; set; }
        public Cursor Cursor { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            // Only names in this element's own NameScope are found, so FindName on an element
            // without one gives null; in Silverlight, any element searches the name scope it
            // belongs to.
            object found = null;
            if (NameScope != null)
                NameScope.TryGetValue(name, out found);
            return found;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
        }
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }

        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }
    }

    public class Application
    {
        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }

        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            // A new application starts on a new clock, and the thread that makes it is the UI thread
            Current = this;
            Deployment.Current = new Deployment();
            Media.Animation.Storyboard.Running.Clear();
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Deployment.Current.Dispatcher));
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            new Markup.XamlLoader(component).Load(resourceLocator);
        }

        internal void RaiseStartup()
        {
            if (Startup != null)
                Startup(this, new StartupEventArgs());
        }

        internal void RaiseExit()
        {
            if (Exit != null)
                Exit(this, EventArgs.Empty);
        }

        // True when a handler of UnhandledException marked the exception handled
        internal bool RaiseUnhandledException(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(exception);
            if (UnhandledException != null)
                UnhandledException(this, args);
            return args.Handled;
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; internal set; }

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }
}

namespace System.Windows.Threading
{
    // The UI thread's work queue; the plug-in runs it once a frame
    public class Dispatcher
    {
        private Queue<Action> _queue = new Queue<Action>();

        public void BeginInvoke(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
            }
        }

        // One frame: the queued work, then the storyboards
        internal void RunFrame()
        {
            Action[] work;
            lock (_queue)
            {
                work = _queue.ToArray();
                _queue.Clear();
            }
            for (int i = 0; i < work.Length; i++)
                Guard(work[i]);
            Media.Animation.Storyboard.Tick();
        }

        // Runs a handler; what escapes it goes to Application.UnhandledException, and ends
        // the program unless handled there
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (!Application.Current.RaiseUnhandledException(e))
                    throw;
            }
        }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private Dispatcher _dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.BeginInvoke(delegate { d(state); });
        }
    }
}

namespace System.Windows.Data
{
    public class Binding
    {
        public PropertyPath Path { get; set; }

        public Binding(string path)
        {
            Path = new PropertyPath(path);
        }
    }
}

// Only so that the game's usings resolve
namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Documents
{
    public class Run
    {
    }
}
