// Stand-in for the engine's Unity.Mathematics.
namespace Unity.Mathematics;

public struct float3
{
    public float x, y, z;
    public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static float3 operator +(float3 a, float3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static float3 operator -(float3 a, float3 b) => a + -b;
    public static float3 operator -(float3 a) => a * -1;
    public static float3 operator *(float3 a, float b) => new(a.x * b, a.y * b, a.z * b);
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public bool Equals(float3 other) => x == other.x && y == other.y && z == other.z;
    /// <summary>
    /// Prints as (1, 0, 3) with at most two decimals; Unity's float3 prints as float3(1f, 0f, 3f).
    /// </summary>
    public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
}

public struct float4
{
    public float x, y, z, w;
    public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
}

public struct quaternion
{
    public float4 value;
    public quaternion(float x, float y, float z, float w) { value = new(x, y, z, w); }
    public static quaternion identity => new(0, 0, 0, 1);
    public static implicit operator quaternion(float4 value) => new() { value = value };
}

public static class math
{
    public static float distance(float3 a, float3 b) => MathF.Sqrt(dot(a - b, a - b));
    public static float3 round(float3 v) => new(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z));
    public static float3 lerp(float3 a, float3 b, float t) => a + (b - a) * t;
    public static float4 lerp(float4 a, float4 b, float t) => new(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);

    public static float4 normalize(float4 v) => lerp(default, v, 1 / MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z + v.w * v.w));

    public static float3 mul(quaternion q, float3 v)
    {
        var u = new float3(q.value.x, q.value.y, q.value.z);
        var t = cross(u, v) * 2;
        return v + t * q.value.w + cross(u, t);
    }

    static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    static float3 cross(float3 a, float3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
}

public struct Random
{
    uint state;
    public Random(uint seed) { state = seed; }
    uint Next() { state ^= state << 13; state ^= state >> 17; state ^= state << 5; return state; }
    public int NextInt() => (int)Next();
    public int NextInt(int max) => (int)((ulong)Next() * (uint)max >> 32);
}
