// Stand-in for Unity.Mathematics' math functions.
#pragma warning disable CS8981
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        /// <summary>
        /// Unity.Mathematics also gives this enum a Default member equal to ZXY; this stub has only
        /// the six explicit orders.
        /// </summary>
        public enum RotationOrder { XYZ, XZY, YXZ, YZX, ZXY, ZYX }

        public static float3 up() => new(0, 1, 0);
        public static float3 right() => new(1, 0, 0);
        public static float3 forward() => new(0, 0, 1);
        public static int min(int x, int y) => x < y ? x : y;
        public static float abs(float x) => Math.Abs(x);
        public static float pow(float x, float y) => MathF.Pow(x, y);
        public static float radians(float x) => x * 0.0174532925f;
        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static double3 lerp(double3 x, double3 y, double s) => x + s * (y - x);
        public static float unlerp(float a, float b, float x) => (x - a) / (b - a);
        public static double clamp(double x, double a, double b) => Math.Max(a, Math.Min(b, x));
        public static double dot(double2 x, double2 y) => x.x * y.x + x.y * y.y;
        public static double dot(double3 x, double3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
        public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
        public static double3 cross(double3 x, double3 y) => new(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);
        public static float3 cross(float3 x, float3 y) => new(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);
        public static double length(double3 x) => Math.Sqrt(dot(x, x));
        public static float length(float3 x) => MathF.Sqrt(dot(x, x));
        public static double3 normalize(double3 x) => 1.0 / length(x) * x;
        public static float3 normalize(float3 x) => 1.0f / length(x) * x;
        public static double distance(double3 x, double3 y) => length(y - x);
        public static float distance(float3 x, float3 y) => length(y - x);
        public static bool3 isnan(double3 x) => new(double.IsNaN(x.x), double.IsNaN(x.y), double.IsNaN(x.z));
        public static bool3 isinf(double3 x) => new(double.IsInfinity(x.x), double.IsInfinity(x.y), double.IsInfinity(x.z));
        public static bool all(bool3 x) => x.x && x.y && x.z;
        public static bool any(bool3 x) => x.x || x.y || x.z;

        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new(p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
                p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
                p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w,
                p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }

        public static float3 mul(quaternion q, float3 v)
        {
            float3 u = new(q.value.x, q.value.y, q.value.z);
            float3 t = 2 * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }

        public static quaternion inverse(quaternion q)
        {
            float4 v = q.value;
            float n = v.x * v.x + v.y * v.y + v.z * v.z + v.w * v.w;
            return new(-v.x / n, -v.y / n, -v.z / n, v.w / n);
        }
    }
}
