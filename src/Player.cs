using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;

using Sterlingware.Silverlight;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using System.Windows.Shapes;

namespace PolygonFrenzy
{
    // A user controlled shape with the ability to shoot Bullets
    public class Player
    {
        //The ship sprite
        private Part _part;
        //List of bullets for this player
        private Pool<Bullet> _bullets;
        //List of active bullets for this player
        private List<Bullet> _activeBullets = new List<Bullet>();
        /// <summary>
        /// Bullets found dead during the update loop are collected here and removed after it, since
        /// removing from _activeBullets while walking it by index would skip the following bullet.
        /// </summary>
        private List<Bullet> _bulletsToRemove = new List<Bullet>();
        //Store last time fired and thrusted to get wait between these actions
        private DateTime _lastShotTime, _lastThrustTime;
        // Emitter for thrust particles
        private TrailParticleEmitter _emitter;
        // Media element for playing the thrust sound
        private MediaElement _media;
        // Store freeze state variables
        private bool _isFrozen;
        private DateTime _freezeStartTime;
        // Visual to show player is frozen
        private Rectangle _freezeRect;
        // Flag to indicate if game over should occur
        private bool _isGameOver;
        // Flag to indicate if player used power this frame
        private bool _usedPower;
        // Flag to indicate if power is to be recharged
        private bool _isOutOfPower;
        /// <summary>
        /// Start of the thrust lockout that follows an empty power bar; it lasts _rechargeWaitTime.
        /// </summary>
        private DateTime _outOfPowerTime;
        // Time settings for various events
        private TimeSpan _shotWaitTime = TimeSpan.FromMilliseconds(500),
            _thrustWaitTime = TimeSpan.FromMilliseconds(30),
            _freezeWaitTime = TimeSpan.FromSeconds(4),
        _rechargeWaitTime = TimeSpan.FromSeconds(1);
        private PhysicsSimulator _physics;
        private Canvas _canvas;
        /// <summary>
        /// Thrust impulse, overwritten on every thrusting call.
        /// </summary>
        private Vector2 _impulse = new Vector2();
        public bool CanShoot
        {
            // Allows one shot per 500 ms. _lastShotTime starts at the default DateTime, so the
            // first shot is never blocked.
            get { return DateTime.Now - _lastShotTime > _shotWaitTime; }
        }
        public bool CanThrust
        {
            get { return DateTime.Now - _lastThrustTime > _thrustWaitTime; }
        }
        // The player sprite/part
        public Part Sprite
        {
            get { return _part; }
        }
        //Event for game over
        public event EventHandler GameOver;
        // Property to store amount of freeze player used
        public int FreezeCount { get; set; }
        // Property to store amount of times player is dead
        public int DeadCount { get; set; }
        // Property to store amount of bullets fired
        public int ShotCount { get; set; }

