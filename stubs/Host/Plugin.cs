// Stand-in for the Silverlight browser plug-in that hosts the game: starts the application,
// runs its frames and passes it input, one command at a time.
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Host
{
    public class Plugin
    {
        private Application _app;

        public UIElement Root { get { return _app.RootVisual; } }

        // The thread that makes the plug-in is the UI thread
        public Plugin()
        {
            _app = new PolygonFrenzy.App();
            Dispatcher.Guard(_app.RaiseStartup);
            Dispatcher.Guard(((FrameworkElement)Root).RaiseLoaded);
        }

        public void Frame()
        {
            Deployment.Current.Dispatcher.RunFrame();
        }

        // Runs frames, about 60 a second, for the given time
        public void Wait(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Frame();
                Thread.Sleep(15);
            }
            while (watch.ElapsedMilliseconds < milliseconds);
        }

        public void Exit()
        {
            Dispatcher.Guard(_app.RaiseExit);
        }

        // Runs one command line and returns what it prints
        public string Do(string line)
        {
            string[] words = line.Trim().Split(' ', 3);
            int ms;
            Key key;
            switch (words[0])
            {
                case "":
                    return "";
                case "show":
                    StringBuilder tree = new StringBuilder();
                    show(tree, Root, 0, false);
                    return tree.ToString();
                case "wait":
                    if (words.Length < 2 || !int.TryParse(words[1], out ms))
                        return "usage: wait MS\n";
                    Wait(ms);
                    return "";
                case "down":
                case "up":
                    if (words.Length < 2 || !Enum.TryParse(words[1], out key))
                        return "unknown key: " + line + "\n";
                    Dispatcher.Guard(delegate { Root.RaiseKey(key, words[0] == "down"); });
                    return "";
                case "click":
                case "type":
                    UIElement element = words.Length < 2 ? null : ((FrameworkElement)Root).FindName(words[1]) as UIElement;
                    if (element == null)
                        return "no element named: " + line + "\n";
                    if (!isVisible(element))
                        return words[1] + " is not visible\n";
                    if (words[0] == "click")
                        Dispatcher.Guard(element.RaiseMouseLeftButtonUp);
                    else if (element is TextBox)
                        Dispatcher.Guard(delegate
                        {
                            element.RaiseGotFocus();
                            ((TextBox)element).Text = words.Length > 2 ? words[2] : "";
                        });
                    else
                        return words[1] + " is not a TextBox\n";
                    return "";
                default:
                    return "unknown command: " + line + "\n";
            }
        }

        private static bool isVisible(UIElement element)
        {
            for (UIElement e = element; e != null; e = e.Parent)
                if (e.Visibility == Visibility.Collapsed)
                    return false;
            return true;
        }

        // One line an element: Type#Name and what applies; Collapsed subtrees left out
        private static void show(StringBuilder tree, object o, int depth, bool onCanvas)
        {
            UIElement element = o as UIElement;
            if (element == null || element.Visibility == Visibility.Collapsed)
                return;
            FrameworkElement fe = element as FrameworkElement;
            tree.Append(' ', depth * 2).Append(element.GetType().Name);
            if (!string.IsNullOrEmpty(fe.Name))
                tree.Append('#').Append(fe.Name);
            string text = element is TextBlock ? ((TextBlock)element).Text : element is TextBox ? ((TextBox)element).Text : null;
            if (text != null)
                tree.Append(" text=\"").Append(text).Append('"');
            if (onCanvas)
                tree.Append(" at=").Append(number(Math.Round(Canvas.GetLeft(element)))).Append(',').Append(number(Math.Round(Canvas.GetTop(element))));
            TransformGroup group = element.RenderTransform as TransformGroup;
            IList transforms = group != null ? (IList)group.Children : new[] { element.RenderTransform };
            foreach (Transform t in transforms)
            {
                if (t is RotateTransform)
                    tree.Append(" angle=").Append(number(((RotateTransform)t).Angle));
                ScaleTransform scale = t as ScaleTransform;
                if (scale != null && (scale.ScaleX != 1 || scale.ScaleY != 1))
                    tree.Append(" scale=").Append(number(scale.ScaleX)).Append(',').Append(number(scale.ScaleY));
            }
            if (element.Opacity < 1)
                tree.Append(" opacity=").Append(number(element.Opacity));
            if (element is Shape)
            {
                brush(tree, " stroke=", ((Shape)element).Stroke);
                brush(tree, " fill=", ((Shape)element).Fill);
            }
            // Text is filled with its foreground
            if (element is TextBlock)
                brush(tree, " fill=", ((TextBlock)element).Foreground);
            if (!double.IsNaN(fe.Width))
                tree.Append(" width=").Append(number(fe.Width));
            if (element is MediaElement)
                tree.Append(" state=").Append(((MediaElement)element).CurrentState);
            tree.Append('\n');

            if (element is Panel)
                foreach (UIElement child in ((Panel)element).Children)
                    show(tree, child, depth + 1, element is Canvas);
            if (element is ContentControl)
                show(tree, ((ContentControl)element).Content, depth + 1, false);
            DataGrid grid = element as DataGrid;
            if (grid != null && grid.ItemsSource != null)
                foreach (object item in grid.ItemsSource)
                {
                    tree.Append(' ', depth * 2 + 2).Append("row:");
                    for (int i = 0; i < grid.Columns.Count; i++)
                        tree.Append(i == 0 ? " " : " | ").Append(item.GetType().GetProperty(grid.Columns[i].Binding.Path.Path).GetValue(item));
                    tree.Append('\n');
                }
        }

        private static void brush(StringBuilder tree, string label, Brush b)
        {
            if (b is SolidColorBrush)
                tree.Append(label).Append(((SolidColorBrush)b).Color);
        }

        private static string number(double value)
        {
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }
    }
}
