// Stand-in for the ArcGIS Maps SDK high-precision transform and its matrix helpers.
using Unity.Mathematics;
using UnityEngine;

namespace Esri.HPFramework
{
    /// <summary>Universe position in double precision; setting it also places the engine transform.</summary>
    public class HPTransform : MonoBehaviour
    {
        private double3? _universePosition;

        public double3 UniversePosition
        {
            get => _universePosition ?? (float3)transform.position;
            set
            {
                _universePosition = value;
                transform.position = (float3)value;
            }
        }

        public quaternion UniverseRotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }
    }

    public static class HPMath
    {
        public static quaternion GetRotation(this double4x4 m) => quaternion.FromColumns(m.c0.xyz, m.c1.xyz, m.c2.xyz);

        public static Matrix4x4 ToMatrix4x4(this double4x4 m) => new Matrix4x4(Column(m.c0), Column(m.c1), Column(m.c2), Column(m.c3));

        private static Vector4 Column(double4 c) => new Vector4((float)c.x, (float)c.y, (float)c.z, (float)c.w);
    }
}
