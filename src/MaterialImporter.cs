/*
 * Creates one Unity material per scene material and configures it by walking that material's
 * Assimp properties in their stored order. Each recognised key sets colours, blend state, metallic
 * and smoothness values, culling, the shader or textures; unrecognised keys are ignored. A texture
 * key resolves to an embedded texture already in the container, to an earlier external load, or to
 * a file found beside the model, which is then loaded and recorded. Some cases read state that
 * others write, so the property order decides the result: opacity reads the diffuse colour,
 * roughness checks for a metallic map, and a diffuse texture resets the colour to white.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assimp
{
    public static class MaterialImporter
    {
        /// <summary>
        /// Created on first use and shared by every normal-map conversion.
        /// </summary>
        private static Material _blitBumpMapMaterial;

        /// <summary>
        /// Shaders are looked up once, when the class is first used; every material starts on the
        /// standard one.
        /// </summary>
        private static Shader _blitBumpMapShader = Shader.Find("Unlit/Blit (Normal)");
        private static Shader _standardShader = Shader.Find("Evvavo/Assimp (Standard)");
        private static Shader _unlitShader = Shader.Find("Evvavo/Assimp (Unlit)");

        public static Material BlitBumpMapMaterial
        {
            get
            {
                // The Unity null check also recreates the material if it has been destroyed.
                if (!_blitBumpMapMaterial)
                {
                    _blitBumpMapMaterial = new Material(_blitBumpMapShader);
                }

                return _blitBumpMapMaterial;
            }
        }
        
        public static void Import(AssimpModelContainer container, aiScene scene)
        {
            if (scene.Materials == null)
            {
                return;
            }

            // The array is indexed the same way as the scene's material list.
            container.Materials = new Material[scene.Materials.Count];

            for (var i = 0; i < scene.Materials.Count; i++)
            {
                var aiMaterial = scene.Materials[i];

                container.Materials[i] = new Material(_standardShader);
                container.Materials[i].enableInstancing = true;
                foreach (var property in aiMaterial.Properties)
                {
                    ImportProperty(container, property, scene, container.Materials[i]);
                }
            }
        }

        private static void ImportProperty(AssimpModelContainer container, aiMaterialProperty property, aiScene scene, Material material)
        {
            switch (property.Key)
            {
                case "$tex.blend": break;

                case "$clr.diffuse":
                {
                    var color = property.GetColorValue();
                    // A colour that cannot be read falls back to white.
                    material.color = color ?? Color.white;
                    break;
                }

                case "$mat.opacity":
                {
                    var opacity = property.GetFloatValue();
                    // A missing value makes the lifted comparison false, so the material goes
                    // opaque. A value of 0.5 sets alpha 0.5 on the current colour and switches to
                    // alpha blending, while 1.0 stays opaque.
                    if (opacity < 1f)
                    {
                        var color = material.color;
                        color.a = opacity.Value;
                        material.color = color;
                        SetBlendAlphaMode(material);
                    }
                    else
                    {
                        SetBlendOpaqueMode(material);
                    }

                    break;
                }

                case "$clr.emissive":
                {
                    // The emission keyword is enabled even when the colour is missing; in that
                    // case black emission is set.
                    material.EnableKeyword("_EMISSION");
                    var color = property.GetColorValue();
                    material.SetColor("_EmissionColor", color ?? Color.black);
                    break;
                }

                case "$mat.reflectivity":
                // Both keys write _Metallic, so whichever comes later in the property list wins.
                case "$mat.metallicFactor":
                {
                    var metallic = property.GetFloatValue();
                    if (metallic.HasValue)
                    {
                        material.SetFloat("_Metallic", metallic.Value);
                    }
                    break;
                }

                case "$mat.roughnessFactor":
                {
                    var gloss = property.GetFloatValue();
                    if (gloss.HasValue)
                    {
                        // Roughness is turned into smoothness unless a metallic map was already
                        // applied. For example, 0.3 without a map gives 0.7, and with a map it
                        // stays 0.3; both results are clamped to the range 0 to 1.
                        var result = Mathf.Clamp01(material.IsKeywordEnabled("_METALLICGLOSSMAP") ? gloss.Value : 1f - gloss.Value);

                        material.SetFloat("_GlossMapScale", result);
                        material.SetFloat("_Glossiness", result);
                    }
                    break;
                }

                case "$mat.glossinessFactor":
                {
                    var gloss = property.GetFloatValue();
                    if (gloss.HasValue)
                    {
                        material.SetFloat("_GlossMapScale", gloss.Value);
                        material.SetFloat("_Glossiness", gloss.Value);
                    }
                    break;
                }

                case "?mat.name":
                {
                    material.name = property.GetStringValue();
                    break;
                }

                case "$mat.gltf.alphaMode":
                {
                    SetAlphaMode(property, material);
                    break;
                }

                case "$mat.gltf.alphaCutoff":
                {
                    var cutoff = property.GetFloatValue();
                    if (cutoff.HasValue)
                    {
                        material.SetFloat("_Cutoff", cutoff.Value);
                    }
                    break;
                }

                case "$mat.twosided":
                {
                    var boolean = property.GetBoolValue();
                    if (boolean.HasValue)
                    {
                        // Two-sided materials turn culling off; all other materials cull back
                        // faces.
                        material.SetFloat("_Cull", boolean.Value ? (int)CullMode.Off : (int)CullMode.Back);
                    }
                    break;
                }

                case "$mat.shadingm":
                {
                    SetShadeMode(property, material);
                    break;
                }

                case "$tex.file":
                {
                    SetTexturePropertyValue(container, property, material);
                    break;
                }

                default:
                    break;
            }
        }

        private static void SetShadeMode(aiMaterialProperty property, Material material)
        {
            // The render queue is saved so the queue chosen by the alpha-mode handling survives
            // the shader change below.
            var renderQueue = material.renderQueue;
            // A missing value gives null and leaves the shader unchanged; modes not listed below
            // also keep the current shader.
            var shadingMode = (aiShadingMode?)Marshalling.GetValue<int>(property.NativeValue);
            if (shadingMode.HasValue)
            {
                switch (shadingMode.Value)
                {
                    case aiShadingMode.aiShadingMode_Flat:
                    case aiShadingMode.aiShadingMode_NoShading:
                        material.shader = _unlitShader;
                        break;
                    case aiShadingMode.aiShadingMode_Gouraud:
                    case aiShadingMode.aiShadingMode_Phong:
                    case aiShadingMode.aiShadingMode_Blinn:
                    case aiShadingMode.aiShadingMode_Toon:
                    case aiShadingMode.aiShadingMode_OrenNayar:
                    case aiShadingMode.aiShadingMode_Minnaert:
                    case aiShadingMode.aiShadingMode_CookTorrance:
                    case aiShadingMode.aiShadingMode_Fresnel:
                    case aiShadingMode.aiShadingMode_PBR_BRDF:
                        material.shader = _standardShader;
                        break;
                }
            }

            material.renderQueue = renderQueue;
        }

        private static void SetAlphaMode(aiMaterialProperty property, Material material)
        {
            // Alpha-mode strings other than the three listed leave the blend state untouched.
            switch (property.GetStringValue())
            {
                case "OPAQUE":
                    SetBlendOpaqueMode(material);
                    break;
                case "MASK":
                    // Cutout keeps depth writes and opaque blending; it relies on the alpha-test
                    // keyword together with the _Cutoff value set by the alphaCutoff key.
                    material.SetOverrideTag("RenderType", "TransparentCutout");
                    material.SetFloat("_SrcBlend", (float)BlendMode.One);
                    material.SetFloat("_DstBlend", (float)BlendMode.Zero);
                    material.SetFloat("_ZWrite", 1);
                    material.EnableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = (int)RenderQueue.AlphaTest;
                    break;
                case "BLEND":
                    SetBlendAlphaMode(material);
                    break;
            }
        }
        private static void SetBlendOpaqueMode(Material material)
        {
            material.SetOverrideTag("RenderType", ""); //definitely trigger new values
            material.SetFloat("_SrcBlend", (float)BlendMode.One);
            material.SetFloat("_DstBlend", (float)BlendMode.Zero);
            material.SetFloat("_ZWrite", 1.0f);
            material.DisableKeyword("_ALPHATEST_ON");
            material.DisableKeyword("_ALPHABLEND_ON");
            material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            material.renderQueue = (int)RenderQueue.Geometry;
        }

        private static void SetBlendAlphaMode(Material material)
        {
            material.SetOverrideTag("RenderType", "Transparent"); //definitely trigger new values
            material.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            material.SetFloat("_DstBlend", (float)BlendMode.OneMinusSrcAlpha);
            // Depth writes are turned off so that surfaces behind a transparent one are still
            // drawn.
            material.SetFloat("_ZWrite", 0.0f);
            material.DisableKeyword("_ALPHATEST_ON");
            material.EnableKeyword("_ALPHABLEND_ON");
            material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            material.renderQueue = (int)RenderQueue.Transparent;
        }

        private static bool IsInsideDirectory(string directoryPath, string filePath)
        {
            try
            {
                // Both paths are made absolute, and the base gets a trailing separator so that a
                // sibling folder such as models2 does not match a base of models. An empty
                // directory means the current directory, and any path error counts as outside.
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(directoryPath) ? "." : directoryPath);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }

                return Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void SetTexturePropertyValue(AssimpModelContainer container, aiMaterialProperty property, Material material)
        {
            var path = property.GetStringValue();

            // Embedded textures have their path given as *n where n is the texture index
            var textureIndex = -1;
            // A path like "*2" selects index 2 directly; a star followed by anything that is not
            // an integer is treated as an ordinary path.
            if (path.StartsWith('*') && int.TryParse(path.Substring(1, path.Length - 1), out var embeddedTextureIndex))
            {
                textureIndex = embeddedTextureIndex;
            }
            else
            {
                // A texture loaded earlier from a file is matched by the exact path string the
                // material used.
                textureIndex = container.Textures.FindIndex(x => x.Key == path);
            }

            if (textureIndex == -1)
            {
                // Try to find the texture in the same directory as the model file
                var modelDirectoryPath = Path.GetDirectoryName(container.ModelPath);
                
                // The referenced path is tried relative to the model's directory first. If that
                // file is missing, or resolves outside that directory, only its file name is tried
                // there.
                var texturePathCombined = Path.Combine(modelDirectoryPath, path);
                if (!File.Exists(texturePathCombined) || !IsInsideDirectory(modelDirectoryPath, texturePathCombined))
                {
                    // Simple fallback: If the texture is included with FBX embedded it gets its path changed, try to find it in the directory.
                    // This might not be ok (duplicate names and what not) but there really is no alternative with FBX.
                    texturePathCombined = Path.Combine(modelDirectoryPath, NonPlatformSpecificPath.GetFileName(path));
                }

                // A file that is found is loaded and stored under the original path string, so
                // later materials using the same path reuse it; its full location is also recorded
                // in ExternalTexturePaths.
                if (File.Exists(texturePathCombined) && IsInsideDirectory(modelDirectoryPath, texturePathCombined))
                {
                    textureIndex = container.Textures.Count;
                    container.Textures.Add(new KeyValuePair<string, Texture>(path, TextureImporter.LoadTexture(texturePathCombined)));
                    container.ExternalTexturePaths.Add(texturePathCombined);
                }
            }

            // Texture references that cannot be resolved are dropped without an error.
            if (textureIndex == -1)
            {
                return;
            }

            switch (property.TextureType)
            {
                case aiTextureType.aiTextureType_DIFFUSE:
                    {
                        material.mainTexture = container.Textures[textureIndex].Value;
                        // The colour is reset to white so it does not tint the texture, which also
                        // discards any alpha set earlier by opacity.
                        material.color = Color.white;
                        break;
                    }

                case aiTextureType.aiTextureType_EMISSIVE:
                    {
                        material.EnableKeyword("_EMISSION");
                        material.SetTexture("_EmissionMap", container.Textures[textureIndex].Value);
                        break;
                    }

                case aiTextureType.aiTextureType_NORMALS:
                    {
                        var textureValue = container.Textures[textureIndex].Value;
                        // A RenderTexture here means an earlier material already converted this
                        // entry, so it is reused rather than converted again.
                        if (container.Textures[textureIndex].Value is RenderTexture)
                        {
                            material.EnableKeyword("_NORMALMAP");
                            material.SetTexture("_BumpMap", textureValue);
                            break;
                        }

                        // Generate normal map to fix flipped green channel issue on certain textures
                        var renderTexture = new RenderTexture(textureValue.width, textureValue.height, 0);
                        // The original is blitted through the bump-map material and the container
                        // entry is replaced with the result. The source texture is then destroyed,
                        // so only the converted texture remains owned by the container.
                        Graphics.Blit(textureValue, renderTexture, BlitBumpMapMaterial);
                        var previous = container.Textures[textureIndex];
                        container.Textures[textureIndex] = new KeyValuePair<string, Texture>(previous.Key, renderTexture);
                        UnityEngine.Object.Destroy(textureValue);

                        material.EnableKeyword("_NORMALMAP");
                        material.SetTexture("_BumpMap", renderTexture);
                        break;
                    }

                case aiTextureType.aiTextureType_METALNESS:
                    {
                        // Once this keyword is on, a later roughness value is used as given rather
                        // than inverted.
                        material.EnableKeyword("_METALLICGLOSSMAP");
                        material.SetTexture("_MetallicGlossMap", container.Textures[textureIndex].Value);
                        material.SetFloat("_Glossiness", 1.0f);
                        break;
                    }

                case aiTextureType.aiTextureType_NONE:
                case aiTextureType.aiTextureType_SPECULAR:
                case aiTextureType.aiTextureType_AMBIENT:
                case aiTextureType.aiTextureType_HEIGHT:
                case aiTextureType.aiTextureType_SHININESS:
                case aiTextureType.aiTextureType_OPACITY:
                case aiTextureType.aiTextureType_DISPLACEMENT:
                case aiTextureType.aiTextureType_LIGHTMAP:
                case aiTextureType.aiTextureType_REFLECTION:
                case aiTextureType.aiTextureType_BASE_COLOR:
                case aiTextureType.aiTextureType_NORMAL_CAMERA:
                case aiTextureType.aiTextureType_EMISSION_COLOR:
                case aiTextureType.aiTextureType_DIFFUSE_ROUGHNESS:
                case aiTextureType.aiTextureType_AMBIENT_OCCLUSION:
                case aiTextureType.aiTextureType_UNKNOWN:
                case aiTextureType.aiTextureType_SHEEN:
                case aiTextureType.aiTextureType_CLEARCOAT:
                case aiTextureType.aiTextureType_TRANSMISSION:
                    // These texture kinds are recognised but not applied; any value outside the
                    // enum throws.
                    break;

                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
