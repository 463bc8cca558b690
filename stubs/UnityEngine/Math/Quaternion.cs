// Stand-in for the Unity engine: Quaternion with Unity's conventions (left-handed, Y up, Euler applied Z, then X, then Y).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        public const float kEpsilon = 0.000001F;
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0F, 0F, 0F, 1F);

        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Mathf.Deg2Rad * 0.5, hy = y * Mathf.Deg2Rad * 0.5, hz = z * Mathf.Deg2Rad * 0.5;
            double cx = Math.Cos(hx), sx = Math.Sin(hx), cy = Math.Cos(hy), sy = Math.Sin(hy), cz = Math.Cos(hz), sz = Math.Sin(hz);
            // rotation(y) * rotation(x) * rotation(z)
            return new Quaternion(
                (float)(cy * sx * cz + sy * cx * sz),
                (float)(sy * cx * cz - cy * sx * sz),
                (float)(cy * cx * sz - sy * sx * cz),
                (float)(cy * cx * cz + sy * sx * sz));
        }
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        // Degrees in 0..360, the inverse of Euler.
        public Vector3 eulerAngles
        {
            get
            {
                double m12 = 2.0 * ((double)y * z - (double)w * x);
                double ex, ey, ez;
                if (Math.Abs(m12) < 0.999999)
                {
                    ex = Math.Asin(-m12);
                    ey = Math.Atan2(2.0 * ((double)x * z + (double)w * y), 1.0 - 2.0 * ((double)x * x + (double)y * y));
                    ez = Math.Atan2(2.0 * ((double)x * y + (double)w * z), 1.0 - 2.0 * ((double)x * x + (double)z * z));
                }
                else
                {
                    ex = m12 < 0 ? Math.PI / 2 : -Math.PI / 2;
                    ey = Math.Atan2(-2.0 * ((double)x * z - (double)w * y), 1.0 - 2.0 * ((double)y * y + (double)z * z));
                    ez = 0.0;
                }
                return new Vector3(MakePositive((float)(ex * Mathf.Rad2Deg)), MakePositive((float)(ey * Mathf.Rad2Deg)), MakePositive((float)(ez * Mathf.Rad2Deg)));
            }
            set { this = Euler(value); }
        }
        static float MakePositive(float a)
        {
            const float negativeFlip = -0.0001F * Mathf.Rad2Deg, positiveFlip = 360F + negativeFlip;
            if (a < negativeFlip) a += 360F; else if (a > positiveFlip) a -= 360F;
            return a;
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float mag = axis.magnitude;
            if (mag < Vector3.kEpsilon) return identity;
            double half = angle * Mathf.Deg2Rad * 0.5;
            float s = (float)Math.Sin(half) / mag;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        // The rotation whose forward (Z) is forward and whose up (Y) lies toward upwards.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float mag = forward.magnitude;
            // Returns identity silently in this stub; Unity also logs that the look rotation
            // viewing vector is zero.
            if (mag < Vector3.kEpsilon) return identity;
            Vector3 fz = forward / mag;
            Vector3 rx = Vector3.Cross(upwards, fz);
            float rmag = rx.magnitude;
            if (rmag < Vector3.kEpsilon) return FromToRotation(Vector3.forward, fz);
            rx /= rmag;
            Vector3 uy = Vector3.Cross(fz, rx);
            return FromAxes(rx, uy, fz);
        }
        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        static Quaternion FromAxes(Vector3 c0, Vector3 c1, Vector3 c2)
        {
            // columns of the rotation matrix: m[row, col] = c_col[row]
            float trace = c0.x + c1.y + c2.z;
            Quaternion q;
            if (trace > 0F)
            {
                float r = (float)Math.Sqrt(trace + 1F), s = 0.5F / r;
                q = new Quaternion((c1.z - c2.y) * s, (c2.x - c0.z) * s, (c0.y - c1.x) * s, 0.5F * r);
            }
            else if (c0.x >= c1.y && c0.x >= c2.z)
            {
                float r = (float)Math.Sqrt(c0.x - c1.y - c2.z + 1F), s = 0.5F / r;
                q = new Quaternion(0.5F * r, (c0.y + c1.x) * s, (c0.z + c2.x) * s, (c1.z - c2.y) * s);
            }
            else if (c1.y >= c2.z)
            {
                float r = (float)Math.Sqrt(c1.y - c0.x - c2.z + 1F), s = 0.5F / r;
                q = new Quaternion((c0.y + c1.x) * s, 0.5F * r, (c1.z + c2.y) * s, (c2.x - c0.z) * s);
            }
            else
            {
                float r = (float)Math.Sqrt(c2.z - c0.x - c1.y + 1F), s = 0.5F / r;
                q = new Quaternion((c0.z + c2.x) * s, (c1.z + c2.y) * s, 0.5F * r, (c0.y - c1.x) * s);
            }
            return Normalize(q);
        }

        // The shortest rotation taking fromDirection to toDirection; opposite directions turn 180 degrees
        // about the axis Unity picks (perpendicular to the coordinate axis least along fromDirection).
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            float fm = fromDirection.magnitude, tm = toDirection.magnitude;
            if (fm < Vector3.kEpsilon || tm < Vector3.kEpsilon) return identity;
            Vector3 f = fromDirection / fm, t = toDirection / tm;
            float dot = Vector3.Dot(f, t);
            if (dot < -1F + kEpsilon)
            {
                float ax = Math.Abs(f.x), ay = Math.Abs(f.y), az = Math.Abs(f.z);
                Vector3 pick = ax < ay ? (ax < az ? Vector3.right : Vector3.forward) : (ay < az ? Vector3.up : Vector3.forward);
                Vector3 axis = Vector3.Normalize(Vector3.Cross(pick, f));
                return new Quaternion(axis.x, axis.y, axis.z, 0F);
            }
            Vector3 c = Vector3.Cross(f, t);
            return Normalize(new Quaternion(c.x, c.y, c.z, 1F + dot));
        }

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(Dot(q, q));
            if (mag < Mathf.Epsilon) return identity;
            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        /// <summary>
        /// This stub has only the unclamped lerp; Unity also offers a clamped Quaternion.Lerp,
        /// Angle and RotateTowards.
        /// </summary>
        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float s = Dot(a, b) < 0F ? -1F : 1F, u = 1F - t;
            return Normalize(new Quaternion(a.x * u + b.x * s * t, a.y * u + b.y * s * t, a.z * u + b.z * s * t, a.w * u + b.w * s * t));
        }
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float dot = Dot(a, b);
            if (dot < 0F) { dot = -dot; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
            if (dot > 0.9995F) return LerpUnclamped(a, b, t);
            double angle = Math.Acos(dot), sinInv = 1.0 / Math.Sin(angle);
            float wa = (float)(Math.Sin((1.0 - t) * angle) * sinInv), wb = (float)(Math.Sin(t * angle) * sinInv);
            return Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs) => new Quaternion(
            lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
            lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
            lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
            lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x = rotation.x * 2F, y = rotation.y * 2F, z = rotation.z * 2F;
            float xx = rotation.x * x, yy = rotation.y * y, zz = rotation.z * z;
            float xy = rotation.x * y, xz = rotation.x * z, yz = rotation.y * z;
            float wx = rotation.w * x, wy = rotation.w * y, wz = rotation.w * z;
            return new Vector3(
                (1F - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
                (xy + wz) * point.x + (1F - (xx + zz)) * point.y + (yz - wx) * point.z,
                (xz - wy) * point.x + (yz + wx) * point.y + (1F - (xx + yy)) * point.z);
        }
        public static bool operator ==(Quaternion lhs, Quaternion rhs) => Dot(lhs, rhs) > 1.0f - kEpsilon;
        public static bool operator !=(Quaternion lhs, Quaternion rhs) => !(lhs == rhs);

        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public bool Equals(Quaternion other) => x == other.x && y == other.y && z == other.z && w == other.w;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", x.ToString("F5", CultureInfo.InvariantCulture), y.ToString("F5", CultureInfo.InvariantCulture), z.ToString("F5", CultureInfo.InvariantCulture), w.ToString("F5", CultureInfo.InvariantCulture));
    }
}
