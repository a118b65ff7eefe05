/*
 * Turns groups of scene meshes into Unity renderers. For each GameObject in the container's
 * renderer map, CreateMesh merges the listed scene meshes into one Mesh with one submesh per scene
 * mesh, in list order. AddRenderer then attaches a plain MeshRenderer, or a SkinnedMeshRenderer
 * with bones, bind poses and weights when every vertex received a weight. Materials are chosen per
 * submesh from the container's material list by each scene mesh's material index. Bone transforms
 * are looked up by name in the container's objects, so both must already be filled when Import
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assimp;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using Matrix4x4 = UnityEngine.Matrix4x4;

namespace Assimp
{
    public static class RendererImporter
    {
        public static void Import(AssimpModelContainer container, aiScene scene)
        {
            foreach (var renderer in container.Renderers)
            {
                AddRenderer(renderer.Key, renderer.Value, container, scene);
            }
        }

        private static void AddMeshRenderer(GameObject gameObject, List<uint> meshes,AssimpModelContainer container, aiScene scene , Mesh targetMesh)
        {
            // materials[index] below lines up with submesh index, because CreateMesh creates
            // submesh i from meshes[i].
            gameObject.AddComponent<MeshFilter>().mesh = targetMesh;
            var meshRenderer = gameObject.AddComponent<MeshRenderer>();
         
            Material[] materials = new Material[meshes.Count];
            for (var index = 0; index < meshes.Count; index++)
            {
                var meshIndex = meshes[index];
                var meshObject = scene.Meshes[(int)meshIndex];

                materials[index] = container.Materials[meshObject.MaterialIndex];
            }

            meshRenderer.materials = materials;
        }
        
        /// <summary>
        /// Builds only the renderer and its materials; the caller assigns the mesh, bones and root
        /// bone afterwards.
        /// </summary>
        private static SkinnedMeshRenderer AddSkinnedMeshRenderer(GameObject gameObject, List<uint> meshes,AssimpModelContainer container, aiScene scene)
        {
            var skinMeshRenderer= gameObject.AddComponent<SkinnedMeshRenderer>();
            // Makes Unity recompute bounds from the animated pose every frame, so culling follows
            // the skinned shape.
            skinMeshRenderer.updateWhenOffscreen = true;
            
            Material[] materials = new Material[meshes.Count];
            for (var index = 0; index < meshes.Count; index++)
            {
                var meshIndex = meshes[index];
                var meshObject = scene.Meshes[(int)meshIndex];

                materials[index] = container.Materials[meshObject.MaterialIndex];
            }

            skinMeshRenderer.materials = materials;
            return skinMeshRenderer;
        }
        
        /// <summary>
        /// Meshes must be non-empty, because meshes[0] is read unconditionally. Skinning is decided
        /// only by whether the first mesh has bones; a later mesh without bones leaves its vertices
        /// unweighted.
        /// </summary>
        private static void AddRenderer(GameObject targetGameObject, List<uint> meshes, AssimpModelContainer container, aiScene scene)
        {
            var mesh = CreateMesh(meshes, scene);
            var firstMesh = scene.Meshes[(int)meshes[0]];
            

            if (firstMesh.Bones != null)
            {
                // One slot per vertex of the combined mesh; slots stay null until some bone gives
                // that vertex a weight.
                var vertices = new AttachedToBoneVertex[mesh.vertices.Length];

                // Bones are indexed by name in the order they first appear in the meshes, so meshes
                // that list different bones, or the same bones in another order, share one array.
                var boneNames = meshes.SelectMany(meshIndex => scene.Meshes[(int)meshIndex].Bones ?? new List<aiBone>()).Select(bone => bone.Name).Distinct().ToList();
                var bonesElements = new Transform[boneNames.Count];
                Transform rootBone = null;
                // Indexed by the same boneIndex as bonesElements; a bone listed by several meshes
                // keeps the offset matrix from the last mesh that lists it.
                var bindPoses = new Matrix4x4[boneNames.Count];
                // Number of vertices in earlier meshes, which turns a mesh-local VertexId into a
                // combined index: if mesh 0 has 100 vertices, vertex 5 of mesh 1 becomes 105.
                var offsetVertex = 0;
                for (int i = 0; i < meshes.Count; i++)
                {
                    var meshIndex = meshes[i];
                    var currentMesh = scene.Meshes[(int)meshIndex];
                    for (var index = 0; index < (currentMesh.Bones?.Count ?? 0); index++)
                    {
                        var aiBone = currentMesh.Bones[index];
                        var boneIndex = boneNames.IndexOf(aiBone.Name);
                        if (aiBone.Weights != null)
                        {
                            // offset would only be useful when there will be more than one skinned mesh with bones
                            foreach (var vertexWeight in aiBone.Weights)
                            {
                                // Weights at or below Mathf.Epsilon are dropped, so a vertex whose
                                // only weights are that small counts as unweighted.
                                if (vertexWeight.Weight <= Mathf.Epsilon)
                                {
                                    continue;
                                }

                                var vertexIndex = vertexWeight.VertexId + offsetVertex;
                                if (vertices[vertexIndex] == null)
                                {
                                    vertices[vertexIndex] = new AttachedToBoneVertex();
                                }

                                vertices[vertexIndex].BonesWeight.Add(new BoneWeight1()
                                    {boneIndex = boneIndex, weight = vertexWeight.Weight});
                                // SetBoneWeights expects each vertex's weights ordered with the
                                // largest first, so the list is re-sorted after every addition.
                                vertices[vertexIndex].BonesWeight.Sort((a, b) => (b.weight < a.weight ? -1:1)); 

                            }
                        }
            
            
                        // The root bone is the matched transform with the smallest hierarchy
                        // depth.
                        if (container.Objects.TryGetValue(aiBone.Name, out var element))
                        {
                            // The !rootBone test is Unity's null check, so the first matched bone
                            // always becomes the initial candidate.
                            if (!rootBone || element.transform.GetDepthIndex() < rootBone.GetDepthIndex())
                            {
                                rootBone = element.transform;
                            }

                            // A bone with no object of the same name leaves a null entry in the
                            // bones array.
                            bonesElements[boneIndex] = element.transform;
                        }

                        bindPoses[boneIndex] = LeftHandedSystem.GetMatrix(aiBone.OffsetMatrix);
                    }

                    // Advances by this mesh's vertex count, matching the order in which CreateMesh
                    // appended vertices.
                    offsetVertex += currentMesh.Vertices.Count;
                }

                // If any vertex received no weight, the mesh is drawn unskinned and all collected
                // weights and bind poses are discarded.
                if (vertices.Any(a => a == null))
                {
                    AddMeshRenderer(targetGameObject, meshes,container, scene, mesh);
                }

                else
                {
                    // Weights are flattened in vertex order, the same order bonesPerVertex uses,
                    // so each vertex's count selects its own run of entries.
                    var bonesWeights = vertices.Where(a => a != null).SelectMany(a => a?.BonesWeight );

                    var skinnedMeshRenderer = AddSkinnedMeshRenderer(targetGameObject, meshes, container, scene);
                    var bonesPerVertex = vertices.Select(a => (byte) (a?.BonesWeight.Count ?? 0));

                    var bonesWeightsNative = new NativeArray<BoneWeight1>(bonesWeights.ToArray(), Allocator.Temp);
                    var bonesPerVertexNative = new NativeArray<byte>(bonesPerVertex.ToArray(),Allocator.Temp);
                    // bonesPerVertex[i] says how many consecutive entries belong to vertex i:
                    // counts [2, 1] with weights [w00, w01, w10] give vertex 0 two weights and
                    // vertex 1 one.
                    mesh.SetBoneWeights(bonesPerVertexNative, bonesWeightsNative);
                    // Bind pose j pairs with bones[j] set below, since both arrays are indexed by
                    // boneIndex.
                    mesh.bindposes = bindPoses;
                    // The Temp native arrays are released only after SetBoneWeights has received
                    // them.
                    bonesWeightsNative.Dispose();
                    bonesPerVertexNative.Dispose();

                    skinnedMeshRenderer.bones = bonesElements;
                    skinnedMeshRenderer.rootBone = rootBone;
                    skinnedMeshRenderer.sharedMesh = mesh;
                }
            }

            else
            {
                AddMeshRenderer(targetGameObject, meshes,container, scene, mesh);
            }
        }
        private static Mesh CreateMesh(List<uint> meshes, aiScene scene)
        {
            // 32-bit indices allow the merged mesh to exceed 65535 vertices.
            Mesh mesh = new Mesh
            {
                indexFormat = IndexFormat.UInt32
            };
            
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector3> uv = new List<Vector3>();
            List<Color> colors = new List<Color>();
            List<List<int>> indices = new List<List<int>>();
            // Set before SetIndices so that every submesh index used below is valid.
            mesh.subMeshCount = meshes.Count;
            bool aiNormalsNotFound = false;
            bool aiUVTextureNotFound = false;
            bool aiColorNotFound = false;
            int blacknessCount = 0;

            for (var index = 0; index < meshes.Count; index++)
            {
                var meshIndex = meshes[index];
                var meshObject = scene.Meshes[(int)meshIndex];
                // Overwritten on each pass, so the mesh ends up named after the last scene mesh.
                mesh.name = meshObject.Name;
                // The combined vertex count before this mesh's vertices, added to its face indices
                // below.
                var indexOffset = vertices.Count;

                vertices.AddRange(meshObject.Vertices.Select( a => LeftHandedSystem.GetVector3(a)));

                if (meshObject.Normals != null)
                {
                    normals.AddRange(meshObject.Normals.Select(a => LeftHandedSystem.GetVector3(a)));
                }
                else
                {
                    // One mesh without normals discards the normals of all the others, since a
                    // partial normal list would not match the vertex count.
                    aiNormalsNotFound = true;
                }

                var aiColorArray = meshObject.GetColors(0);

                if (aiColorArray != null)
                {
                    foreach (var aiColor in aiColorArray)
                    {
                        Color color = aiColor;
                        colors.Add(color);
                        // Counts fully transparent black colours; if every colour is transparent
                        // black, SetColors is skipped below, for example 3 of 3 zero colours.
                        if (color.r == 0 && color.g == 0 && color.b == 0 && color.a == 0)
                        {
                            blacknessCount++;
                        }
                    }
                }
                else
                {
                    aiColorNotFound = true;
                }

                var aiUV = meshObject.GetUV(0);

                // As with normals, one mesh without channel 0 coordinates leaves the whole mesh
                // without UVs.
                aiUVTextureNotFound |= aiUV == null;
                
                if (aiUV != null)
                {
                    uv.AddRange(meshObject.GetUV(0));
                }

                // Face indices are local to the scene mesh, so indexOffset shifts them into the
                // combined vertex list; each mesh's indices become one submesh.
                indices.Add(meshObject.Faces.SelectMany(face => face.Indices.Select(vertexIndex => vertexIndex+indexOffset)).ToList());
                 
            }

            mesh.SetVertices(vertices);
            if (!aiNormalsNotFound)
            {
                mesh.SetNormals(normals);
            }

            if (!aiUVTextureNotFound)
            {
                mesh.SetUVs(0, uv);
            }

            if (!aiColorNotFound && blacknessCount < colors.Count)
            {
                mesh.SetColors(colors);

            }


            for (var index = 0; index < indices.Count; index++)
            {
                var indicesSet = indices[index];
                // Indices are passed as triangle lists, so each submesh's index count has to be a
                // multiple of three.
                mesh.SetIndices(indicesSet, MeshTopology.Triangles, index);
            }
            mesh.subMeshCount = indices.Count;

            if (aiNormalsNotFound)
            {
                // Normals are rebuilt from the triangles when any mesh lacked them, then tangents
                // are derived from those normals.
                mesh.RecalculateNormals();
                mesh.RecalculateTangents();
            }

            return mesh;
        }
    }
}
