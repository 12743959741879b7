using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Sterlingware.Silverlight;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;

namespace PolygonFrenzy
{
    /// <summary>
    /// Pooled projectile. Init runs once per instance, then Activate, BeginDeactivate and
    /// Deactivate repeat on every reuse.
    /// </summary>
    public class Bullet
    {
        // Bullets are parts
        private Part _part;
        // How long a bullet has been active
        private TimeSpan _activeTime;
        // Lifetime of the bullet
        public static TimeSpan LifeTime = TimeSpan.FromSeconds(10);
        // when does bullet begin to fade?
        public static TimeSpan FadeTime = TimeSpan.FromSeconds(9);
        // emitter for trail particles
        public TrailParticleEmitter _emitter;
        // last time an emit from the bullet occured
        private DateTime _lastEmitTime;
        // how often to emit 
        private TimeSpan _emitWaitTime = TimeSpan.FromMilliseconds(30);
        // Shape of the bullet
        private Ellipse _shape;
        // Flags to indicate states
        private bool _isFading;
        // Which player the bullet belongs to
        private Player _player;

        // Some properties to return important fields
        public Vector2 Position
        {
            get { return _part.Body.Position; }
            set { _part.Body.Position = value; }
        }
        public float Rotation
        {
            get { return _part.Body.Rotation; }
            set { _part.Body.Rotation = value; }
        }
        public Body Body
        {
            get { return _part.Body; }
        }
        public Geom Geom
        {
            get { return _part.Geom; }
        }
        public bool IsActive
        {
            // Stays active past LifeTime until the trail emitter has finished, so the bullet
            // returns to the pool only after its trail fades.
            get { return ((_activeTime < LifeTime) || (_emitter.IsActive)); }
        }
        public bool IsInitialized
        {
            get { return (_part != null); }
        }
        // Is it time to emit some more?
        public bool CanEmit
        {
            get { return DateTime.Now - _lastEmitTime > _emitWaitTime; }
        }
        public SolidColorBrush Fill
        {
            set
            {
                // Before Init there is no shape or emitter, so setting Fill does nothing.
                if (_shape != null)
                {
                    _shape.Fill = value;
                    _emitter.Stroke = value;
                }
            }
        }
        public int ColorIndex { get; set; }

        // Initialize a UNIT BULLET CIRCLE
        public void Init(Vector2 p, PhysicsSimulator s, Player player)
        {
            _player = player;
            _part = new Part("bullet", 5, 7.5f, 1, 1, s);
            _shape = new Ellipse();
            _shape.Width = _shape.Height = 15;
            _shape.HorizontalAlignment = HorizontalAlignment.Left;
            _shape.VerticalAlignment = VerticalAlignment.Top;
            _shape.StrokeThickness = 0;
            _part.SetContent(_shape);
            Body.IsStatic = false;
            Body.IgnoreGravity = true;
            // Infinite moment of inertia keeps the bullet from spinning on contact.
            Body.MomentOfInertia = float.MaxValue;
            Geom.FrictionCoefficient = 0.00001f;
            Geom.RestitutionCoefficient = 0.7f;
            // Lets collision handlers such as the player's recognise this geom as a Bullet.
            Geom.Tag = this;
            Body.Position = p;
            Geom.OnCollision += onCollision;

            // Trail particle emitter for bullet
            _emitter = new TrailParticleEmitter(Body, 20);
            _emitter.FollowBody = false;
            _emitter.Variation = 1.7f;
            _emitter.ScaleIncrease = 0.02f;
            _emitter.OpacityDecrease = 0.01f;
            _emitter.InitialScale = 0.35f;
            _emitter.ShouldEmit = true;
        }
        private bool onCollision(Geom g1, Geom g2, ContactList contactList)
        {
            // Returning false once spent means an expired bullet no longer pushes anything.
            if (_activeTime >= LifeTime) // no need to check
                return false;
            // if hit a polygon, check if it is the right one, destroy it
            // if wrong, age the bullet
            if (g2.Tag is Sterlingware.Silverlight.Polygon)
            {
                Sterlingware.Silverlight.Polygon p = (Sterlingware.Silverlight.Polygon)g2.Tag;
                if (ColorIndex == p.ColorIndex)
                {
                    // Right polygon, Destroy it
                    if (!p.IsDestroyed)
                        p.OnDestroyed();

                    BeginDeactivate();
                }
                else // wrong polygon, age the bullet
                {
                    p.OnMishit();
                    // Seconds is the whole-seconds part, so this is a third of LifeTime only while
                    // it stays under a minute. With 10 s, each wrong hit adds about 3.33 s, so
                    // three wrong hits bring the bullet to the end of its life.
                    _activeTime += TimeSpan.FromSeconds(LifeTime.Seconds / 3.0);
                }
            }
            else if (g2.Tag is Player) // hit the player, deactivate
            {
                BeginDeactivate();
            }
            return true;
        }

        // Add to canvas
        public void AddToCanvas(Canvas c)
        {
            c.Children.Add(_part);
            _emitter.AddToCanvas(c);
            _part.Update();
        }

        // Make this bullet active
        public void Activate()
        {
            // ResetDynamics clears the velocity from the last use. Player applies the new impulse
            // afterwards.
            _part.Geom.CollisionEnabled = true;
            // Set properties
            _activeTime = TimeSpan.Zero;
            _part.Body.ResetDynamics();
            _isFading = false;
            _part.Opacity = 1;
            _part.Visibility = Visibility.Visible;
            _emitter.ShouldEmit = true;
        }
        // Setup to be deactivated next update
        public void BeginDeactivate()
        {
            _part.Geom.CollisionEnabled = false;
            _part.Visibility = Visibility.Collapsed;
            // Setting the age to LifeTime makes collisions ignored and leaves IsActive to the
            // emitter alone.
            _activeTime = LifeTime;
            _emitter.ShouldEmit = false;
        }
        // Deactivating actually deactivates emitter
        public void Deactivate()
        {
            _emitter.Deactivate();
        }

        // Initializes a fade effect
        public void BeginFade()
        {
            if (_isFading)
                return;
            // Fades over 1 second, the gap between FadeTime and LifeTime.
            Animator.Animate(_part, new PropertyPath("(UserControl.Opacity)"), 1, 0, 1, 0, false);
            _isFading = true;
        }
        // Update the bullet
        public void Update(TimeSpan elapsed)
        {
            if (IsActive)
            {
                _activeTime += elapsed;
                // handle active time effects
                if (_activeTime >= LifeTime)
                    BeginDeactivate();
                else if (_activeTime >= FadeTime)
                    BeginFade();
                // emit trail particles for rocket effect
                if (CanEmit)
                {
                    _emitter.Emit();
                    _emitter.Velocity = -_part.Body.LinearVelocity / 100;
                    _lastEmitTime = DateTime.Now;
                }
                // if emitter is deactivated, done!
                if (!_emitter.IsActive)
                    Deactivate();
            }

            // update stuff
            _emitter.Update(elapsed);
            // Emitter and part keep updating after the bullet expires, so the remaining trail
            // particles still move and fade.
            _part.Update();
        }
    }
}
