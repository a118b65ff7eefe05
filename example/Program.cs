/*
 * Loads the model named by the first command-line argument with AssimpImporter.Load and prints
 * what was built: each object's local transform, each renderer's mesh, triangles, materials and
 * bones, each material's settings, and each clip's length. A null container prints "null" and ends
 * the run. UnloadAll runs last, after every list has been read.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Assimp.Example
{
    /// <summary>
    /// Does the host's part: loads the model named on the command line and prints what was built.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var container = AssimpImporter.Load(args[0]);
            if (container == null)
            {
                Console.WriteLine("null");
                return;
            }

            foreach (var (name, gameObject) in container.Objects)
            {
                var transform = gameObject.transform;
                Console.WriteLine($"object {name}: position {transform.localPosition}, rotation {transform.localRotation}, scale {transform.localScale}");
            }

            foreach (var gameObject in container.Renderers.Keys)
            {
                var skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
                // Skinned renderers hold their mesh in sharedMesh, while plain ones keep it on a
                // MeshFilter. The test relies on UnityEngine.Object's bool conversion, which is
                // false when the component is missing.
                var mesh = skinnedMeshRenderer ? skinnedMeshRenderer.sharedMesh : gameObject.GetComponent<MeshFilter>().mesh;
                // Indices come in threes, one group per triangle, so a submesh with 6 indices
                // counts 2 triangles.
                var triangles = Enumerable.Range(0, mesh.subMeshCount).Select(submesh => mesh.GetIndices(submesh).Length / 3);
                var materials = gameObject.GetComponent<Renderer>().materials.Select(material => material.name);
                Console.WriteLine($"renderer {gameObject.name}: {mesh.vertices.Length} vertices, triangles per submesh [{string.Join(", ", triangles)}], materials [{string.Join(", ", materials)}]");
                if (skinnedMeshRenderer)
                {
                    Console.WriteLine($"  bones [{string.Join(", ", skinnedMeshRenderer.bones.Select(bone => bone ? bone.name : "null"))}], root bone {skinnedMeshRenderer.rootBone?.name}");
                }
            }

            // Materials is null once a container has been unloaded, so the loop falls back to an
            // empty array.
            foreach (var material in container.Materials ?? new Material[0])
            {
                var texture = material.mainTexture;
                Console.WriteLine($"material {material.name}: shader {material.shader.name}, color {material.color}, render queue {material.renderQueue}, main texture {(texture ? $"{texture.width}x{texture.height}" : "none")}");
            }

            foreach (var clip in container.AnimationClips)
            {
                Console.WriteLine($"clip {clip.name}: {clip.length} s");
            }

            AssimpModelContainer.UnloadAll();
        }
    }
}
