// Stand-in for the Unity engine, which can't run here: logging, native arrays and the attributes and namespaces
// the importer names.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }
}

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp = 2
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] _items;

        public NativeArray(T[] array, Allocator allocator)
        {
            _items = (T[])array.Clone();
        }

        public T[] ToArray() => (T[])_items.Clone();

        public void Dispose() => _items = null;
    }
}

namespace AOT
{
    /// <summary>
    /// Marks a static method that native code calls back into.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
