using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using Sterlingware.Silverlight;
using Xunit;
using Polygon = Sterlingware.Silverlight.Polygon;

namespace PolygonFrenzy.Tests
{
    public class GameTests
    {
        /// <summary>
        /// Reads the colour from the fill of the Ellipse that is the first child of the Grid held
        /// as the Part's Content; the casts throw if the bullet's visuals are laid out otherwise.
        /// </summary>
        private static Color colorOf(Part bullet)
        {
            return ((SolidColorBrush)((Ellipse)((Grid)bullet.Content).Children[0]).Fill).Color;
        }

        [Fact]
        public void StartShowsThePulsingMenuOverFifteenDriftingPolygons()
        {
            Driver d = new Driver();
            Assert.Equal(Visibility.Visible, d.Page.gdMainMenu.Visibility);
            Assert.Equal("Polygon Frenzy", d.Page.tbTitle.Text);
            Assert.Equal("Click to play", d.Page.tbClickToPlay.Text);
            Assert.Equal(15, d.Polygons.Count);
            // Left plus top per polygon, so a move along either axis changes the array; the later
            // NotEqual needs at least one polygon to have moved.
            double[] before = d.Polygons.Select(p => Canvas.GetLeft(p) + Canvas.GetTop(p)).ToArray();
            // The title fading below 0.9 opacity shows the pulse runs, and the wait also lets
            // frames pass for the polygons to drift.
            Assert.True(d.WaitFor(() => d.Page.tbTitle.Opacity < 0.9, 1500));
            Assert.NotEqual(before, d.Polygons.Select(p => Canvas.GetLeft(p) + Canvas.GetTop(p)).ToArray());
        }

        [Fact]
        public void DemoLaunchesTheTopRowsUpAndTheBottomRowDown()
        {
            Driver d = new Driver();
            // Polygons above y 200 must have negative y velocity and the rest non-negative; one
            // exactly at 200 counts as the bottom row.
            foreach (Polygon p in d.Polygons)
                Assert.Equal(p.Body.Position.Y < 200, p.Body.LinearVelocity.Y < 0);
        }

        [Fact]
        public void PlayGrowsLevelOneInAndStartsTheClock()
        {
            Driver d = new Driver();
            d.Do("click tbClickToPlay");
            // The level text is set at once on the click, before the grow animation runs and
            // before the pause lifts.
            Assert.Equal("Level 1", d.Page.tbLevel.Text);
            Assert.True(d.WaitFor(() => d.Page.tbLevelSTransform.ScaleX > 0.3, 1000));
            Assert.True(d.WaitFor(() => !d.Page.IsPaused, 1500));
            Assert.Equal(Visibility.Collapsed, d.Page.gdMainMenu.Visibility);
            Assert.Single(d.Polygons);
            Assert.Equal(240, Canvas.GetLeft(d.Ship));
            string clock = d.Page.tbPlayTime.Text;
            // The clock text must change within half a second once play has started.
            Assert.True(d.WaitFor(() => d.Page.tbPlayTime.Text != clock, 500));
        }

        [Fact]
        public void ThrustMovesTheShipWithATrailAndSoundWhileThePowerBarDrains()
        {
            Driver d = new Driver();
            d.Play();
            // Pinned in the top-left corner, away from the ship's start at (240, 200), so it
            // cannot touch the ship during the test.
            d.Hold(d.Polygons[0], 60, 60);
            MediaElement sound = d.Page.gameCanvas.Children.OfType<MediaElement>().Single();
            double power = d.Page.rPowerBar.Width;
            d.Do("down W\nwait 400");
            // At rotation 0 the nose faces growing y (as in Aim, where atan2 minus pi/2 gives 0
            // for a point straight below), so 400 ms of thrust must carry the ship past y 201.
            Assert.True(d.Ship.Body.Position.Y > 201);
            Assert.True(d.Page.rPowerBar.Width < power);
            Assert.Contains(d.Page.gameCanvas.Children.OfType<Ellipse>(), e => e.Visibility == Visibility.Visible);
            // The single MediaElement on the canvas is the thrust sound: playing while W is held,
            // stopped within 50 ms of release.
            Assert.Equal(MediaElementState.Playing, sound.CurrentState);
            d.Do("up W\nwait 50");
            Assert.Equal(MediaElementState.Stopped, sound.CurrentState);

            // Left for 300 ms leaves a negative rotation; right for 600 ms must end above that
            // value, whatever its sign.
            d.Do("down Left\nwait 300\nup Left");
            float left = d.Ship.Body.Rotation;
            Assert.True(left < 0);
            d.Do("down Right\nwait 600\nup Right");
            Assert.True(d.Ship.Body.Rotation > left);
        }

