// Stand-in for Silverlight's System.Windows.Input and System.Windows.Browser: key and mouse
// events, cursors, and the page that hosts the plug-in.
using System;
using System.Windows;

namespace System.Windows.Input
{
    public enum Key { None, Left, Up, Right, A, D, S, W, D1 }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; private set; }

        public KeyEventArgs(Key key)
        {
            Key = key;
        }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class Cursor
    {
    }

    public static class Cursors
    {
        public static Cursor Hand { get; } = new Cursor();
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
        public static HtmlElement Plugin { get; } = new HtmlElement();
    }

    public class HtmlWindow
    {
        // There is no page: the script goes to standard error
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            return null;
        }
    }

    public class HtmlElement
    {
        /// <summary>
        /// The body is empty, so nothing gets focus, unlike Silverlight, where this moves the
        /// browser's keyboard focus to the plug-in.
        /// </summary>
        public void Focus()
        {
        }
    }

    public static class HttpUtility
    {
        public static string UrlEncode(string s)
        {
            return System.Web.HttpUtility.UrlEncode(s);
        }
    }
}
