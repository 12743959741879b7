// Stand-in for Silverlight's System.Windows.Controls: the panels and controls that the game and
// its XAML use, as plain classes; no layout and no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto }

    // Children keep a link to the element that holds them
    public class UIElementCollection : Collection<UIElement>
    {
        private UIElement _owner;

        public UIElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// An element that already has a parent simply gets the new one here, whereas Silverlight
        /// throws when an element is already another element's child.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            for (int i = 0; i < Count; i++)
                this[i].Parent = null;
            base.ClearItems();
        }
    }

    public class Panel : FrameworkElement
    {
        public Brush Background { get; set; }
        public UIElementCollection Children { get; private set; }

        public Panel()
        {
            Children = new UIElementCollection(this);
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        public static void SetLeft(UIElement element, double length)
        {
            element.CanvasLeft = length;
        }

        public static void SetTop(UIElement element, double length)
        {
            element.CanvasTop = length;
        }

        public static double GetLeft(UIElement element)
        {
            return element.CanvasLeft;
        }

        public static double GetTop(UIElement element)
        {
            return element.CanvasTop;
        }
    }

    public class Control : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        /// <summary>
        /// Defaults to 0 here, while Silverlight's default font size is 11.
        /// </summary>
        public double FontSize { get; set; }
        public Thickness BorderThickness { get; set; }
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                if (value is UIElement)
                    ((UIElement)value).Parent = this;
            }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }

        public void SelectAll()
        {
            // Nothing is drawn, so there is no selection to show
        }
    }

    public class MediaElement : FrameworkElement
    {
        private Uri _source;

        public bool AutoPlay { get; set; } = true;
        public TimeSpan Position { get; set; }
        public MediaElementState CurrentState { get; private set; }

        public event RoutedEventHandler CurrentStateChanged;

        // The file opens on the next frame, relative to the application's folder; a missing
        // one leaves the element Closed
        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                Deployment.Current.Dispatcher.BeginInvoke(open);
            }
        }

        public void Play()
        {
            if (CurrentState != MediaElementState.Closed)
                setState(MediaElementState.Playing);
        }

        public void Pause()
        {
            if (CurrentState != MediaElementState.Closed)
                setState(MediaElementState.Paused);
        }

        public void Stop()
        {
            Position = TimeSpan.Zero;
            if (CurrentState != MediaElementState.Closed)
                setState(MediaElementState.Stopped);
        }

        private void open()
        {
            // The state jumps straight to Playing or Stopped, and a missing file raises nothing;
            // Silverlight passes through Opening and Buffering, raises MediaOpened or MediaFailed,
            // and advances Position while playing, which this stub never does.
            string path = Path.Combine(AppContext.BaseDirectory, _source.OriginalString.TrimStart('/'));
            if (File.Exists(path))
                setState(AutoPlay ? MediaElementState.Playing : MediaElementState.Stopped);
        }

        private void setState(MediaElementState state)
        {
            if (CurrentState == state)
                return;
            CurrentState = state;
            if (CurrentStateChanged != null)
                CurrentStateChanged(this, new RoutedEventArgs());
        }
    }

    public class DataGrid : Control
    {
        public IEnumerable ItemsSource { get; set; }
        /// <summary>
        /// Defaults to 0 here and AutoGenerateColumns to false; Silverlight's DataGrid starts with
        /// -1 and true.
        /// </summary>
        public int SelectedIndex { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public bool IsReadOnly { get; set; }
        public List<DataGridTextColumn> Columns { get; } = new List<DataGridTextColumn>();
    }

    public class DataGridTextColumn
    {
        public object Header { get; set; }
        public Binding Binding { get; set; }
    }
}
