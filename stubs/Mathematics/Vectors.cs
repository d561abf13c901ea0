// Stand-in for Unity.Mathematics vector and matrix types (bool3, double2/3/4, float3/4, double4x4).
using UnityEngine;

namespace Unity.Mathematics
{
    /// <summary>
    /// bool3 has no operators here, so the bool3 from double3 == cannot be reduced with &amp; or
    /// math.all as in Unity.Mathematics.
    /// </summary>
    public struct bool3
    {
        public bool x, y, z;
        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct double2
    {
        public double x, y;
        public double2(double x, double y) { this.x = x; this.y = y; }
    }

    public struct double3
    {
        public double x, y, z;
        public double3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public static double3 operator +(double3 a, double3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static double3 operator -(double3 a, double3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static double3 operator *(double3 a, double3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        public static double3 operator /(double3 a, double3 b) => new(a.x / b.x, a.y / b.y, a.z / b.z);
        public static double3 operator -(double3 a) => new(-a.x, -a.y, -a.z);
        public static double3 operator +(double3 a, double b) => new(a.x + b, a.y + b, a.z + b);
        public static double3 operator -(double3 a, double b) => new(a.x - b, a.y - b, a.z - b);
        public static double3 operator *(double3 a, double b) => new(a.x * b, a.y * b, a.z * b);
        public static double3 operator *(double a, double3 b) => b * a;
        public static double3 operator /(double3 a, double b) => new(a.x / b, a.y / b, a.z / b);
        public static bool3 operator ==(double3 a, double3 b) => new(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(double3 a, double3 b) => new(a.x != b.x, a.y != b.y, a.z != b.z);
        public static implicit operator double3(float3 v) => new(v.x, v.y, v.z);
        public override string ToString() => $"double3({x}, {y}, {z})";
    }

    public struct double4
    {
        public double x, y, z, w;
        public double4(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public double4(double3 xyz, double w) : this(xyz.x, xyz.y, xyz.z, w) { }
        /// <summary>
        /// Read-only here; in Unity.Mathematics assigning xyz sets the first three components.
        /// </summary>
        public double3 xyz => new(x, y, z);
    }

    /// <summary>Column-major 4x4 matrix.</summary>
    public struct double4x4
    {
        public double4 c0, c1, c2, c3;
        public double4x4(double4 c0, double4 c1, double4 c2, double4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
    }

    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        /// <summary>
        /// Unlike Unity.Mathematics, float3 has no component-wise float3 * float3 or ==, and
        /// double4 and double4x4 have no arithmetic.
        /// </summary>
        public static float3 operator +(float3 a, float3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float b) => new(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => b * a;
        public static float3 operator /(float3 a, float b) => new(a.x / b, a.y / b, a.z / b);
        public static explicit operator float3(double3 v) => new((float)v.x, (float)v.y, (float)v.z);
        public static implicit operator float3(Vector3 v) => new(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new(v.x, v.y, v.z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }
}
