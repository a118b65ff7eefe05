/*
 * Runs one native Assimp import of a file and builds a Unity object tree from the resulting scene.
 * Before the import, a native log stream wired to a managed callback is attached. The scene
 * pointer is then converted to a managed aiScene and passed in turn to the texture, material,
 * hierarchy, renderer and animation importers, each of which fills the same AssimpModelContainer.
 * The order matters: materials look textures up in the container, and animation resolves channels
 * through the objects the hierarchy step registered.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using AOT;
using UnityEngine;

namespace Assimp
{
    public static class AssimpImporter
    {
        /// <summary>
        /// Held here so the delegate is not collected while native code can still call it.
        /// </summary>
        private static readonly aiDelegates.aiLogStreamCallback LogCallback = OnLogReceived;

        /// <summary>
        /// Returns null when the file cannot be parsed. The log stream is detached and its memory
        /// freed, and the native scene released, on every path; exceptions are logged and then
        /// rethrown.
        /// </summary>
        public static AssimpModelContainer Load(string filePath)
        {
            // The aiLogStream struct is built in unmanaged memory so native code can keep its
            // address; only its Callback field is set before the struct is copied back.
            var logger = Marshal.AllocHGlobal(Marshal.SizeOf<aiLogStream>());
            var stream = Marshal.PtrToStructure<aiLogStream>(logger);
            stream.Callback = Marshal.GetFunctionPointerForDelegate(LogCallback);
            Marshal.StructureToPtr(stream, logger, true);
            Assimp.aiAttachLogStream(logger);
            var ptrScene = IntPtr.Zero;
            try
            {
                var propStore = Assimp.aiCreatePropertyStore();
                // Pivot preservation is turned off for FBX through the property store, which is
                // released as soon as the import call returns.
                Assimp.aiSetImportPropertyInteger(propStore, "IMPORT_FBX_PRESERVE_PIVOTS", 0);
                var postProcessFlags = 151126024u;
                ptrScene = Assimp.aiImportFileExWithProperties(filePath, postProcessFlags, IntPtr.Zero, propStore);
                Assimp.aiReleasePropertyStore(propStore);

                if (ptrScene == IntPtr.Zero)
                {
                    DestroyLog(logger);
                    return null;
                }

                // The native scene is marshalled into a managed copy, and the native pointer is
                // still released afterwards.
                var sceneObject = Marshalling.GetValue<aiScene>(ptrScene);
                if (!sceneObject.HasValue)
                {
                    DestroyLog(logger);
                    Assimp.aiReleaseImport(ptrScene);
                    return null;
                }

                // ModelPath is set before the material step, which resolves external texture files
                // relative to the model's directory.
                var container = new GameObject(Path.GetFileNameWithoutExtension(filePath)).AddComponent<AssimpModelContainer>();
                container.ModelPath = filePath;
                TextureImporter.Import(container, sceneObject.Value);
                MaterialImporter.Import(container, sceneObject.Value);
                HierarchyImporter.Import(container, sceneObject.Value);
                RendererImporter.Import(container, sceneObject.Value);
                AnimationImporter.Import(container, sceneObject.Value);
                DestroyLog(logger);
                Assimp.aiReleaseImport(ptrScene);

                return container;
            }
            catch (Exception exception)
            {
                DestroyLog(logger);
                Assimp.aiReleaseImport(ptrScene);
                Debug.LogException(exception);
                throw;
            }
        }

        [MonoPInvokeCallback(typeof(aiDelegates.aiLogStreamCallback))]
        private static void OnLogReceived(IntPtr messagePtr, IntPtr userPtr)
        {
            var message = Marshal.PtrToStringUTF8(messagePtr);

            // Only messages that begin with "Error" reach the Unity console, and they arrive as
            // warnings; all other native log output is dropped.
            if (message.Substring(0, "Error".Length) == "Error")
            {
                Debug.LogWarning(message);
            }
        }

        private static void DestroyLog(IntPtr loggerPtr)
        {
            // All attached streams are detached, not only this one, before the struct memory is
            // freed.
            Assimp.aiDetachAllLogStreams();
            Marshal.FreeHGlobal(loggerPtr);
        }
    }
}
