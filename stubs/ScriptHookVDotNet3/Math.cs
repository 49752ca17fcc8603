// Plain stand-in for the game and its script hook: vector maths.
using System;
using System.Globalization;

namespace GTA.Math
{
    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero => new Vector2(0f, 0f);

        public float Length() => (float)System.Math.Sqrt(X * X + Y * Y);

        public Vector2 Normalized => Normalize(this);

        public static Vector2 Normalize(Vector2 v)
        {
            float length = v.Length();
            return length == 0f ? Zero : v / length;
        }

        public float DistanceTo(Vector2 other) => (this - other).Length();
        public static float Distance(Vector2 a, Vector2 b) => (a - b).Length();
        public static float Dot(Vector2 a, Vector2 b) => a.X * b.X + a.Y * b.Y;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
        public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.X * s, a.Y * s);
        public static Vector2 operator *(float s, Vector2 a) => a * s;
        public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.X / s, a.Y / s);
        public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
        public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.X, v.Y, 0f);

        public bool Equals(Vector2 other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Vector2 v && Equals(v);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() << 2);
    }

    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        // Seeded apart from the clock, so its draws never run in step with a script's Random made in the same tick.
        internal static readonly Random Random = new Random(Guid.NewGuid().GetHashCode());

        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3(0f, 0f, 0f);

        public float Length() => (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
        public float LengthSquared() => X * X + Y * Y + Z * Z;

        public Vector3 Normalized => Normalize(this);

        private static Vector3 Normalize(Vector3 v)
        {
            float length = v.Length();
            return length == 0f ? Zero : v / length;
        }

        public float DistanceTo(Vector3 other) => (this - other).Length();
        public float DistanceToSquared(Vector3 other) => (this - other).LengthSquared();
        public static float Distance(Vector3 a, Vector3 b) => (a - b).Length();
        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        // Unsigned angle in degrees.
        public static float Angle(Vector3 from, Vector3 to)
        {
            float dot = Dot(from.Normalized, to.Normalized);
            return (float)(System.Math.Acos(System.Math.Max(-1f, System.Math.Min(1f, dot))) * 180.0 / System.Math.PI);
        }

        // A unit vector in a random direction on the ground plane.
        public static Vector3 RandomXY()
        {
            double angle = Random.NextDouble() * 2 * System.Math.PI;
            return new Vector3((float)System.Math.Cos(angle), (float)System.Math.Sin(angle), 0f);
        }

        // A point at the given distance from this one, in a random direction on the ground plane.
        public Vector3 Around(float distance) => this + RandomXY() * distance;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator /(Vector3 a, float s) => new Vector3(a.X / s, a.Y / s, a.Z / s);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.X, v.Y);

        public bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3 v && Equals(v);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "X:{0} Y:{1} Z:{2}", X, Y, Z);
    }
}
