// Stand-in for the Unity engine, which can't run here: shaders, materials, textures, meshes and renderers keep
// what is set on them; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// The shader whose 'Shader "name"' line stands in a .shader file beside the running program,
        /// or null.
        /// </summary>
        public static Shader Find(string name)
        {
            foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories))
            {
                foreach (var line in File.ReadLines(file))
                {
                    if (line.Trim() == $"Shader \"{name}\"")
                    {
                        return new Shader { name = name };
                    }
                }
            }

            return null;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>();
        private readonly HashSet<string> _keywords = new HashSet<string>();
        private Shader _shader;

        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException(nameof(shader));
        }

        /// <summary>
        /// Assigning a shader resets the render queue to the shader's, Geometry for the shaders here.
        /// </summary>
        public Shader shader
        {
            get => _shader;
            set
            {
                _shader = value;
                renderQueue = (int)RenderQueue.Geometry;
            }
        }

        public int renderQueue { get; set; }
        public bool enableInstancing { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.GetValueOrDefault(name);
        public void SetColor(string name, Color value) => _colors[name] = value;
        public Color GetColor(string name) => _colors.GetValueOrDefault(name);
        public void SetTexture(string name, Texture value) => _textures[name] = value;
        public Texture GetTexture(string name) => _textures.GetValueOrDefault(name);
        public void SetOverrideTag(string tag, string value) => _tags[tag] = value;
        /// <summary>
        /// Only tags set with SetOverrideTag are found here, and searchFallbacks is ignored. Unity
        /// also reads the shader's own tags and, when asked, those of its fallbacks.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks) => _tags.GetValueOrDefault(tag, "");
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Decodes PNG or JPEG data and takes the image's size; false for data that can't be decoded.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                // Only the image size is kept in this stub. Unity also stores the decoded pixels
                // in the texture.
                var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Empty in this stub; Unity uploads the texture's pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>
    /// The renderer: nothing is drawn here.
    /// </summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture destination, Material material)
        {
        }
    }

    public enum MeshTopology
    {
        Triangles = 0
    }

    public struct BoneWeight1
    {
        public int boneIndex;
        public float weight;
    }

    public class Mesh : Object
    {
        private List<int>[] _indices = new List<int>[0];
        private readonly Dictionary<int, List<Vector3>> _uvs = new Dictionary<int, List<Vector3>>();
        private byte[] _bonesPerVertex = new byte[0];
        private BoneWeight1[] _boneWeights = new BoneWeight1[0];

        public IndexFormat indexFormat { get; set; }
        public Vector3[] vertices { get; private set; } = new Vector3[0];
        public Vector3[] normals { get; private set; } = new Vector3[0];
        public Color[] colors { get; private set; } = new Color[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];

        public int subMeshCount
        {
            get => _indices.Length;
            set => Array.Resize(ref _indices, value);
        }

        public void SetVertices(List<Vector3> values) => vertices = values.ToArray();
        public void SetNormals(List<Vector3> values) => normals = values.ToArray();
        public void SetUVs(int channel, List<Vector3> values) => _uvs[channel] = new List<Vector3>(values);
        public void SetColors(List<Color> values) => colors = values.ToArray();
        /// <summary>
        /// Indices are not checked against the vertex count here. Unity refuses indices that point
        /// past the last vertex.
        /// </summary>
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) => _indices[submesh] = new List<int>(indices);
        public int[] GetIndices(int submesh) => _indices[submesh]?.ToArray() ?? new int[0];

        public void SetBoneWeights(NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> weights)
        {
            _bonesPerVertex = bonesPerVertex.ToArray();
            _boneWeights = weights.ToArray();
        }

        public NativeArray<byte> GetBonesPerVertex() => new NativeArray<byte>(_bonesPerVertex, Allocator.Temp);
        public NativeArray<BoneWeight1> GetAllBoneWeights() => new NativeArray<BoneWeight1>(_boneWeights, Allocator.Temp);

        /// <summary>
        /// Each vertex gets the normalised sum of the normals of the triangles that use it.
        /// </summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertices.Length];
            foreach (var indices in _indices)
            {
                for (var i = 0; i + 2 < (indices?.Count ?? 0); i += 3)
                {
                    var a = vertices[indices[i]];
                    var normal = Vector3.Cross(vertices[indices[i + 1]] - a, vertices[indices[i + 2]] - a);
                    for (var corner = 0; corner < 3; corner++)
                    {
                        sums[indices[i + corner]] += normal;
                    }
                }
            }

            normals = Array.ConvertAll(sums, sum => sum.magnitude > 0f ? sum / sum.magnitude : sum);
        }

        /// <summary>
        /// Empty in this stub, so tangents are never set. Unity computes them from the normals and
        /// UVs.
        /// </summary>
        public void RecalculateTangents()
        {
        }
    }

    public class MeshFilter : Component
    {
        /// <summary>
        /// This stub returns the stored mesh itself. Unity's getter duplicates a shared mesh the
        /// first time it is read.
        /// </summary>
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// This stub returns the stored array itself. Unity's getter instantiates the renderer's
        /// materials on first read and returns a new array.
        /// </summary>
        public Material[] materials { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public bool updateWhenOffscreen { get; set; }
        public Transform[] bones { get; set; }
        public Transform rootBone { get; set; }
        public Mesh sharedMesh { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum CullMode
    {
        Off = 0,
        Back = 2
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum RenderQueue
    {
        Geometry = 2000,
        AlphaTest = 2450,
        Transparent = 3000
    }

    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
