// Stands in for UnityEngine.Rect, RectOffset and Bounds: plain rectangle and box math.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Rect also has the static MinMaxRect and NormalizedToPoint helpers, which this stub
    /// lacks.
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        float mx, my, mw, mh;
        public Rect(float x, float y, float width, float height) { mx = x; my = y; mw = width; mh = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public Rect(Rect source) : this(source.mx, source.my, source.mw, source.mh) { }
        public static Rect zero => new Rect(0, 0, 0, 0);
        public float x { get => mx; set => mx = value; }
        public float y { get => my; set => my = value; }
        public float width { get => mw; set => mw = value; }
        public float height { get => mh; set => mh = value; }
        public Vector2 position { get => new Vector2(mx, my); set { mx = value.x; my = value.y; } }
        public Vector2 size { get => new Vector2(mw, mh); set { mw = value.x; mh = value.y; } }
        public Vector2 center { get => new Vector2(mx + mw / 2, my + mh / 2); set { mx = value.x - mw / 2; my = value.y - mh / 2; } }
        public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
        public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }
        public float xMin { get => Math.Min(mx, mx + mw); set { float old = xMax; mx = value; mw = old - mx; } }
        public float yMin { get => Math.Min(my, my + mh); set { float old = yMax; my = value; mh = old - my; } }
        public float xMax { get => Math.Max(mx, mx + mw); set => mw = value - mx; }
        public float yMax { get => Math.Max(my, my + mh); set => mh = value - my; }
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        public bool Contains(Vector3 p) => Contains((Vector2)p);
        public bool Overlaps(Rect o) => o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;
        public void Set(float x, float y, float width, float height) { mx = x; my = y; mw = width; mh = height; }
        public static bool operator ==(Rect a, Rect b) => a.mx == b.mx && a.my == b.my && a.mw == b.mw && a.mh == b.mh;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public bool Equals(Rect o) => this == o;
        public override bool Equals(object o) => o is Rect r && this == r;
        public override int GetHashCode() => mx.GetHashCode() ^ (mw.GetHashCode() << 2) ^ (my.GetHashCode() >> 2) ^ (mh.GetHashCode() >> 1);
        public override string ToString() => $"(x:{mx:F2}, y:{my:F2}, width:{mw:F2}, height:{mh:F2})";
    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public Rect Add(Rect r) => new Rect(r.x - left, r.y - top, r.width + horizontal, r.height + vertical);
        public Rect Remove(Rect r) => new Rect(r.x + left, r.y + top, r.width - horizontal, r.height - vertical);
    }

    /// <summary>
    /// Bounds here offers only center, size, extents, min, max, SetMinMax, Expand(float) and
    /// Contains. Unity's Bounds also has Encapsulate, Intersects, ClosestPoint and == comparison,
    /// and none of these exist in this stub.
    /// </summary>
    [Serializable]
    public struct Bounds
    {
        Vector3 c, e;
        public Bounds(Vector3 center, Vector3 size) { c = center; e = size * 0.5f; }
        public Vector3 center { get => c; set => c = value; }
        public Vector3 size { get => e * 2; set => e = value * 0.5f; }
        public Vector3 extents { get => e; set => e = value; }
        public Vector3 min { get => c - e; set => SetMinMax(value, max); }
        public Vector3 max { get => c + e; set => SetMinMax(min, value); }
        public void SetMinMax(Vector3 mn, Vector3 mx) { e = (mx - mn) * 0.5f; c = mn + e; }
        public void Expand(float amount) => e += Vector3.one * (amount * 0.5f);
        public bool Contains(Vector3 p) { var a = min; var b = max; return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z; }
        public override string ToString() => $"Center: {c}, Extents: {e}";
    }
}
