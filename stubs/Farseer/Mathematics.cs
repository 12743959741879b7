// Part of the stand-in for the Farseer physics library: the vector type and math helpers.
using System;

namespace FarseerGames.FarseerPhysics.Mathematics
{
    // A 2D vector in the game's units (pixels, y down).
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero
        {
            get { return new Vector2(0f, 0f); }
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2 operator -(Vector2 a)
        {
            return new Vector2(-a.X, -a.Y);
        }

        public static Vector2 operator *(Vector2 a, float s)
        {
            return new Vector2(a.X * s, a.Y * s);
        }

        public static Vector2 operator *(float s, Vector2 a)
        {
            return new Vector2(a.X * s, a.Y * s);
        }

        public static Vector2 operator /(Vector2 a, float s)
        {
            return new Vector2(a.X / s, a.Y / s);
        }
    }

    public static class MathHelper
    {
        public static float ToDegrees(float radians)
        {
            return radians * (180f / (float)Math.PI);
        }
    }
}
