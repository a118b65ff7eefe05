/*
 * Declares the native assimp entry points the importer calls, all with the cdecl convention, plus
 * the log-stream struct and callback delegate that go with aiAttachLogStream. The calls fit
 * together as assimp expects. A property store is created and given integer properties before
 * aiImportFileExWithProperties reads the file. The scene is later freed with aiReleaseImport and
 * the store with aiReleasePropertyStore.
 */
using System;
using System.Runtime.InteropServices;

namespace Assimp
{
    /// <summary>
    /// The native calls of the assimp C library that the importer makes.
    /// </summary>
    public static class Assimp
    {
        private const string LibraryName = "assimp";

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void aiAttachLogStream(IntPtr stream);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void aiDetachAllLogStreams();

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr aiCreatePropertyStore();

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void aiSetImportPropertyInteger(IntPtr store, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, int value);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr aiImportFileExWithProperties([MarshalAs(UnmanagedType.LPUTF8Str)] string file, uint flags, IntPtr fileSystem, IntPtr properties);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void aiReleaseImport(IntPtr scene);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void aiReleasePropertyStore(IntPtr store);
    }

    /// <summary>
    /// Field order and size follow assimp's C struct, a callback pointer and then a user pointer,
    /// because native code reads this struct straight from memory.
    /// </summary>
    public struct aiLogStream
    {
#pragma warning disable 414, 169
        public IntPtr Callback;
        IntPtr user;
#pragma warning restore 414, 169
    }

    public static class aiDelegates
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void aiLogStreamCallback(IntPtr message, IntPtr user);
    }
}
