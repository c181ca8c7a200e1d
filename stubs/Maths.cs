// Stand-in for the engine's maths (UnityEngine): vectors and quaternions on System.Numerics, Mathf
// and Random, with the engine's conventions (Euler order Z, X, Y; == within 1e-5).
using System;
using N = System.Numerics;

namespace UnityEngine {
    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public float magnitude { get { return MathF.Sqrt(x * x + y * y); } }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public override string ToString() { return string.Format("({0:F2}, {1:F2})", x, y); }
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal N.Vector3 numerics { get { return new N.Vector3(x, y, z); } }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }

        public float magnitude { get { return numerics.Length(); } }
        /// <summary>
        /// Unity returns zero for any magnitude up to 1e-5; this stub divides whenever the
        /// magnitude is above 0, so a tiny vector still comes back at length 1.
        /// </summary>
        public Vector3 normalized { get { return magnitude > 0 ? this / magnitude : zero; } }
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
        public static float Dot(Vector3 a, Vector3 b) { return N.Vector3.Dot(a.numerics, b.numerics); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.numerics + b.numerics); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.numerics - b.numerics); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.numerics); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.numerics * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.numerics / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public override bool Equals(object other) { return other is Vector3 v && this == v; }
        public override int GetHashCode() { return numerics.GetHashCode(); }
        public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    public struct Quaternion {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        private Quaternion(N.Quaternion q) : this(q.X, q.Y, q.Z, q.W) { }
        private N.Quaternion numerics { get { return new N.Quaternion(x, y, z, w); } }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        /// <summary>Rotates z degrees around the z axis, then x around x, then y around y.</summary>
        public static Quaternion Euler(float x, float y, float z) {
            const float radians = MathF.PI / 180;
            return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * radians, x * radians, z * radians));
        }

        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
            return new Quaternion(N.Quaternion.Slerp(a.numerics, b.numerics, Mathf.Clamp01(t)));
        }

        public static Quaternion Inverse(Quaternion rotation) { return new Quaternion(N.Quaternion.Inverse(rotation.numerics)); }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection) {
            N.Vector3 from = fromDirection.normalized.numerics, to = toDirection.normalized.numerics;
            float dot = N.Vector3.Dot(from, to);
            if (dot < -0.999999f) {
                // Opposite directions: half a turn around any axis square to both.
                var axis = N.Vector3.Cross(from, N.Vector3.UnitX);
                if (axis.LengthSquared() < 1e-6f) axis = N.Vector3.Cross(from, N.Vector3.UnitY);
                return new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), MathF.PI));
            }
            return new Quaternion(N.Quaternion.Normalize(new N.Quaternion(N.Vector3.Cross(from, to), 1 + dot)));
        }

        /// <summary>Turns the z axis to forward, with the y axis as near up as it goes.</summary>
        public static Quaternion LookRotation(Vector3 forward) {
            // A zero forward, or one along the y axis, gives NaN components here through
            // Normalize, while Unity returns the identity for zero and a proper rotation for
            // straight up or down.
            N.Vector3 f = N.Vector3.Normalize(forward.numerics), r = N.Vector3.Normalize(N.Vector3.Cross(N.Vector3.UnitY, f)), u = N.Vector3.Cross(f, r);
            return new Quaternion(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1)));
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs) { return new Quaternion(lhs.numerics * rhs.numerics); }
        public static Vector3 operator *(Quaternion rotation, Vector3 point) { return new Vector3(N.Vector3.Transform(point.numerics, rotation.numerics)); }
    }

    public static class Mathf {
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01(float value) { return Clamp(value, 0, 1); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    }

    public static class Random {
        private static readonly System.Random random = new System.Random();

        /// <summary>The max is excluded.</summary>
        public static int Range(int min, int max) { return random.Next(min, max); }
    }
}
