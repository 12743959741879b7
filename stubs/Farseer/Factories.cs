// Part of the stand-in for the Farseer physics library: factories for bodies and geoms.
using System;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Factories
{
    public class BodyFactory
    {
        public static readonly BodyFactory Instance = new BodyFactory();

        private BodyFactory()
        {
        }

        public Body CreateRectangleBody(PhysicsSimulator s, float width, float height, float mass)
        {
            Body body = new Body(mass, mass * (width * width + height * height) / 12f);
            s.BodyList.Add(body);
            return body;
        }

        // Inertia of the filled polygon (uniform density) about the vertices' origin.
        public Body CreatePolygonBody(PhysicsSimulator s, Vertices vertices, float mass)
        {
            float area = 0f;
            float inertia = 0f;
            for (int i = 0; i < vertices.Count; i++)
            {
                Vector2 a = vertices[i];
                Vector2 b = vertices[(i + 1) % vertices.Count];
                float cross = a.X * b.Y - b.X * a.Y;
                area += cross;
                inertia += cross * (a.X * a.X + a.Y * a.Y + a.X * b.X + a.Y * b.Y + b.X * b.X + b.Y * b.Y);
            }
            // A flat outline falls back to an inertia of 1 per unit of mass.
            Body body = new Body(mass, area != 0f ? Math.Max(mass * inertia / (6f * area), 1e-6f) : mass);
            s.BodyList.Add(body);
            return body;
        }
    }

    public class GeomFactory
    {
        public static readonly GeomFactory Instance = new GeomFactory();

        private GeomFactory()
        {
        }

        // A rectangle centred on the body; gridCellSize is not needed here.
        public Geom CreateRectangleGeom(PhysicsSimulator s, Body body, float width, float height, float gridCellSize)
        {
            Vertices vertices = new Vertices();
            vertices.Add(new Vector2(-width / 2f, -height / 2f));
            vertices.Add(new Vector2(width / 2f, -height / 2f));
            vertices.Add(new Vector2(width / 2f, height / 2f));
            vertices.Add(new Vector2(-width / 2f, height / 2f));
            return CreatePolygonGeom(s, body, vertices, gridCellSize);
        }

        // Copies the vertices as given, in the body's local frame.
        public Geom CreatePolygonGeom(PhysicsSimulator s, Body body, Vertices vertices, float gridCellSize)
        {
            Vertices local = new Vertices();
            local.AddRange(vertices);
            Geom geom = new Geom(body, local);
            s.GeomList.Add(geom);
            return geom;
        }
    }
}
