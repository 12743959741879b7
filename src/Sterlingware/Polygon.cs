/*
 * A Part used as a target with a colour index: outside code calls OnDestroyed or OnMishit, which
 * set state or play a fade and then raise the matching event.
 */
using System;
using System.Windows;
using System.Windows.Media;
using FarseerGames.FarseerPhysics;

namespace Sterlingware.Silverlight
{
    // A target polygon of one colour, destroyed by a bullet of that colour
    public class Polygon : Part
    {
        public event EventHandler Destroyed;
        public event EventHandler Mishit;

        public int ColorIndex { get; set; }
        public bool IsDestroyed { get; private set; }

        // The outline's brush
        public Brush Stroke
        {
            get { return Outline.Stroke; }
            set { Outline.Stroke = value; }
        }

        public Polygon(int sides, float radius, float mass, float gridCellSize, PhysicsSimulator s)
            : base("polygon", sides, radius, mass, gridCellSize, s)
        {
        }

        // Stops colliding and fades out
        public void OnDestroyed()
        {
            // Set before the event is raised, so Destroyed handlers already see IsDestroyed as
            // true.
            IsDestroyed = true;
            Geom.CollisionEnabled = false;
            // Opacity runs from 1 to 0 over 0.5 s with no delay; the control stays on the Canvas,
            // only invisible.
            Animator.Animate(this, new PropertyPath("(UserControl.Opacity)"), 1, 0, 0.5, 0, false);
            if (Destroyed != null)
                Destroyed(this, EventArgs.Empty);
        }

        public void OnMishit()
        {
            if (Mishit != null)
                Mishit(this, EventArgs.Empty);
        }
    }
}
