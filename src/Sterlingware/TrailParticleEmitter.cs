/*
 * Keeps a fixed ring of ellipses trailing a body: Emit reuses the next slot and places a particle
 * at the body's rotated offset, and Update moves, grows and fades each visible particle and hides
 * it once its opacity reaches zero. The particle, scale, position and velocity arrays share the
 * same slot index. AddToCanvas must run for the particles to show. Update ignores elapsed and
 * steps by fixed amounts per call, so velocities, growth and fading are per call, not per second.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;

namespace Sterlingware.Silverlight
{
    // A trail of particles left by a body: each grows and fades until it is gone
    public class TrailParticleEmitter
    {
        private Body _body;
        private Ellipse[] _particles;
        private ScaleTransform[] _scales;
        private Vector2[] _positions;
        private Vector2[] _velocities;
        /// <summary>
        /// Slot to reuse next; it wraps to 0 after the last, so with 3 particles emits fill slots
        /// 0, 1, 2, 0, overwriting the oldest even if it is still visible.
        /// </summary>
        private int _next;
        private Vector2 _offset;
        private Random _rand = new Random();

        // Particles move with the body instead of staying where they were emitted
        public bool FollowBody { get; set; }
        public bool ShouldEmit { get; set; }
        public Vector2 Velocity { get; set; }
        // Random speed added to each particle, up to this much each way
        public float Variation { get; set; }
        public float ScaleIncrease { get; set; }
        public float OpacityDecrease { get; set; }
        public float InitialScale { get; set; }

        public Brush Stroke
        {
            set
            {
                for (int i = 0; i < _particles.Length; i++)
                    _particles[i].Stroke = value;
            }
        }

        // While any particle is still visible
        public bool IsActive
        {
            get
            {
                for (int i = 0; i < _particles.Length; i++)
                    if (_particles[i].Visibility == Visibility.Visible)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// count must be above zero, or the modulo in Emit divides by zero.
        /// </summary>
        public TrailParticleEmitter(Body body, int count)
        {
            _body = body;
            _particles = new Ellipse[count];
            _scales = new ScaleTransform[count];
            _positions = new Vector2[count];
            _velocities = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                _scales[i] = new ScaleTransform();
                _particles[i] = new Ellipse();
                // The ScaleTransform centre is at 0,0, so growth spreads right and down from the
                // particle's Canvas position.
                _particles[i].Width = _particles[i].Height = 10;
                _particles[i].StrokeThickness = 2;
                _particles[i].RenderTransform = _scales[i];
                _particles[i].Visibility = Visibility.Collapsed;
            }
        }

        // Where particles start, from the body's centre, turned with the body
        public void SetOffset(Vector2 offset)
        {
            _offset = offset;
        }

        public void AddToCanvas(Canvas c)
        {
            for (int i = 0; i < _particles.Length; i++)
                c.Children.Add(_particles[i]);
        }

        // Emit the next particle, reusing the oldest
        public void Emit()
        {
            if (!ShouldEmit)
                return;
            int i = _next;
            _next = (_next + 1) % _particles.Length;
            float cos = (float)Math.Cos(_body.Rotation), sin = (float)Math.Sin(_body.Rotation);
            // Rotates the offset by the body's angle: an offset of (10, 0) at a rotation of π/2
            // gives (0, 10).
            _positions[i] = new Vector2(_offset.X * cos - _offset.Y * sin, _offset.X * sin + _offset.Y * cos);
            // Without FollowBody the stored position is absolute and fixed at emission; with it,
            // the position stays relative and place adds the body's current position.
            if (!FollowBody)
                _positions[i] = _positions[i] + _body.Position;
            _velocities[i] = Velocity + new Vector2(random(), random());
            _scales[i].ScaleX = _scales[i].ScaleY = InitialScale;
            _particles[i].Opacity = 1;
            _particles[i].Visibility = Visibility.Visible;
            place(i);
        }

        public void Update(TimeSpan elapsed)
        {
            for (int i = 0; i < _particles.Length; i++)
            {
                if (_particles[i].Visibility != Visibility.Visible)
                    continue;
                _positions[i] = _positions[i] + _velocities[i];
                _scales[i].ScaleX = _scales[i].ScaleY = _scales[i].ScaleX + ScaleIncrease;
                // Opacity 1 with OpacityDecrease 0.25 reaches 0 on the fourth Update, and the
                // particle is then hidden.
                _particles[i].Opacity -= OpacityDecrease;
                if (_particles[i].Opacity <= 0)
                    _particles[i].Visibility = Visibility.Collapsed;
                place(i);
            }
        }

        // Hide every particle
        public void Deactivate()
        {
            // _next is left as it is, so emission resumes in the same slot.
            for (int i = 0; i < _particles.Length; i++)
                _particles[i].Visibility = Visibility.Collapsed;
        }

        private void place(int i)
        {
            Vector2 p = FollowBody ? _positions[i] + _body.Position : _positions[i];
            Canvas.SetLeft(_particles[i], p.X);
            Canvas.SetTop(_particles[i], p.Y);
        }

        private float random()
        {
            // NextDouble gives a value in [0, 1), so the result lies in [-Variation, Variation);
            // each call is separate, so the two axes vary independently.
            return (float)(_rand.NextDouble() * 2 - 1) * Variation;
        }
    }
}
