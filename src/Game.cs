/*
 * Runs one level of a polygon-breaking game: a zero-gravity Farseer simulator holds a player,
 * randomly shaped polygons and a boundary, all drawn on a Silverlight canvas. Load must run once
 * first, because it creates the simulator; LoadPlayer, NewLevel, LoadNext and Reset then build on
 * it. Each frame, Update checks the combo and completion state, steps physics in fixed 1 ms
 * slices, syncs polygons and player, and advances the play clock. Polygon events feed shared
 * counters: Destroyed bumps the destroyed and combo counts, while Mishit freezes the player.
 * Static fields expose the game-over and completion flags and UI elements to other code.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Dynamics;
using Sterlingware.Silverlight;
using Polygon = Sterlingware.Silverlight.Polygon;

namespace PolygonFrenzy
{
    public class Game
    {
        /// <summary>
        /// Hosts the polygons, the player sprite and the debug overlay canvas.
        /// </summary>
        private Canvas _canvas;
        private Canvas _debugCanvas;
        private MainPage _page;
        /// <summary>
        /// Every polygon of the current level, destroyed or not; completion compares its Count with
        /// _numDestPolygons.
        /// </summary>
        private List<Polygon> _polygons = new List<Polygon>();
        private Random _rand = new Random();
        /// <summary>
        /// Also the polygon count: with animate set, NewLevel stores numPolygons here, and LoadNext
        /// builds the level with ++_levelIndex polygons, so level N has N polygons.
        /// </summary>
        private int _levelIndex = 0;
        private PhysicsSimulator _physics;
        /// <summary>
        /// Leftover seconds, up to 1 ms, that were too short for a physics step and carry into the
        /// next Update.
        /// </summary>
        private double _remainingTime;
        private Player _player;
        private Boundary _bounds;
        private int _numDestPolygons = 0;
        /// <summary>
        /// Destructions since the last commentary; the chain ends once _comboTimeout passes with no
        /// further destruction.
        /// </summary>
        private int _comboChain = 0;
        private DateTime _lastDestTime = DateTime.Now;
        private TimeSpan _comboTimeout = TimeSpan.FromSeconds(1.0);
        /// <summary>
        /// Reused placement buffer, rewritten for each polygon in NewLevel.
        /// </summary>
        private Vector2 _position = new Vector2();
        /// <summary>
        /// Base polygon radius; getRadius adds 0 to 10 on top.
        /// </summary>
        private float _radius = 15.0f;
        /// <summary>
        /// Keeps DoLevelComplete to one call per level; NewLevel clears it.
        /// </summary>
        private bool _pageNotified = false;

		/// <summary>
		/// Assigned from the page in Load, so they are null until then.
		/// </summary>
		public static TextBlock FreezeTimeText;
		public static TextBlock PlayTimeText;
		public static Rectangle PowerBarRect;
		/// <summary>
		/// While set, destructions are ignored; NewLevel clears it.
		/// </summary>
		public static bool IsGameOver = false;
		public static bool IsComplete = false;

		private bool _drawDebug = false;
		private TimeSpan _playTime = new TimeSpan();
		/// <summary>
		/// Snapshot of the play time, taken in LoadNext and Clear and exposed as TimeTaken.
		/// </summary>
		private TimeSpan _timeToReach = new TimeSpan();
		
		public int Level
		{
			get
			{
				return _levelIndex;
			}
		}
		
		/// <summary>
		/// The counters report 0 until LoadPlayer has created a player.
		/// </summary>
		public int FreezeCount
		{
			get
			{
				if (_player == null)
				{
					return 0;
				}

				return _player.FreezeCount;
			}
		}

		public int DeadCount
		{
			get
			{
				if (_player == null)
				{
					return 0;
				}

				return _player.DeadCount;
			}
		}

		public int ShotCount
		{
			get
			{
				if (_player == null)
				{
					return 0;
				}

				return _player.ShotCount;
			}
		}

		public TimeSpan TimeTaken
		{
			get
			{
				return _timeToReach;
			}
		}

        /// <summary>
        /// Stores references only; Load must be called before any other method.
        /// </summary>
        public Game(Canvas canvas, MainPage page)
        {
            _canvas = canvas;
            _page = page;
        }

        // DEBUGGING
        private void onKeyUp(object sender, KeyEventArgs e)
        {
            // Key 1 toggles the overlay. Turning it off clears the overlay, because DrawVertices
            // is no longer called to redraw it.
            if (e.Key == Key.D1)
            {
                _drawDebug = !_drawDebug;
                if (!_drawDebug)
                {
                    _debugCanvas.Children.Clear();
                }
            }
        }

        private void onPolygonDestroyed(object sender, EventArgs e)
        {
            if (IsGameOver)
            {
                return;
            }

            _numDestPolygons++;
            _comboChain++;
            _lastDestTime = DateTime.Now;
        }

        /// <summary>
        /// Assumes a player exists; _player is used without a null check.
        /// </summary>
        private void onPolygonMishit(object sender, EventArgs e)
        {
            _player.Freeze();
        }

        private void onGameOver(object sender, EventArgs e)
        {
            _page.DoGameOver();
        }
            
        
        public void Load()
        {
			FreezeTimeText = _page.tbFreezeTime;
			PlayTimeText = _page.tbPlayTime;
			PowerBarRect = _page.rPowerBar;

            _debugCanvas = new Canvas();
            _debugCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            _debugCanvas.VerticalAlignment = VerticalAlignment.Stretch;
            _debugCanvas.Margin = new Thickness(0.0);

            _canvas.Children.Add(_debugCanvas);
            _page.KeyUp += onKeyUp;

            // Zero gravity, with contact resolution and detection each capped at 5.
            // MaxContactsToDetect is static, so the cap applies to the whole class, not just this
            // instance.
            _physics = new PhysicsSimulator(Vector2.Zero);
            _physics.MaxContactsToResolve = 5;
            _physics.FrictionType = FrictionType.Minimum;
            PhysicsSimulator.MaxContactsToDetect = 5;
        }

		public void LoadPlayer()
		{
			// A replaced player's body, geometry and sprite are pulled from the simulator and
			// canvas before the new one is added.
			if (_player != null)
			{
				_physics.Remove(_player.Sprite.Body);
				_physics.Remove(_player.Sprite.Geom);
				_canvas.Children.Remove(_player.Sprite);
			}

			_player = new Player(_canvas, _physics);
			_player.GameOver += new EventHandler(onGameOver);
			_canvas.Children.Add(_player.Sprite);

			_player.Update(TimeSpan.Zero);
		}

        public void NewLevel(int numPolygons, bool animate)
        {
			// free memory from old level
			deletePolygons();

            // Fewer than 10 polygons gives radii in [25,35); more gives radii in [15,25).
            _radius = numPolygons < 10 ? 25 : 15;

            for (int i = 0; i < numPolygons; i++)
            {
                Polygon p = getRandomPolygon();

                // Six columns, 70 apart from x=35. The first 12 polygons fill rows at y=25 and
                // y=95, and the rest start at y=305. For example, i=7 goes to (105,95) and i=13
                // goes to (105,305).
                if (i < 12)
                {
                    _position.X = 35 + (i % 6) * 70;
                    _position.Y = 25 + (i / 6) * 70;
                }
                else
                {
                    _position.X = 35 + (i % 6) * 70;
                    _position.Y = 305 + ((i - 12) / 6) * 70;
                }

                // The position is set and Update called before the polygon joins the canvas, so it
                // first appears in place.
                p.Body.Position = _position;
                p.Update();

                addPolygon(p);

                // The top rows are pushed upward and the rows below downward, away from the ship.
                if (i < 12)
                {
                    p.Body.ApplyImpulse(getUpwardImpulse());
                }
                else
                {
                    p.Body.ApplyImpulse(getDownwardImpulse());
                }

                p.Body.ApplyAngularImpulse(getAngularImpulse());
            }

            _pageNotified = false;
            Game.IsComplete = false;
            Game.IsGameOver = false;
            _numDestPolygons = 0;

            // Without animate, the level index is left unchanged and no begin animation runs.
            if (animate)
            {
                _levelIndex = numPolygons;
                _page.DoLevelBegin(_levelIndex);
            }

            // recreate boundary, the last level's walls taken out first
            if (_bounds != null) _bounds.Remove(_physics);
            _bounds = new Boundary(new Vector2(680, 600), new Vector2(240, 200), 100.0f, _physics);
        }

        public void LoadNext()
        {
			// The player is reset before the next level is built. _timeToReach is captured after
			// NewLevel, using the clock as it stood at that point.
			_player.Reset();
			_player.Update(TimeSpan.Zero);

            NewLevel(++_levelIndex, true);

			_timeToReach = _playTime;
        }

        /// <summary>
        /// Rebuilds the current level with the same polygon count.
        /// </summary>
        public void Reset()
        {
			_player.Reset();
			_player.Update(TimeSpan.Zero);

            NewLevel(_levelIndex, true);
        }

		/// <summary>
		/// Requires a loaded player, since deletePlayer dereferences _player. deletePlayer empties
		/// the whole simulator and canvas, so deletePolygons here mostly empties the list. The
		/// clock then shows 0:0:0:0.
		/// </summary>
		public void Clear()
		{
			deletePlayer();
			deletePolygons();

			_timeToReach = _playTime;
			_playTime = TimeSpan.Zero;

			updatePlayClock();
		}

		public void ClearSounds()
		{
			if (_player != null)
			{
				_player.ClearSound();
			}
		}

		private void addPolygon(Polygon p)
        {
            // These handlers are how destruction counts and mishits reach the game state.
            p.Mishit += new EventHandler(onPolygonMishit);
            p.Destroyed += new EventHandler(onPolygonDestroyed);

            _polygons.Add(p);
            _canvas.Children.Add(p);
        }

        private Polygon getRandomPolygon()
        {
            // use reference to physics so polygon can calculate vertices
            Polygon p = new Polygon(getNumSides(), getRadius(), getMass(), 0.5f, _physics);

            p.ColorIndex = getColorIndex();

            p.Stroke = GetBrush(p.ColorIndex);

            return p;
        }

        private int getColorIndex()
        {
            // Next(12)/4 maps 0–3 to 0, 4–7 to 1 and 8–11 to 2, giving equal odds for the three
            // colours GetBrush defines.
            return _rand.Next(12) / 4;
        }

        private float getRadius()
        {
            return (float)(_radius + _rand.NextDouble() * 10.0);
        }

        private int getNumSides()
        {
            // Between 3 and 6 sides.
            return 3 + _rand.Next(4);
        }

        private float getMass()
        {
            // Mass in [10,15).
            return (float)(10.0 + _rand.NextDouble() * 5.0);
        }

        private Vector2 getPosition()
        {
            // X in [80,400) and Y in [80,320).
            return new Vector2(80 + (float)(_rand.NextDouble() * 320), 80 + (float)(_rand.NextDouble() * 240));
        }

        private Vector2 getImpulse()
        {
            // Each component lies in [-1500,1500).
            return new Vector2(-1500 + (float)(_rand.NextDouble() * 3000.0), -1500 + (float)(_rand.NextDouble() * 3000.0));
        }

        private Vector2 getDownwardImpulse()
        {
            // Y = 1500 - r*1500 with r in [0,1), so Y lies in (0,1500], downward on a canvas whose
            // y grows down.
            return new Vector2(-1500 + (float)(_rand.NextDouble() * 3000.0), 1500 + (float)(_rand.NextDouble() * -1500.0));
        }

        private Vector2 getUpwardImpulse()
        {
            // Y lies in [-1500,0), which is upward.
            return new Vector2(-1500 + (float)(_rand.NextDouble() * 3000.0), -1500 + (float)(_rand.NextDouble() * 1500.0));
        }

        private float getAngularImpulse()
        {
            // In [-750,750), so spin goes either way.
            return (float)(-750 + (_rand.NextDouble() * 1500.0));
        }

        private void deletePolygons()
        {
			// Remove bodies from physics system and sprites from canvas
			for (int i = 0; i < _polygons.Count; i++)
			{
				_physics.Remove(_polygons[i].Body);
				_physics.Remove(_polygons[i].Geom);
				_canvas.Children.Remove(_polygons[i]);
			}

			// Remove objects from our polygons list
            _polygons.Clear();

			// Forces a collection right after the level's objects are released.
			GC.Collect();
        }

		private void deletePlayer()
		{
			_player.Delete();
			// This empties the whole simulator and canvas, not just the player; the debug canvas
			// added in Load goes back on.
			_physics.Clear();
			_canvas.Children.Clear();
			_canvas.Children.Add(_debugCanvas);

			GC.Collect();
		}

		/// <summary>
		/// Fields are not zero-padded; 1 min 5 s 30 ms shows as "0:1:5:30".
		/// </summary>
		private void updatePlayClock()
		{
			PlayTimeText.Text = _playTime.Hours.ToString() + ":" + 
				_playTime.Minutes.ToString() + ":" + 
				_playTime.Seconds.ToString() + ":" +
				_playTime.Milliseconds.ToString();
		}

        private void handleKeyboard()
        {
			if (_player != null)
			{
				_player.HandleKeyPress();
			}
        }

        public void Update(TimeSpan elapsed)
        {
			// The early return also skips the clock, so paused time is neither simulated nor
			// counted.
			if (_page.IsPaused)
			{
				// no updates during pause
				return;
			}

            // The frame time plus whatever was left over from the last frame.
            double deltaSeconds = elapsed.TotalSeconds + _remainingTime;

            // check for end of combo chain
            if (_comboChain > 0 && (DateTime.Now - _lastDestTime) >= _comboTimeout)
            {
                _page.DoSkillCommentary(_comboChain);
                _comboChain = 0;
            }

            // check for completion
            if (!_pageNotified && _polygons.Count > 0 && _numDestPolygons == _polygons.Count)
            {
                _page.DoLevelComplete();
                _pageNotified = true;
                Game.IsComplete = true;
            }

            handleKeyboard();

            // Physics advances in fixed 1 ms steps. For example, a 0.0167 s frame plus 0.0004 s
            // carried over gives 0.0171 s, which is 17 steps with about 0.0001 s left for the next
            // frame.
            while (deltaSeconds > 0.001)
            {
                _physics.Update(0.001f);
                deltaSeconds -= 0.001f;
            }
            _remainingTime = deltaSeconds;

            for (int i = 0; i < _polygons.Count; i++)
            {
                _polygons[i].Update();
            }

			if (_player != null)
			{
				_player.Update(elapsed);
			}

			// The play clock runs only while no menu is active.
			if (!_page.IsMenuActive)
			{
				_playTime = _playTime.Add(elapsed);
				updatePlayClock();
			}

            if (_drawDebug)
            {
                Game.DrawVertices(_debugCanvas, _physics);
            }
        }

        /// <summary>
        /// Indices 0–2 give fixed opaque colours; any other index leaves R, G and B at 0, which is
        /// opaque black.
        /// </summary>
        public static SolidColorBrush GetBrush(int index)
        {
            Color c = new Color();
            switch (index)
            {
                case 0: c.R = 255; c.G = 105; c.B = 105; break;
                case 1: c.R = 165; c.G = 255; c.B = 105; break;
                case 2: c.R = 105; c.G = 165; c.B = 255; break;
            }
            c.A = 255;
            return new SolidColorBrush(c);
        }

		/// <summary>
		/// Rebuilds the overlay from scratch on each call. Every geometry is outlined edge by edge
		/// in world coordinates, with a final edge from the last vertex back to the first, and
		/// every body centre is marked with a 3-pixel red dot.
		/// </summary>
		public static void DrawVertices(Canvas debugCanvas, PhysicsSimulator physicsSimulator)
		{
			debugCanvas.Children.Clear();

			int vertexCount = 0;
			int i, j;

			for (i = 0; i < physicsSimulator.GeomList.Count; i++)
			{
				// The count comes from LocalVertices but indexes WorldVertices, so both lists must
				// be the same length.
				vertexCount = physicsSimulator.GeomList[i].LocalVertices.Count;
				for (j = 0; j < vertexCount; j++)
				{
					Line line = new Line();
					line.Fill = new SolidColorBrush(Colors.Transparent);
					line.Stroke = new SolidColorBrush(Colors.Magenta);
					line.StrokeThickness = 1;
					if (j < vertexCount - 1)
					{
						line.X1 = physicsSimulator.GeomList[i].WorldVertices[j].X;
						line.Y1 = physicsSimulator.GeomList[i].WorldVertices[j].Y;
						line.X2 = physicsSimulator.GeomList[i].WorldVertices[j + 1].X;
						line.Y2 = physicsSimulator.GeomList[i].WorldVertices[j + 1].Y;
					}
					else
					{
						line.X1 = physicsSimulator.GeomList[i].WorldVertices[j].X;
						line.Y1 = physicsSimulator.GeomList[i].WorldVertices[j].Y;
						line.X2 = physicsSimulator.GeomList[i].WorldVertices[0].X;
						line.Y2 = physicsSimulator.GeomList[i].WorldVertices[0].Y;
					}
					debugCanvas.Children.Add(line);
				}
			}
			foreach (Body body in physicsSimulator.BodyList)
			{
				Ellipse el = new Ellipse();
				el.Width = 3;
				el.Height = 3;
				el.Fill = new SolidColorBrush(Colors.Red);

				Canvas.SetLeft(el, body.Position.X - el.Width / 2);
				Canvas.SetTop(el, body.Position.Y - el.Height / 2);

				debugCanvas.Children.Add(el);

			}
		}
    }
}