        public Player(Canvas c, PhysicsSimulator s)
        {
            // Store values passed in by constructor into local private fields
            _canvas = c;
            _physics = s;

            //Create the geometry for the ship
            Vertices v = new Vertices();
            // The nose is at (0, 30), so at rotation 0 the ship points along +Y. Shooting and
            // thrust therefore add PI/2 to the body rotation to get the forward angle.
            v.Add(new Vector2(0, 30));
            v.Add(new Vector2(10, 0));
            v.Add(new Vector2(-10, 0));
            v.SubDivideEdges(1);
            //Load the ship from part generator
            _part = new Part("tool", v, 10, 0.1f, s);
            //Set position 
            _part.Body.Position = new Vector2(240, 200);
            //Add drag to body
            _part.Body.IsQuadraticDragEnabled = true;
            // Drag slows the ship and stops its spin when no input is given. The rotational drag
            // works against the angular impulse of 100 applied for each turning call.
            _part.Body.QuadraticDragCoefficient = 10f;
            _part.Body.RotationalDragCoefficient = 1000f;
            //register collision
            _part.Geom.OnCollision += onCollision;
            // Lets the bullets' collision handler recognise the ship
            _part.Geom.Tag = this;

            //Create the bullets
            _bullets = new Pool<Bullet>(15);
            //Create freeze indicator rectangle
            _freezeRect = new Rectangle();
            _freezeRect.HorizontalAlignment = HorizontalAlignment.Stretch;
            _freezeRect.VerticalAlignment = VerticalAlignment.Stretch;
            // A negative margin makes the freeze rectangle reach 10 units past the ship on every
            // side.
            _freezeRect.Margin = new Thickness(-10);
            _freezeRect.Stroke = new SolidColorBrush(Color.FromArgb(255, 0, 200, 255));
            _freezeRect.Fill = new SolidColorBrush(Color.FromArgb(100, 0, 200, 255));
            _freezeRect.StrokeThickness = 3;
            _freezeRect.StrokeLineJoin = PenLineJoin.Round;
            _freezeRect.StrokeEndLineCap = PenLineCap.Round;
            _freezeRect.Visibility = Visibility.Collapsed;
            _part.AddContent(_freezeRect);

            //Initialize particle emitter
            _emitter = new TrailParticleEmitter(_part.Body, 20);
            _emitter.FollowBody = false;
            _emitter.AddToCanvas(_canvas);
            _emitter.Variation = 1.5f;
            // Offsets the thrust trail away from the nose, towards the rear of the ship.
            _emitter.SetOffset(new Vector2(0, -20));
            _emitter.ScaleIncrease = 0.05f;
            _emitter.OpacityDecrease = 0.04f;
            _emitter.InitialScale = 0.1f;
            _emitter.ShouldEmit = true;
            _emitter.Stroke = new SolidColorBrush(Colors.White);

            // Initialize media element for the thrust sound
            _media = new MediaElement();
            // The thrust sound is started and stopped by HandleKeyPress only.
            _media.AutoPlay = false;
            _media.Source = new Uri("/Content/Sounds/s1.mp3", UriKind.Relative);
            _canvas.Children.Add(_media);
        }
        /// <summary>
        /// The ship's own bullets count too, so a bullet bouncing back into the ship also ends the
        /// game. Returning true keeps the contact, so the ship still bounces physically.
        /// </summary>
        private bool onCollision(Geom g1, Geom g2, ContactList contactList)
        {
            // Collide with polygons or bullets will trigger game over
            if (g2.Tag is Sterlingware.Silverlight.Polygon || g2.Tag is Bullet)
                if (!Game.IsComplete)
                    BeginGameOver();
            return true;
        }

        /// <summary>
        /// The GameOver event is raised only after the shrink animation ends, not at the moment of
        /// the collision.
        /// </summary>
        private void onDestroyAnimationComplete(object sender, EventArgs e)
        {
            onGameOver();
        }

        // Raise the game over event
        private void onGameOver()
        {
            if (GameOver != null)
                GameOver(this, null);
        }

