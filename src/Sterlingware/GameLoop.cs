using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Sterlingware.Silverlight
{
    // Calls Update once a frame with the time since the last one
    public class GameLoop
    {
        public delegate void UpdateDelegate(TimeSpan elapsed);
        public event UpdateDelegate Update;

        // A storyboard of no duration completes every frame
        private Storyboard _storyboard = new Storyboard();
        private DateTime _lastTime;

        public void Attach(Canvas canvas)
        {
            _storyboard.Duration = new Duration(TimeSpan.Zero);
            _storyboard.Completed += onCompleted;
            canvas.Resources.Add("gameLoop", _storyboard);
            _lastTime = DateTime.Now;
            _storyboard.Begin();
        }

        private void onCompleted(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            TimeSpan elapsed = now - _lastTime;
            _lastTime = now;
            // Begin before the update, so an exception in it does not stop the loop
            _storyboard.Begin();
            if (Update != null)
                Update(elapsed);
        }
    }
}
