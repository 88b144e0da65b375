// Plain stand-in for the macOS API (ObjCRuntime), for building and running here; on a Mac the programs build against the real SDK.
namespace ObjCRuntime
{
    public readonly struct NativeHandle : IEquatable<NativeHandle>
    {
        public static readonly NativeHandle Zero = default;
        public IntPtr Handle { get; }
        public NativeHandle(IntPtr handle) { Handle = handle; }
        public static implicit operator NativeHandle(IntPtr handle) => new NativeHandle(handle);
        public static implicit operator IntPtr(NativeHandle handle) => handle.Handle;
        public bool Equals(NativeHandle other) => Handle == other.Handle;
        public override bool Equals(object obj) => obj is NativeHandle other && Equals(other);
        public override int GetHashCode() => Handle.GetHashCode();
        public override string ToString() => "0x" + Handle.ToString("x");
    }

    public class Selector : IEquatable<Selector>
    {
        public Selector(string name) { Name = name; }
        public string Name { get; }
        public bool Equals(Selector other) => other != null && other.Name == Name;
        public override bool Equals(object obj) => Equals(obj as Selector);
        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
        public override string ToString() => Name;
    }

    public class Class
    {
        public Class(Type type) { Type = type; }
        public Type Type { get; }
        public string Name => Foundation.RegisterAttribute.NameOf(Type);
    }

    public enum ArgumentSemantic
    {
        /// <summary>
        /// Only None and Copy are declared; the real enum also has Assign, Retain, Weak, Strong and
        /// UnsafeUnretained.
        /// </summary>
        None = -1,
        Copy = 1,
    }
}