        // Fire a bullet of the given color
        public void Shoot(int colorIndex)
        {
            // Has enough time passed since the last shot?
            if (!CanShoot)
                return;
            // Get the position in front of the ship
            Vector2 pos = new Vector2();
            // The spawn point lies 30 units along the nose direction. At position (240, 200) and
            // rotation 0, r = PI/2 and the bullet starts at (240, 230).
            Vector2 pinit = _part.Body.Position;
            float r = _part.Body.Rotation + (float)(Math.PI / 2.0);
            pos.X = pinit.X + 30f * (float)Math.Cos(r);
            pos.Y = pinit.Y + 30f * (float)Math.Sin(r);
            // Get a bullet object from the pool
            Bullet b = _bullets.Fetch();
            // Initialize the bullet as needed
            if (!b.IsInitialized)
            {
                b.Init(pos, _physics, this);
                b.AddToCanvas(_canvas);
            }
            // set properties and fire
            b.Activate();
            b.Fill = Game.GetBrush(colorIndex);
            b.ColorIndex = colorIndex;
            b.Position = pos;
            b.Rotation = r;
            // pos is reused as the impulse: 200 along the same angle, e.g. (0, 200) at rotation 0.
            pos.X = 200f * (float)Math.Cos(r);
            pos.Y = 200f * (float)Math.Sin(r);
            b.Body.ApplyImpulse(pos);
            // Store it in the active bullets list
            _activeBullets.Add(b);
            // set last shot time
            ShotCount++;
            _lastShotTime = DateTime.Now;
        }
        public void Freeze()
        {
            // Shouldnt freeze when game overing
            if (_isGameOver)
                return;
            // Set fields and visuals properly
            _isFrozen = true;
            // Calling Freeze again while frozen restarts the 4 second period and counts again.
            _freezeStartTime = DateTime.Now;
            _freezeRect.Visibility = Visibility.Visible;
            Game.FreezeTimeText.Visibility = Visibility.Visible;
            // Frozen count update
            FreezeCount++;
        }
        public void UnFreeze()
        {
            // reset frozen visuals
            _isFrozen = false;
            _freezeRect.Visibility = Visibility.Collapsed;
            Game.FreezeTimeText.Visibility = Visibility.Collapsed;
        }
        // Method called to begin game over
        public void BeginGameOver()
        {
            // Collisions keep firing while the ship spins out. This guard keeps DeadCount and the
            // animations to one per game over.
            if (_isGameOver)
                return; // don't change anything already game over
            _isGameOver = true;
            Game.IsGameOver = true;
            // Inc dead count
            DeadCount++;
            // animate the destroy of this player
            float from = _part.Body.Rotation;
            // Adding 6π gives three full turns while the ship shrinks to nothing.
            float to = from + (float)(6 * Math.PI);
            Animator.Animate(_part.RotateTransform, new PropertyPath("(RotateTransform.Angle)"), MathHelper.ToDegrees(from),
                MathHelper.ToDegrees(to), 2, 0, false);
            Storyboard stb = Animator.Animate(_part.ScaleTransform, new PropertyPath("(ScaleTransform.ScaleX)"), 1, 0, 2, 0, false);
            // Only the ScaleX storyboard raises game over. The other two are started with the same
            // timing.
            stb.Completed += onDestroyAnimationComplete;
            Animator.Animate(_part.ScaleTransform, new PropertyPath("(ScaleTransform.ScaleY)"), 1, 0, 2, 0, false);
        }
        // Set player for a new game
        public void Reset()
        {
            // Reset body positions
            _part.Body.ResetDynamics();
            // ResetDynamics runs first, so no velocity from the last game carries over into the
            // new position.
            _part.Body.Position = new Vector2(240, 200);
            _part.Body.Rotation = 0;
            // Clear active bullets
            for (int i = 0; i < _activeBullets.Count; i++)
            {
                // Each bullet is hidden, has its trail stopped and is returned to the pool before
                // the list is cleared.
                _activeBullets[i].BeginDeactivate();
                _activeBullets[i].Deactivate();
                _bullets.Insert(_activeBullets[i]);
            }
            _activeBullets.Clear();
            // No longer game over
            _isGameOver = false;
            // reset power variables
            _isOutOfPower = false;
            // UNfreeze player
            if (_isFrozen)
                UnFreeze();
            // Reset power bar visual
            Game.PowerBarRect.Width = 150;
            // Reset player
            _part.ScaleTransform.ScaleX = 1;
            // Undoes the shrink to zero from the game over animation.
            _part.ScaleTransform.ScaleY = 1;
        }
        // Check if we need to stop any sounds
        public void ClearSound()
        {
            // Stop the thrust sound if it is playing
            if (_media.CurrentState == MediaElementState.Playing)
                _media.Stop();
        }
        // Clear the bullet pool
        public void Delete()
        {
            _bullets.Clear();
        }
        // Update this player
        public void Update(TimeSpan elapsed)
        {
            // Update emitter
            _emitter.Update(elapsed);
            // Update all active bullets
            for (int i = 0; i < _activeBullets.Count; i++)
            {
                // Bullets keep updating during game over, since the early return comes after this
                // loop.
                _activeBullets[i].Update(elapsed);
                // Remove any dead bullets
                if (!_activeBullets[i].IsActive)
                {
                    _activeBullets[i].Deactivate();
                    _bulletsToRemove.Add(_activeBullets[i]);
                }
            }
            // loop and remove the removed bullets
            for (int i = 0; i < _bulletsToRemove.Count; i++)
            {
                _activeBullets.Remove(_bulletsToRemove[i]);
                _bullets.Insert(_bulletsToRemove[i]);
            }
            // Clear all the removed bullets
            _bulletsToRemove.Clear();

            // Dont need to update Player stuff
            if (_isGameOver)
                return;

            _part.Update();

            // Handle freeze
            if (_isFrozen)
            {
                // Update freeze time left
                TimeSpan left = _freezeWaitTime - (DateTime.Now - _freezeStartTime);
                // left.Seconds drops the fraction, so the 4 second freeze counts down 3, 2, 1, 0.
                _isFrozen = ((DateTime.Now - _freezeStartTime) < _freezeWaitTime);
                if (!_isFrozen)
                    UnFreeze();
                else
                    Game.FreezeTimeText.Text = "Frozen... " + left.Seconds.ToString();
            }

            // handle the poor power bar
            if (!_usedPower && Game.PowerBarRect.Width < 150)
                Game.PowerBarRect.Width += 1;
            else // recharging faster than uses
                _usedPower = false;
            // The bar refills by 1 per update only when no thrust was used since the last update.
            // Thrust takes 0.5 per call, so a full bar of 150 lasts about 300 thrusting calls. The
            // lockout clears 1 second after power ran out.
            if (_isOutOfPower)
                _isOutOfPower = (DateTime.Now - _outOfPowerTime) < _rechargeWaitTime;
        }