        [Fact]
        public void EmptyPowerBarLocksThrustForASecond()
        {
            Driver d = new Driver();
            d.Play();
            d.Hold(d.Polygons[0], 60, 60);
            // Setting the width to 0 by hand empties the power; y must stay exactly 200 through
            // 600 ms of held thrust, then move within a further second.
            d.Page.rPowerBar.Width = 0;
            d.Do("down W\nwait 600");
            Assert.Equal(200, d.Ship.Body.Position.Y);
            Assert.True(d.WaitFor(() => d.Ship.Body.Position.Y > 200, 1000));
        }

        [Fact]
        public void FireKeysShootBulletsOfTheirColours()
        {
            Driver d = new Driver();
            d.Play();
            d.Hold(d.Polygons[0], 60, 60);
            for (int i = 0; i < 3; i++)
            {
                // Fire key i is the i-th letter of ASD; each tap adds one bullet whose colour must
                // equal Game.GetBrush(i).
                d.Shoot(i);
                Assert.Equal(i + 1, d.Bullets.Count);
                Assert.Equal(Game.GetBrush(i).Color, colorOf(d.Bullets.Last()));
                // Half a second between taps clears the fire cooldown, and the count check shows
                // that earlier bullets are still alive.
                d.Plugin.Wait(500);
            }
            Assert.Contains(d.Page.gameCanvas.Children.OfType<Ellipse>(), e => e.Visibility == Visibility.Visible);
        }

        [Fact]
        public void HeldFireKeyShootsOncePerHalfSecond()
        {
            Driver d = new Driver();
            d.Play();
            d.Hold(d.Polygons[0], 60, 60);
            // 350 ms of held A gives exactly one bullet; 400 ms more, 750 in all and past the half
            // second, gives exactly one more.
            d.Do("down A\nwait 350");
            Assert.Single(d.Bullets);
            d.Do("wait 400");
            Assert.Equal(2, d.Bullets.Count);
        }

        [Fact]
        public void BulletExpiresAfterItsLifetimeAndReturnsToThePool()
        {
            // LifeTime and FadeTime are static, so they are shortened to 0.6 s and 0.3 s for speed
            // and restored in finally; this depends on tests not running in parallel, as set by
            // the assembly attribute in Driver.cs.
            TimeSpan life = Bullet.LifeTime, fade = Bullet.FadeTime;
            Bullet.LifeTime = TimeSpan.FromSeconds(0.6);
            Bullet.FadeTime = TimeSpan.FromSeconds(0.3);
            try
            {
                Driver d = new Driver();
                d.Play();
                d.Hold(d.Polygons[0], 60, 60);
                d.Shoot(0);
                Part bullet = d.Bullets.Single();
                // The fade lowers opacity first; then the bullet leaves the visible list and stops
                // colliding.
                Assert.True(d.WaitFor(() => bullet.Opacity < 1, 500));
                Assert.True(d.WaitFor(() => d.Bullets.Count == 0, 500));
                Assert.False(bullet.Geom.CollisionEnabled);
                // Once its trail is gone the next shot takes it from the pool again
                Assert.True(d.WaitFor(() => !((Bullet)bullet.Geom.Tag).IsActive, 3000));
                d.Plugin.Wait(50);
                d.Shoot(1);
                // Same shows the pool hands back the very same Part, even for a shot of another
                // colour.
                Assert.Same(bullet, d.Bullets.Single());
            }
            finally
            {
                Bullet.LifeTime = life;
                Bullet.FadeTime = fade;
            }
        }

