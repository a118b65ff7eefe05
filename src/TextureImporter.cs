/*
 * Creates Unity textures from image bytes: Import decodes each embedded scene texture with
 * Texture2D.LoadImage and stores it in the container under its file name, and LoadTexture does the
 * same for a file on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assimp;
using UnityEngine;
using Object = UnityEngine.Object;
using Texture = UnityEngine.Texture;

namespace Assimp
{
    public static class TextureImporter
    {

        public static void Import(AssimpModelContainer model,  aiScene sceneObject)
        {
            // Embedded Textures
            if (sceneObject.Textures == null)
            {
                return;
            }

            // Created only when the scene has embedded textures, so otherwise model.Textures keeps
            // its previous value.
            model.Textures = new List<KeyValuePair<string, Texture>>();
            for (var i = 0; i < sceneObject.Textures.Count; i++)
            {
                var nativeTexture = Marshalling.GetValue<aiTexture>(sceneObject.NativeTextures[i]);
                if (!nativeTexture.HasValue) continue;
                var aiTexture = nativeTexture.Value;
                var textureData = Marshalling.GetBytes(aiTexture.NativePtr, (int) aiTexture.NativeDataSize);

                // The 2 by 2 size is a placeholder; LoadImage resizes the texture to the decoded
                // image.
                var texture = new Texture2D(2, 2);
                texture.LoadImage(textureData);
                texture.Apply();
                model.Textures.Add(new KeyValuePair<string, Texture>(aiTexture.FileName, texture));
            }
        }

        public static Texture LoadTexture(string path)
        {
            if (!File.Exists(path))
            {
                // A missing file gives null instead of an exception.
                return null;
            }
            var texture = new Texture2D(2, 2);
            
            texture.LoadImage(File.ReadAllBytes(path));
            
            texture.Apply();
            
            return texture;
        }
    }
}
