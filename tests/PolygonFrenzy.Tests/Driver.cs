using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FarseerGames.FarseerPhysics.Mathematics;
using Host;
using Sterlingware.Silverlight;
using Xunit;
using Polygon = Sterlingware.Silverlight.Polygon;

// One UI thread: the tests take turns
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PolygonFrenzy.Tests
{
    // Drives the game as the start does: the plug-in stand-in, its commands, frames in real time
    internal class Driver
    {
        public Plugin Plugin { get; } = new Plugin();
        public MainPage Page { get { return (MainPage)Plugin.Root; } }

        public List<Polygon> Polygons
        {
            get { return Page.gameCanvas.Children.OfType<Polygon>().ToList(); }
        }

        public Part Ship
        {
            get { return Page.gameCanvas.Children.OfType<Part>().Single(p => p.Name == "tool"); }
        }

        public List<Part> Bullets
        {
            get { return Page.gameCanvas.Children.OfType<Part>().Where(p => p.Name == "bullet" && p.Visibility == Visibility.Visible).ToList(); }
        }

        public void Do(string commands)
        {
            foreach (string line in commands.Split('\n'))
                Assert.Equal("", Plugin.Do(line));
        }

        // Runs frames until the condition holds, for at most the given time
        public bool WaitFor(Func<bool> condition, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Plugin.Wait(15);
            }
            return true;
        }

        // Click to play, until the level has begun
        public void Play()
        {
            Do("click tbClickToPlay");
            Assert.True(WaitFor(() => !Page.IsPaused, 2000));
        }

        // Holds the polygon still at the given place
        public void Hold(Polygon polygon, float x, float y)
        {
            polygon.Body.ResetDynamics();
            polygon.Body.Position = new Vector2(x, y);
        }

        // Stops the ship at the start, its nose towards the point
        public void Aim(float x, float y)
        {
            Ship.Body.ResetDynamics();
            Ship.Body.Position = new Vector2(240, 200);
            Ship.Body.Rotation = (float)(Math.Atan2(y - 200, x - 240) - Math.PI / 2);
        }

        // Taps the fire key of the colour
        public void Shoot(int colorIndex)
        {
            string key = "ASD".Substring(colorIndex, 1);
            Do("down " + key);
            Plugin.Wait(30);
            Do("up " + key);
        }

        // Holds the polygon still at the point and fires at it from the start with a bullet of the colour
        public void ShootAt(Polygon polygon, float x, float y, int colorIndex)
        {
            Hold(polygon, x, y);
            Aim(x, y);
            Shoot(colorIndex);
        }

        // Holds the polygon on the ship's nose, until the Game Over screen shows
        public void Die()
        {
            Hold(Polygons[0], 240, 225);
            Assert.True(WaitFor(() => Page.gdGameOver.Visibility == Visibility.Visible, 3000));
        }

        // Destroys the two polygons of level 2, one shot half a second after the other
        public void DestroyBoth()
        {
            Polygon first = Polygons[0], second = Polygons[1];
            Hold(second, 150, 300);
            ShootAt(first, 240, 320, first.ColorIndex);
            Plugin.Wait(500);
            ShootAt(second, 150, 300, second.ColorIndex);
        }
    }
}
