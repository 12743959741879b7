/*
 * Builds four static rectangular walls that enclose a dims-sized rectangle centred at pos inside a
 * Farseer physics simulator, and can take them out again. Each wall pairs a body with a rectangle
 * geom on the same simulator, so Remove must be given that simulator.
 */
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using System.Windows.Controls;
using System.Windows;
using Sterlingware.Silverlight;
using FarseerGames.FarseerPhysics.Mathematics;

namespace PolygonFrenzy
{
    // Class to outline boundary and detect any collisions
    public class Boundary
    {
        private Body[] _bodies = new Body[4];
        private Geom[] _geoms = new Geom[4];
        public Boundary(Vector2 dims, Vector2 pos, float t, PhysicsSimulator s)
        {
            _bodies[0] = BodyFactory.Instance.CreateRectangleBody(s, dims.X, t, 1f); // up
            _bodies[1] = BodyFactory.Instance.CreateRectangleBody(s, t, dims.Y, 1f); // right
            _bodies[2] = BodyFactory.Instance.CreateRectangleBody(s, dims.X, t, 1f); // down
            _bodies[3] = BodyFactory.Instance.CreateRectangleBody(s, t, dims.Y, 1f); // left
            _geoms[0] = GeomFactory.Instance.CreateRectangleGeom(s, _bodies[0], dims.X, t, 5f);
            _geoms[1] = GeomFactory.Instance.CreateRectangleGeom(s, _bodies[1], t, dims.Y, 5f);
            _geoms[2] = GeomFactory.Instance.CreateRectangleGeom(s, _bodies[2], dims.X, t, 5f);
            _geoms[3] = GeomFactory.Instance.CreateRectangleGeom(s, _bodies[3], t, dims.Y, 5f);
            // Each wall is centred half a thickness inside its edge so its outer face lies on the
            // rectangle: with pos (240,200), dims (480,400) and t 10, the top wall sits at y 5 and
            // covers y 0 to 10.
            _bodies[0].Position = (pos - new Vector2(0, (dims.Y - t) / 2));
            _bodies[1].Position = (pos + new Vector2((dims.X - t) / 2, 0));
            _bodies[2].Position = (pos + new Vector2(0, (dims.Y - t) / 2));
            _bodies[3].Position = (pos - new Vector2((dims.X - t) / 2, 0));
            for (int i = 0; i < 4; i++)
            {
                // Static walls are not moved by impacts, and restitution 1 sends bouncing objects
                // back at full speed.
                _bodies[i].IsStatic = true;
                _geoms[i].FrictionCoefficient = 0.01f;
                _geoms[i].RestitutionCoefficient = 1f;
            }
        }
        // Takes the four walls out of the simulator
        public void Remove(PhysicsSimulator s)
        {
            for (int i = 0; i < 4; i++)
            {
                s.Remove(_bodies[i]);
                s.Remove(_geoms[i]);
            }
        }
    }
}