        [Fact]
        public void BulletOfThePolygonsColourDestroysItAndTwoQuickKillsMakeACombo()
        {
            Driver d = new Driver();
            d.Play();
            Polygon target = d.Polygons[0];
            // The target is pinned at (240, 320), 120 below the ship's start, and shot straight on
            // with its own colour.
            d.ShootAt(target, 240, 320, target.ColorIndex);
            Assert.True(d.WaitFor(() => target.IsDestroyed, 1000));
            Assert.False(target.Geom.CollisionEnabled);
            // A destroyed polygon stops colliding at once, then fades to opacity 0 before the
            // level-complete text grows in.
            Assert.True(d.WaitFor(() => target.Opacity == 0, 1000));
            Assert.True(d.WaitFor(() => d.Page.tbCompleteSTransform.ScaleX > 0, 3000));

            Assert.True(d.WaitFor(() => d.Page.tbLevel.Text == "Level 2" && !d.Page.IsPaused, 3000));
            // The two level-2 polygons die 500 ms apart, and the skill comment must then show one
            // of the two combo texts.
            d.DestroyBoth();
            Assert.True(d.WaitFor(() => d.Polygons.All(p => p.IsDestroyed), 1000));
            Assert.True(d.WaitFor(() => !string.IsNullOrEmpty(d.Page.tbSkillComment.Text), 1500));
            Assert.Contains(d.Page.tbSkillComment.Text, new[] { "nice double", "sweet combo!" });
        }

        [Fact]
        public void WrongColourFreezesTheShipForFourSeconds()
        {
            Driver d = new Driver();
            d.Play();
            Polygon target = d.Polygons[0];
            // (ColorIndex + 1) % 3 always picks one of the other two colours, for example index 2
            // gives 0.
            d.ShootAt(target, 240, 320, (target.ColorIndex + 1) % 3);
            Assert.True(d.WaitFor(() => d.Page.tbFreezeTime.Text == "Frozen... 3", 1000));
            // Out of the way of the bullet that bounces back
            d.Ship.Body.Position = new Vector2(420, 60);
            // The target is moved clear and must still stand, so the wrong colour did not destroy
            // it.
            d.Hold(target, 60, 340);
            Assert.False(target.IsDestroyed);
            d.Do("down W\nwait 300\nup W");
            // While frozen, 300 ms of thrust must leave the ship exactly at the y of 60 it was
            // placed at.
            Assert.Equal(60, d.Ship.Body.Position.Y);
            Assert.True(d.WaitFor(() => d.Page.tbFreezeTime.Text == "Frozen... 2", 1200));
            // The countdown reaches 2 within 1.2 s and the text collapses within 3.5 s more, about
            // four seconds in all, and the freeze alone must not end the game.
            Assert.True(d.WaitFor(() => d.Page.tbFreezeTime.Visibility == Visibility.Collapsed, 3500));
            Assert.Equal(Visibility.Collapsed, d.Page.gdGameOver.Visibility);
        }

