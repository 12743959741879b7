// Part of the stand-in for the Farseer physics library: outlines, geoms and contacts.
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Collisions
{
    // Called with the handler's own geom first; returning false skips the physical response.
    public delegate bool CollisionEventHandler(Geom geometry1, Geom geometry2, ContactList contactList);

    public enum FrictionType
    {
        Average,
        Minimum
    }

    // A closed outline: the last vertex joins back to the first.
    public class Vertices : List<Vector2>
    {
        // Adds points along every edge, the closing one included, so none is longer than maxEdgeLength.
        public void SubDivideEdges(float maxEdgeLength)
        {
            List<Vector2> result = new List<Vector2>();
            for (int i = 0; i < Count && maxEdgeLength > 0f; i++)
            {
                Vector2 edge = this[(i + 1) % Count] - this[i];
                int pieces = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(edge.X * edge.X + edge.Y * edge.Y) / maxEdgeLength));
                for (int k = 0; k < pieces; k++)
                {
                    result.Add(this[i] + edge * ((float)k / pieces));
                }
            }
            if (result.Count > 0)
            {
                Clear();
                AddRange(result);
            }
        }
    }

    // A touching point; Normal points from the first geom of the pair to the second.
    public struct Contact
    {
        public Vector2 Position;
        public Vector2 Normal;
        public float Separation;

        public Contact(Vector2 position, Vector2 normal, float separation)
        {
            Position = position;
            Normal = normal;
            Separation = separation;
        }
    }

    public class ContactList : List<Contact>
    {
    }

    // A convex collision outline fixed to a body, in the body's local frame.
    public class Geom
    {
        private Vertices _worldVertices = new Vertices();
        // Outward unit normals; edge i runs from vertex i to vertex i + 1.
        private Vector2[] _localNormals = new Vector2[0];
        private Vector2[] _worldNormals = new Vector2[0];
        private int _cachedRevision;

        // World bounding box, refreshed with the world vertices.
        internal float MinX, MinY, MaxX, MaxY;

        public CollisionEventHandler OnCollision;

        internal Geom(Body body, Vertices localVertices)
        {
            Body = body;
            LocalVertices = localVertices;
        }

        public object Tag { get; set; }
        public bool CollisionEnabled { get; set; } = true;
        public float FrictionCoefficient { get; set; } = 0.2f;
        public float RestitutionCoefficient { get; set; } = 1f;
        public Vertices LocalVertices { get; private set; }
        internal Body Body { get; private set; }

        public Vertices WorldVertices
        {
            get
            {
                Refresh();
                return _worldVertices;
            }
        }

        internal Vector2[] WorldNormals
        {
            get
            {
                Refresh();
                return _worldNormals;
            }
        }

        // Rebuilds the world data only when the body has moved since the last call.
        internal void Refresh()
        {
            int count = LocalVertices.Count;
            if (_localNormals.Length != count)
            {
                buildLocalNormals();
            }
            else if (_cachedRevision == Body.Revision)
            {
                return;
            }
            _cachedRevision = Body.Revision;
            float cos = (float)Math.Cos(Body.Rotation);
            float sin = (float)Math.Sin(Body.Rotation);
            Vector2 p = Body.Position;
            MinX = MinY = float.MaxValue;
            MaxX = MaxY = float.MinValue;
            for (int i = 0; i < count; i++)
            {
                Vector2 v = LocalVertices[i];
                Vector2 w = new Vector2(p.X + v.X * cos - v.Y * sin, p.Y + v.X * sin + v.Y * cos);
                _worldVertices[i] = w;
                MinX = Math.Min(MinX, w.X);
                MinY = Math.Min(MinY, w.Y);
                MaxX = Math.Max(MaxX, w.X);
                MaxY = Math.Max(MaxY, w.Y);
                Vector2 n = _localNormals[i];
                _worldNormals[i] = new Vector2(n.X * cos - n.Y * sin, n.X * sin + n.Y * cos);
            }
        }

        // Outward normals whichever way the outline winds; a zero-length edge keeps a zero normal.
        private void buildLocalNormals()
        {
            int count = LocalVertices.Count;
            float area = 0f;
            for (int i = 0; i < count; i++)
            {
                Vector2 a = LocalVertices[i];
                Vector2 b = LocalVertices[(i + 1) % count];
                area += a.X * b.Y - b.X * a.Y;
            }
            _localNormals = new Vector2[count];
            _worldNormals = new Vector2[count];
            _worldVertices.Clear();
            for (int i = 0; i < count; i++)
            {
                Vector2 edge = LocalVertices[(i + 1) % count] - LocalVertices[i];
                float length = (float)Math.Sqrt(edge.X * edge.X + edge.Y * edge.Y);
                if (length > 0f)
                {
                    _localNormals[i] = new Vector2(edge.Y, -edge.X) * ((area >= 0f ? 1f : -1f) / length);
                }
                _worldVertices.Add(Vector2.Zero);
            }
        }
    }
}
