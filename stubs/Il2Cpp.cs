// Stand-in for Il2CppInterop and Il2CppSystem: the game's objects are plain .NET objects here, each
// with a native pointer of its own, and the game's collections are the System ones.
using System;
using System.Threading;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        static long _last;
        internal static IntPtr NewPointer() => (IntPtr)Interlocked.Increment(ref _last);

        public Il2CppObjectBase() : this(NewPointer()) { }
        public Il2CppObjectBase(IntPtr pointer) => Pointer = pointer;

        public IntPtr Pointer { get; internal set; }
        /// True once the object is destroyed.
        public bool WasCollected { get; internal set; }
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> : Il2CppObjectBase where T : struct
    {
        readonly T[] _items;
        public Il2CppStructArray(T[] items) => _items = items;
        public int Length => _items.Length;
        public T this[int i] { get => _items[i]; set => _items[i] = value; }
    }
}

namespace Il2CppInterop.Runtime
{
    public static class DelegateSupport
    {
        /// A .NET delegate as the game's delegate type T.
        public static T ConvertDelegate<T>(Delegate d) where T : Il2CppObjectBase => (T)Activator.CreateInstance(typeof(T), d);
    }
}

namespace Il2CppSystem
{
    public class Action<T> : Il2CppObjectBase
    {
        readonly System.Action<T> _call;
        public Action(Delegate call) => _call = (System.Action<T>)call;
        public void Invoke(T arg) => _call(arg);
        public static Action<T> operator +(Action<T> a, Action<T> b) => a == null ? b : b == null ? a : new Action<T>(a._call + b._call);
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
    public class Queue<T> : System.Collections.Generic.Queue<T> { }
    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> { }
}
