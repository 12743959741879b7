/*
 * Keeps the set of keys held on an element, added on KeyDown and removed on KeyUp, so IsKeyPressed
 * can be polled at any time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Sterlingware.Silverlight
{
    // Which keys are held down on an element
    public class KeyHandler
    {
        private List<Key> _pressed = new List<Key>();

        public void Attach(UIElement element)
        {
            element.KeyDown += onKeyDown;
            element.KeyUp += onKeyUp;
        }

        public bool IsKeyPressed(Key key)
        {
            return _pressed.Contains(key);
        }

        private void onKeyDown(object sender, KeyEventArgs e)
        {
            // A second KeyDown for a key already held adds no duplicate, so a single KeyUp clears
            // it.
            if (!_pressed.Contains(e.Key))
                _pressed.Add(e.Key);
        }

        private void onKeyUp(object sender, KeyEventArgs e)
        {
            _pressed.Remove(e.Key);
        }
    }
}
