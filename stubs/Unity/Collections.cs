// Stand-in for the engine's Unity.Collections: containers backed by managed ones, nothing to free.
namespace Unity.Collections;

public enum Allocator { Temp, TempJob }

public class ReadOnlyAttribute : Attribute { }

public class NativeList<T> : List<T>
{
    public NativeList(Allocator allocator) { }
    public int Length => Count;
    public void Dispose() { }
}

public class NativeArray<T> : List<T>
{
    internal NativeArray(IEnumerable<T> items) : base(items) { }
    public void Dispose() { }
}

public struct FixedString64
{
    string value;
    public static implicit operator FixedString64(string value) => new() { value = value };
    public override string ToString() => value ?? "";
}