        [Fact]
        public void ThreeWrongHitsEndABullet()
        {
            // A zero-gravity simulator with the collision handler called directly: no page, no
            // frames.
            PhysicsSimulator s = new PhysicsSimulator(Vector2.Zero);
            Polygon polygon = new Polygon(4, 20, 10, 0.5f, s);
            polygon.ColorIndex = 1;
            int mishits = 0;
            polygon.Mishit += delegate { mishits++; };
            Bullet two = new Bullet(), three = new Bullet();
            foreach (Bullet b in new[] { two, three })
            {
                b.Init(Vector2.Zero, s, null);
                b.Activate();
                // Bullet two takes two hits and bullet three takes three. Each hit is accepted
                // with true and raises Mishit, so mishits ends at 2 + 3 = 5.
                for (int i = 0; i < (b == two ? 2 : 3); i++)
                    Assert.True(b.Geom.OnCollision(b.Geom, polygon.Geom, new ContactList()));
                // Update applies the hits: after two the bullet still collides; after three it
                // stops, and a further collision is refused with false.
                b.Update(TimeSpan.FromMilliseconds(1));
            }
            Assert.Equal(5, mishits);
            Assert.True(two.Geom.CollisionEnabled);
            Assert.False(three.Geom.CollisionEnabled);
            Assert.False(three.Geom.OnCollision(three.Geom, polygon.Geom, new ContactList()));
            Assert.False(polygon.IsDestroyed);
        }

