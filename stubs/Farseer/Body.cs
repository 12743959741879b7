// Part of the stand-in for the Farseer physics library: rigid bodies.
using System;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    // A rigid body; its origin is the centre of mass and Rotation is in radians.
    public class Body
    {
        private Vector2 _position;
        private float _rotation;

        // Bumped whenever the body moves or turns, so geoms know to refresh.
        internal int Revision;
        internal float AngularVelocity;

        internal Body(float mass, float momentOfInertia)
        {
            Mass = mass;
            MomentOfInertia = momentOfInertia;
        }

        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; Revision++; }
        }

        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; Revision++; }
        }

        public Vector2 LinearVelocity { get; set; }
        public bool IsStatic { get; set; }
        public bool IgnoreGravity { get; set; }
        internal float Mass { get; set; }
        public float MomentOfInertia { get; set; }
        public bool IsQuadraticDragEnabled { get; set; }
        public float QuadraticDragCoefficient { get; set; } = 0.001f;
        public float RotationalDragCoefficient { get; set; } = 0.001f;

        // Static bodies act as infinitely heavy; a huge inertia (float.MaxValue) never spins.
        internal float InverseMass
        {
            get { return IsStatic || Mass <= 0f ? 0f : 1f / Mass; }
        }

        private float InverseInertia
        {
            get { return IsStatic || MomentOfInertia <= 0f || MomentOfInertia > 1e30f ? 0f : 1f / MomentOfInertia; }
        }

        public void ApplyImpulse(Vector2 impulse)
        {
            LinearVelocity += impulse * InverseMass;
        }

        public void ApplyAngularImpulse(float impulse)
        {
            AngularVelocity += impulse * InverseInertia;
        }

        public void ResetDynamics()
        {
            LinearVelocity = Vector2.Zero;
            AngularVelocity = 0f;
        }

        // Adds gravity and drag to the velocities, then moves the body by one step.
        internal void Integrate(Vector2 gravity, float dt)
        {
            if (IsStatic)
            {
                return;
            }
            Vector2 v = IgnoreGravity ? LinearVelocity : LinearVelocity + gravity * dt;
            if (IsQuadraticDragEnabled && Mass > 0f)
            {
                // dv = -(c / m) |v| v dt, clamped so a step never reverses the motion.
                float speed = (float)Math.Sqrt(v.X * v.X + v.Y * v.Y);
                v -= v * Math.Min(QuadraticDragCoefficient / Mass * speed * dt, 1f);
            }
            AngularVelocity -= AngularVelocity * Math.Min(RotationalDragCoefficient * InverseInertia * dt, 1f);
            LinearVelocity = v;
            if (v.X != 0f || v.Y != 0f || AngularVelocity != 0f)
            {
                _position += v * dt;
                _rotation += AngularVelocity * dt;
                Revision++;
            }
        }
    }
}