        // Handle key presses for player
        public void HandleKeyPress()
        {
            // While frozen or in game over, no input is taken and the thrust sound is stopped.
            if (_isFrozen || _isGameOver)
            {
                if (_media.CurrentState == MediaElementState.Playing)
                    _media.Stop();
                return;
            }
            // thrust with W or up
            if (MainPage.KeyHandler.IsKeyPressed(Key.W) || MainPage.KeyHandler.IsKeyPressed(Key.Up))
            {
                // Returning here also skips rotation and shooting while thrust is held during the
                // lockout.
                if (_isOutOfPower)
                    return;
                // An empty bar starts the lockout. The bar itself keeps refilling in Update.
                if (Game.PowerBarRect.Width < .5)
                {
                    _isOutOfPower = true;
                    _outOfPowerTime = DateTime.Now;
                    if (_media.CurrentState == MediaElementState.Playing)
                        _media.Stop();
                    return;
                }
                // Components of roation
                float r = _part.Body.Rotation + (float)(Math.PI / 2.0);
                _impulse.X = 30f * (float)Math.Cos(r);
                _impulse.Y = 30f * (float)Math.Sin(r);
                _part.Body.ApplyImpulse(_impulse);
                // Play thruster sound
                if (MainPage.IsAudioEnabled && (_media.CurrentState != MediaElementState.Playing))
                    _media.Play();
                // emit some particles
                if (CanThrust)
                {
                    // Particles drift against the ship's motion at 1/50 of its speed. CanThrust
                    // limits emits to one per 30 ms.
                    _emitter.Velocity = -_part.Body.LinearVelocity / 50;
                    _emitter.Emit();
                    _lastThrustTime = DateTime.Now;
                }
                // Thrusting takes 0.5 from the bar on each call and blocks the next recharge step.
                Game.PowerBarRect.Width -= .5;
                _usedPower = true;
            }
            else // thruster not in operation, stop rocket sound if playing
                if (_media.CurrentState == MediaElementState.Playing)
                    _media.Stop();

            // rotate ccw with left, cw with right
            if (MainPage.KeyHandler.IsKeyPressed(Key.Left))
            {
                // Left wins when both turn keys are held.
                _part.Body.ApplyAngularImpulse(-100);
            }
            else if (MainPage.KeyHandler.IsKeyPressed(Key.Right))
            {
                _part.Body.ApplyAngularImpulse(100);
            }

            // fire bullets with A, S or D, one color each
            if (MainPage.KeyHandler.IsKeyPressed(Key.A))
            {
                // Only one colour fires per call, A before S before D. The 500 ms wait in Shoot
                // applies across all colours.
                Shoot(0);
            }
            else if (MainPage.KeyHandler.IsKeyPressed(Key.S))
            {
                Shoot(1);
            }
            else if (MainPage.KeyHandler.IsKeyPressed(Key.D))
            {
                Shoot(2);
            }
        }
    }

    public class Highscore
    {
        public int N { get; set; }
        public string Player { get; set; }
        public int Score { get; set; }
        public int Level { get; set; }
        public int Died { get; set; }
        public int Frozen { get; set; }
        public String Time { get; set; }
    }
}