        [Fact]
        public void DestroyingTheLevelLeadsToTheNextWithOneMorePolygonAndLevel24ToTheEnd()
        {
            Driver d = new Driver();
            d.Play();
            d.ShootAt(d.Polygons[0], 240, 320, d.Polygons[0].ColorIndex);
            // Clearing level 1 must load level 2, with one more polygon, within 4.5 s.
            Assert.True(d.WaitFor(() => d.Page.tbLevel.Text == "Level 2", 4500));
            Assert.Equal(2, d.Polygons.Count);
            Assert.True(d.WaitFor(() => !d.Page.IsPaused, 1500));

            // Past level 24 the end screen shows instead of a next level
            object game = typeof(MainPage).GetField("_game", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(d.Page);
            // _levelIndex is set to 24 so the next cleared level counts as past the last. If
            // MainPage or Game renames these fields, GetField returns null and the chain throws.
            typeof(Game).GetField("_levelIndex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, 24);
            d.DestroyBoth();
            Assert.True(d.WaitFor(() => d.Page.gdEndGame.Visibility == Visibility.Visible, 4500));
            // The end screen replaces level 3, so the two destroyed level-2 polygons are still
            // counted on the canvas.
            Assert.Equal(2, d.Polygons.Count);
        }

        [Fact]
        public void TouchingAPolygonEndsTheGameAndRetryOrExitFollow()
        {
            Driver d = new Driver();
            d.Play();
            // (240, 225) is 25 below the ship's start, right on its nose, so the two touch at
            // once.
            d.Hold(d.Polygons[0], 240, 225);
            // The ship shrinks below 0.8 and turns before the Game Over grid appears.
            Assert.True(d.WaitFor(() => d.Ship.ScaleTransform.ScaleX < 0.8, 1000));
            Assert.NotEqual(0, d.Ship.RotateTransform.Angle);
            Assert.True(d.WaitFor(() => d.Page.gdGameOver.Visibility == Visibility.Visible, 2000));
            // The stats read level 1 with no shots and no freezes.
            Assert.Equal("1", d.Page.tbLevelReached.Text);
            Assert.Equal("0", d.Page.tbShotCount.Text);
            Assert.Equal("0", d.Page.tbFreezeCount.Text);

            // Retry resets the ship's scale and its position to (240, 200) and rebuilds level 1 at
            // once, before the pause lifts.
            d.Do("click tbRetry");
            Assert.Equal(Visibility.Collapsed, d.Page.gdGameOver.Visibility);
            Assert.Equal(1, d.Ship.ScaleTransform.ScaleX);
            Assert.Equal(new Vector2(240, 200), d.Ship.Body.Position);
            Assert.Single(d.Polygons);
            Assert.True(d.WaitFor(() => !d.Page.IsPaused, 1500));

            d.Die();
            // Exit returns to the menu with the highscore form filled in as level 1 with the
            // suffix st, and the 15 demo polygons come back.
            d.Do("click tbExit");
            Assert.Equal(Visibility.Visible, d.Page.gdMainMenu.Visibility);
            Assert.Equal(Visibility.Visible, d.Page.gdSubmitHighscore.Visibility);
            Assert.Equal("1", d.Page.tbLevelReached1.Text);
            Assert.Equal("st", d.Page.tbStatText12.Text);
            Assert.Equal(15, d.Polygons.Count);
        }

        [Fact]
        public void OwnBulletHittingTheShipEndsTheGameAndTheBullet()
        {
            Driver d = new Driver();
            d.Play();
            d.Hold(d.Polygons[0], 60, 60);
            d.Aim(240, 400);
            // The shot heads towards growing y; the ship is then moved to (240, 320) on the
            // bullet's path, ahead of it, so its own bullet hits it.
            d.Shoot(0);
            // Ahead of the bullet
            d.Ship.Body.Position = new Vector2(240, 320);
            Assert.True(d.WaitFor(() => Game.IsGameOver, 1000));
            // Game.IsGameOver is static; the bullet that hit is out of the visible list once it is
            // set.
            Assert.Empty(d.Bullets);
            Assert.True(d.WaitFor(() => d.Page.gdGameOver.Visibility == Visibility.Visible, 2500));
        }

        [Fact]
        public void KillsAfterTheShipIsHitDoNotCompleteTheLevel()
        {
            Driver d = new Driver();
            d.Play();
            Polygon target = d.Polygons[0];
            d.ShootAt(target, 240, 380, target.ColorIndex);
            ((Player)d.Ship.Geom.Tag).BeginGameOver();
            Assert.True(d.WaitFor(() => target.IsDestroyed, 1500));
            // 100 ms more lets frames react to the kill before Game.IsComplete is checked.
            d.Plugin.Wait(100);
            Assert.False(Game.IsComplete);
        }

        [Fact]
        public void KeyOneTogglesTheDebugOutlines()
        {
            Driver d = new Driver();
            // The first child of the game canvas is the debug canvas; D1 toggles it between
            // magenta lines with ellipses and empty.
            Canvas debug = (Canvas)d.Page.gameCanvas.Children[0];
            d.Do("down D1\nup D1\nwait 50");
            Assert.Contains(debug.Children.OfType<Line>(), l => ((SolidColorBrush)l.Stroke).Color.Equals(Colors.Magenta));
            Assert.Contains(debug.Children, e => e is Ellipse);
            d.Do("down D1\nup D1\nwait 50");
            Assert.Empty(debug.Children);

            // After a game's Exit the outlines still show
            d.Play();
            d.Die();
            // After Exit the same canvas is still first, and one toggle from the off state draws
            // lines again.
            d.Do("click tbExit\ndown D1\nup D1\nwait 50");
            Assert.Same(debug, d.Page.gameCanvas.Children[0]);
            Assert.Contains(debug.Children, e => e is Line);
        }

        [Fact]
        public void ExceptionInAHandlerIsReportedToThePageAndTheGameGoesOn()
        {
            Driver d = new Driver();
            // The message holds double quotes; the report written to Console.Error must show them
            // as single quotes inside a JavaScript throw new Error call.
            d.Page.tbCredits.MouseLeftButtonUp += delegate { throw new InvalidOperationException("broken \"handler\""); };
            TextWriter error = Console.Error;
            StringWriter report = new StringWriter();
            // Console.Error is swapped for a StringWriter to capture the report and restored in
            // finally, even if Do fails.
            Console.SetError(report);
            try
            {
                d.Do("click tbCredits\nwait 50");
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight Application broken 'handler'", report.ToString());
            // The credits grid still shows and the demo polygons keep moving, so frames go on
            // after the error.
            Assert.Equal(Visibility.Visible, d.Page.gdCredits.Visibility);
            float x = d.Polygons[0].Body.Position.X;
            Assert.True(d.WaitFor(() => d.Polygons[0].Body.Position.X != x, 500));
        }
    }
}
