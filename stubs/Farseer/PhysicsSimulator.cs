// Part of the stand-in for the Farseer physics library: the world that moves bodies and resolves contacts.
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics
{
    public class PhysicsSimulator
    {
        // Bodies are pushed this far past touching, so that one meeting is one contact.
        private const float Margin = 0.01f;

        private Vector2 _gravity;
        // Reused for every touching pair so a step does not allocate.
        private ContactList _contacts = new ContactList();

        public PhysicsSimulator(Vector2 gravity)
        {
            _gravity = gravity;
        }

        public static int MaxContactsToDetect { get; set; } = 10;
        // Kept for the game: each touching pair is resolved once, along its normal.
        public int MaxContactsToResolve { get; set; } = 10;
        public FrictionType FrictionType { get; set; }
        public List<Body> BodyList { get; } = new List<Body>();
        public List<Geom> GeomList { get; } = new List<Geom>();

        public void Remove(Body body)
        {
            BodyList.Remove(body);
        }

        public void Remove(Geom geom)
        {
            GeomList.Remove(geom);
        }

        public void Clear()
        {
            BodyList.Clear();
            GeomList.Clear();
        }

        public void Update(float dt)
        {
            for (int i = 0; i < BodyList.Count; i++)
            {
                BodyList[i].Integrate(_gravity, dt);
            }
            for (int i = 0; i < GeomList.Count; i++)
            {
                Geom a = GeomList[i];
                // A handler may switch a off part way through its pairs.
                for (int j = i + 1; j < GeomList.Count && a.CollisionEnabled; j++)
                {
                    Geom b = GeomList[j];
                    if (!b.CollisionEnabled || a.Body == b.Body || (a.Body.IsStatic && b.Body.IsStatic))
                    {
                        continue;
                    }
                    // Broad phase: world bounding boxes.
                    a.Refresh();
                    b.Refresh();
                    if (a.MaxX >= b.MinX && b.MaxX >= a.MinX && a.MaxY >= b.MinY && b.MaxY >= a.MinY)
                    {
                        collide(a, b);
                    }
                }
            }
        }

        // Separating axis test, then contacts, both handlers and the response.
        private void collide(Geom a, Geom b)
        {
            int edgeA;
            int edgeB = 0;
            float separationA = maxSeparation(a, b, out edgeA);
            float separationB = separationA > 0f ? 0f : maxSeparation(b, a, out edgeB);
            if (separationA >= 0f || separationB >= 0f)
            {
                return;
            }
            // The axis of least overlap gives the normal, pointing from a to b.
            Vector2 normal = separationA >= separationB ? a.WorldNormals[edgeA] : -b.WorldNormals[edgeB];
            float depth = -Math.Max(separationA, separationB);
            _contacts.Clear();
            addInsidePoints(b, a, normal, depth);
            addInsidePoints(a, b, normal, depth);

            // Both handlers always run; a missing one counts as true.
            bool keepA = a.OnCollision == null || a.OnCollision(a, b, _contacts);
            bool keepB = b.OnCollision == null || b.OnCollision(b, a, _contacts);
            if (keepA && keepB)
            {
                resolve(a, b, normal, depth);
            }
        }

        // Largest gap between b and any edge line of a; negative on every edge means overlap.
        private static float maxSeparation(Geom a, Geom b, out int bestEdge)
        {
            Vertices va = a.WorldVertices;
            Vertices vb = b.WorldVertices;
            Vector2[] normals = a.WorldNormals;
            float best = float.MinValue;
            bestEdge = 0;
            for (int i = 0; i < va.Count && best <= 0f; i++)
            {
                Vector2 n = normals[i];
                if (n.X == 0f && n.Y == 0f)
                {
                    continue;
                }
                float min = float.MaxValue;
                for (int k = 0; k < vb.Count; k++)
                {
                    min = Math.Min(min, n.X * (vb[k].X - va[i].X) + n.Y * (vb[k].Y - va[i].Y));
                }
                if (min > best)
                {
                    best = min;
                    bestEdge = i;
                }
            }
            return best;
        }

        // Lists the vertices of 'points' lying inside 'shape', up to MaxContactsToDetect in all.
        private void addInsidePoints(Geom points, Geom shape, Vector2 normal, float depth)
        {
            Vertices vp = points.WorldVertices;
            Vertices vs = shape.WorldVertices;
            Vector2[] normals = shape.WorldNormals;
            for (int k = 0; k < vp.Count && _contacts.Count < MaxContactsToDetect; k++)
            {
                bool inside = true;
                for (int i = 0; i < vs.Count && inside; i++)
                {
                    inside = normals[i].X * (vp[k].X - vs[i].X) + normals[i].Y * (vp[k].Y - vs[i].Y) <= 0f;
                }
                if (inside)
                {
                    _contacts.Add(new Contact(vp[k], normal, -depth));
                }
            }
        }

        // Pushes the bodies apart by inverse mass, then applies a bounce and a friction impulse.
        private void resolve(Geom a, Geom b, Vector2 normal, float depth)
        {
            Body bodyA = a.Body;
            Body bodyB = b.Body;
            float inverseA = bodyA.InverseMass;
            float inverseB = bodyB.InverseMass;
            float inverseSum = inverseA + inverseB;
            if (inverseSum <= 0f)
            {
                return;
            }
            Vector2 push = normal * ((depth + Margin) / inverseSum);
            if (inverseA > 0f)
            {
                bodyA.Position -= push * inverseA;
            }
            if (inverseB > 0f)
            {
                bodyB.Position += push * inverseB;
            }

            Vector2 relative = bodyB.LinearVelocity - bodyA.LinearVelocity;
            float closing = relative.X * normal.X + relative.Y * normal.Y;
            if (closing >= 0f)
            {
                // Already separating.
                return;
            }
            // The bouncier geom sets the restitution, so walls of 1 keep full speed.
            float restitution = Math.Max(a.RestitutionCoefficient, b.RestitutionCoefficient);
            float bounce = -(1f + restitution) * closing / inverseSum;
            Vector2 impulse = normal * bounce;

            // Friction stops the sliding, limited by mu times the bounce impulse.
            Vector2 tangent = relative - normal * closing;
            float slide = (float)Math.Sqrt(tangent.X * tangent.X + tangent.Y * tangent.Y);
            if (slide > 1e-6f)
            {
                float mu = FrictionType == FrictionType.Minimum
                    ? Math.Min(a.FrictionCoefficient, b.FrictionCoefficient)
                    : (a.FrictionCoefficient + b.FrictionCoefficient) / 2f;
                impulse -= tangent * (Math.Min(slide / inverseSum, mu * bounce) / slide);
            }
            bodyA.LinearVelocity -= impulse * inverseA;
            bodyB.LinearVelocity += impulse * inverseB;
        }
    }
}
