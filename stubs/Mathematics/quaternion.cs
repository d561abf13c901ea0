// Stand-in for Unity.Mathematics' quaternion (x, y, z, w in value).
#pragma warning disable CS8981
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct quaternion
    {
        public float4 value;
        public static readonly quaternion identity = new(0, 0, 0, 1);
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }

        /// <summary>Rotation given by the orthonormal columns of a rotation matrix.</summary>
        internal static quaternion FromColumns(double3 c0, double3 c1, double3 c2)
        {
            double tr = c0.x + c1.y + c2.z, s;
            if (tr > 0)
            {
                s = Math.Sqrt(tr + 1) * 2;
                return new((float)((c1.z - c2.y) / s), (float)((c2.x - c0.z) / s), (float)((c0.y - c1.x) / s), (float)(s / 4));
            }
            if (c0.x > c1.y && c0.x > c2.z)
            {
                s = Math.Sqrt(1 + c0.x - c1.y - c2.z) * 2;
                return new((float)(s / 4), (float)((c1.x + c0.y) / s), (float)((c2.x + c0.z) / s), (float)((c1.z - c2.y) / s));
            }
            if (c1.y > c2.z)
            {
                s = Math.Sqrt(1 + c1.y - c0.x - c2.z) * 2;
                return new((float)((c1.x + c0.y) / s), (float)(s / 4), (float)((c2.y + c1.z) / s), (float)((c2.x - c0.z) / s));
            }
            s = Math.Sqrt(1 + c2.z - c0.x - c1.y) * 2;
            return new((float)((c2.x + c0.z) / s), (float)((c2.y + c1.z) / s), (float)(s / 4), (float)((c0.y - c1.x) / s));
        }

        /// <summary>Rotation whose +z is forward and whose +y is as close to up as possible (both unit length).</summary>
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            float3 t = math.normalize(math.cross(up, forward));
            return FromColumns(t, math.cross(forward, t), forward);
        }

        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = MathF.Sin(0.5f * angle);
            return new(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(0.5f * angle));
        }

        /// <summary>Angles in radians; the order names the axes in the order they are applied.</summary>
        public static quaternion Euler(float x, float y, float z, math.RotationOrder order = math.RotationOrder.ZXY)
        {
            quaternion q = identity;
            foreach (char axis in order.ToString())
                q = math.mul(axis == 'X' ? AxisAngle(math.right(), x) : axis == 'Y' ? AxisAngle(math.up(), y) : AxisAngle(math.forward(), z), q);
            return q;
        }

        public static implicit operator quaternion(Quaternion q) => new(q.x, q.y, q.z, q.w);
        public static implicit operator Quaternion(quaternion q) => new(q.value.x, q.value.y, q.value.z, q.value.w);
    }
}
