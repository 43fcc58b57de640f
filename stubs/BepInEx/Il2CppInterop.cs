// Stand-in for Il2CppInterop: class injection, delegate conversion, the object wrapper base and struct arrays.
// In this stand-in every object is managed, so these are thin. See README.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.Injection
{
    /// <summary>Registers managed classes with the IL2CPP runtime.</summary>
    public static class ClassInjector
    {
        /// <summary>Nothing to register: the stand-in engine runs managed classes as they are.</summary>
        public static void RegisterTypeInIl2Cpp<T>() where T : class
        {
        }
    }
}

namespace Il2CppInterop.Runtime
{
    /// <summary>Turns managed delegates into the game's delegate types.</summary>
    public static class DelegateSupport
    {
        public static T ConvertDelegate<T>(Delegate @delegate) where T : Delegate =>
            (T)Delegate.CreateDelegate(typeof(T), @delegate.Target, @delegate.Method);
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>Base of every wrapped game object: its native pointer and its IL2CPP class.</summary>
    public class Il2CppObjectBase
    {
        private static long _lastPointer;

        public Il2CppObjectBase()
            : this(IntPtr.Zero)
        {
        }

        public Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer != IntPtr.Zero ? pointer : new IntPtr(Interlocked.Increment(ref _lastPointer));
        }

        public IntPtr Pointer { get; }

        /// <summary>The object's class as IL2CPP names it; here the managed class is that class.</summary>
        public Type GetIl2CppType() => GetType();

        public T? TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>An IL2CPP array of structs.</summary>
    public sealed class Il2CppStructArray<T> where T : unmanaged
    {
        private readonly T[] _items;

        public Il2CppStructArray(long length)
        {
            _items = new T[length];
        }

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }
    }
}
