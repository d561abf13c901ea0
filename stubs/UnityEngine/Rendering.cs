// Stand-in for UnityEngine's rendering types (engine; draws nothing): Renderer, LineRenderer, Material, Texture2D, Sprite, Camera, Canvas, colliders.
using System;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        /// <summary>
        /// The base bounds is a zero-size box at the transform's position. Unity computes a
        /// renderer's bounds from its actual geometry.
        /// </summary>
        public virtual Bounds bounds => new(transform.position, Vector3.zero);
    }

    public sealed partial class LineRenderer : Renderer
    {
        Vector3[] _positions = { Vector3.zero, Vector3.forward };

        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1;
        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, value); }
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));

        public override Bounds bounds
        {
            get
            {
                if (_positions.Length == 0) return base.bounds;
                var b = new Bounds(World(0), Vector3.zero);
                for (int i = 1; i < _positions.Length; i++) b.Encapsulate(World(i));
                return b;
            }
        }

        Vector3 World(int i) => useWorldSpace ? _positions[i] : transform.TransformPoint(_positions[i]);
    }

    public partial class Shader : Object
    {
        /// <summary>
        /// A new Shader named after the argument is always returned. Unity returns null when no
        /// shader by that name exists.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public partial class Material : Object
    {
        System.Collections.Generic.Dictionary<string, float> _floats = new();
        public Material(Shader shader) => this.shader = shader;
        public Material(Material source) : this(source.shader)
        {
            name = source.name;
            color = source.color;
            _floats = new(source._floats);
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0;
    }

    public partial class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public static partial class ImageConversion
    {
        /// <summary>Reads the size of PNG or JPEG data from its header; pixels are not decoded.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data is { Length: > 24 } && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return true;
            }
            if (data is { Length: > 3 } && data[0] == 0xFF && data[1] == 0xD8)
                for (int i = 2; i + 8 < data.Length;)
                {
                    if (data[i] != 0xFF) return false;
                    var m = data[i + 1];
                    if (m == 0xFF) { i++; continue; }
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        tex.height = data[i + 5] << 8 | data[i + 6];
                        tex.width = data[i + 7] << 8 | data[i + 8];
                        return true;
                    }
                    i += 2 + (data[i + 2] << 8 | data[i + 3]);
                }
            return false;
        }
    }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
            new() { texture = texture, rect = rect, pivot = new(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public float aspect { get; set; } = 16f / 9f;

        /// <summary>The enabled camera tagged MainCamera, else the first enabled one.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var b in EngineHost._behaviours)
                    if (b is Camera c && c._live)
                    {
                        if (c.tag == "MainCamera") return c;
                        first ??= c;
                    }
                return first;
            }
        }

        /// <summary>Plain perspective projection: x, y in 0..1 across the view, z the depth along forward.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z, w = h * aspect;
            return new Vector3(0.5f + p.x / (2 * w), 0.5f + p.y / (2 * h), p.z);
        }
    }

    public partial class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
}
