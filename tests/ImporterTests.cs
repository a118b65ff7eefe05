/*
 * Tests the importer end to end with xUnit. Each test loads sample files from a data folder beside
 * the test binaries through AssimpImporter.Load. It then compares the built hierarchy, meshes,
 * skinning, materials, textures, clips, logging, unloading and transform helpers with values known
 * for those files. The AssertClose helpers compare positions and colours within 1e-4 and rotations
 * within 0.01 degrees. A few tests call the native import directly and release each such scene
 * with aiReleaseImport.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// assimp's log stream is global, so models are never loaded in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Assimp.Tests
{
    public class ImporterTests
    {
        /// <summary>
        /// Sample files are looked up in a data folder under the directory the tests run from, so
        /// they must be copied beside the test binaries.
        /// </summary>
        private static string DataPath(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

        private static void AssertClose(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");
        }

        /// <summary>
        /// Quaternion.Angle takes the absolute dot product, so q and -q, which are the same
        /// rotation, pass as equal.
        /// </summary>
        private static void AssertClose(Quaternion expected, Quaternion actual)
        {
            Assert.True(Quaternion.Angle(expected, actual) < 0.01f, $"expected {expected}, got {actual}");
        }

        private static void AssertClose(Color expected, Color actual)
        {
            Assert.Equal(new[] { expected.r, expected.g, expected.b, expected.a }, new[] { actual.r, actual.g, actual.b, actual.a }, (a, b) => Math.Abs(a - b) < 1e-4f);
        }

        [Fact]
        public void LoadBuildsTheHierarchyInLeftHandedSpace()
        {
            var container = AssimpImporter.Load(DataPath("skinned.gltf"));

            // The container is named after the file without its extension. The node named Root is
            // mapped onto the container's own GameObject, so Body hangs directly under the
            // container's transform.
            Assert.Equal("skinned", container.name);
            Assert.Same(container.gameObject, container.Objects["Root"]);
            var body = container.Objects["Body"].transform;
            Assert.Same(container.transform, body.parent);
            AssertClose(new Vector3(-1f, 2f, 3f), body.localPosition);
            AssertClose(new Quaternion(0f, -0.7071068f, 0f, 0.7071068f), body.localRotation);
            var hip = container.Objects["Hip"].transform;
            AssertClose(new Vector3(-1f, 2f, 2.5f), hip.localPosition);
            AssertClose(new Quaternion(0.2705981f, -0.6532815f, -0.2705981f, 0.6532815f), hip.localRotation);
            Assert.Same(hip, container.Objects["Spine"].transform.parent);
        }

        [Fact]
        public void EachNodeGetsOneMeshWithASubmeshAndMaterialPerSceneMesh()
        {
            var container = AssimpImporter.Load(DataPath("model.obj"));

            var quad = container.Objects["Quad"];
            var mesh = quad.GetComponent<MeshFilter>().mesh;
            Assert.Equal(new[] { "Red", "Glass" }, quad.GetComponent<MeshRenderer>().materials.Select(material => material.name));
            Assert.Equal(2, mesh.subMeshCount);
            // Indices are sorted before comparing, so only the set of vertices each submesh uses
            // is checked, not the order of a triangle's corners. The second submesh's 3, 4, 5 show
            // that both submeshes share one vertex list.
            Assert.Equal(new[] { 0, 1, 2 }, mesh.GetIndices(0).OrderBy(index => index));
            Assert.Equal(new[] { 3, 4, 5 }, mesh.GetIndices(1).OrderBy(index => index));
            Assert.Contains(new Vector3(-1f, 1f, 0f), mesh.vertices);
            // The file has no normals, so they are recalculated from the triangles.
            Assert.Equal(6, mesh.normals.Length);
            Assert.All(mesh.normals, normal => AssertClose(new Vector3(0f, 0f, 1f), normal));

            // The mesh's address of its vertices points at the native vertex array.
            var scene = Assimp.aiImportFileExWithProperties(DataPath("model.obj"), 0, IntPtr.Zero, IntPtr.Zero);
            var first = Marshalling.GetValue<aiScene>(scene).Value.Meshes[0];
            Assert.Equal(first.Vertices, Marshalling.GetList<aiVector3D>(first.VerticesPtr, first.Vertices.Count));
            Assimp.aiReleaseImport(scene);
        }

        [Fact]
        public void SkinnedMeshesGetBonesBindPosesAndWeights()
        {
            var container = AssimpImporter.Load(DataPath("skinned.gltf"));

            var renderer = container.Objects["Body"].GetComponent<SkinnedMeshRenderer>();
            var hip = container.Objects["Hip"].transform;
            Assert.Equal(new[] { hip, container.Objects["Spine"].transform }, renderer.bones);
            Assert.Same(hip, renderer.rootBone);
            var mesh = renderer.sharedMesh;
            AssertClose(new Vector3(1f, 0f, 0f), mesh.bindposes[0].GetPosition());
            AssertClose(new Vector3(0f, -1f, 0f), mesh.bindposes[1].GetPosition());
            // The bones-per-vertex counts 1, 1 and 2 add up to the four weights below. Vertex 0
            // takes bone 0 at 1, and vertex 1 takes bone 1 at 1. Vertex 2 takes bone 1 at 0.75 and
            // then bone 0 at 0.25, heaviest first, as Unity's SetBoneWeights requires.
            Assert.Equal(new byte[] { 1, 1, 2 }, mesh.GetBonesPerVertex().ToArray());
            var weights = mesh.GetAllBoneWeights().ToArray();
            Assert.Equal(new[] { 0, 1, 1, 0 }, weights.Select(weight => weight.boneIndex));
            Assert.Equal(new[] { 1f, 1f, 0.75f, 0.25f }, weights.Select(weight => weight.weight));

            // Body's second submesh lists Spine before Hip and its first lists Hip alone; Prop's
            // second submesh has no bones.
            var split = AssimpImporter.Load(DataPath("split.x"));
            var body = split.Objects["Body"].GetComponent<SkinnedMeshRenderer>();
            // Bones from all submeshes are merged into one list ordered Hip, Spine, even though
            // the second submesh lists Spine first. The bind pose at index 1 is Spine's, the same
            // (0, -1, 0) as in the glTF model.
            Assert.Equal(new[] { split.Objects["Hip"].transform, split.Objects["Spine"].transform }, body.bones);
            AssertClose(new Vector3(0f, -1f, 0f), body.sharedMesh.bindposes[1].GetPosition());
            // Each weight's bone index points into the merged list, so the second submesh's Spine
            // weights read 1 rather than the 0 they have in that submesh's own list.
            Assert.Equal(new[] { 0, 0, 0, 1, 1, 0 }, body.sharedMesh.GetAllBoneWeights().ToArray().Select(weight => weight.boneIndex));
            Assert.NotNull(split.Objects["Prop"].GetComponent<MeshRenderer>());
        }

        [Fact]
        public void MaterialsTakeColoursOpacityShadingAndPbrValues()
        {
            var obj = AssimpImporter.Load(DataPath("model.obj"));

            var red = obj.Materials.Single(material => material.name == "Red");
            AssertClose(new Color(0.1f, 0.5f, 0.9f, 1f), red.color);
            Assert.True(red.IsKeywordEnabled("_EMISSION"));
            AssertClose(new Color(0.2f, 0.3f, 0.4f, 1f), red.GetColor("_EmissionColor"));
            Assert.Equal("Evvavo/Assimp (Standard)", red.shader.name);
            // The values 2000, 3000 and 2450 checked in this test are RenderQueue's Geometry,
            // Transparent and AlphaTest. They belong to the opaque, alpha-blended and alpha-tested
            // materials.
            Assert.Equal(2000, red.renderQueue);
            var glass = obj.Materials.Single(material => material.name == "Glass");
            Assert.Equal(0.5f, glass.color.a, 4);
            Assert.True(glass.IsKeywordEnabled("_ALPHABLEND_ON"));
            Assert.Equal(3000, glass.renderQueue);
            Assert.Equal(0f, glass.GetFloat("_ZWrite"));
            Assert.Equal("Evvavo/Assimp (Unlit)", glass.shader.name);

            var metal = AssimpImporter.Load(DataPath("skinned.gltf")).Materials.Single(material => material.name == "Metal");
            Assert.Equal(0.25f, metal.GetFloat("_Metallic"), 4);
            Assert.Equal(0.7f, metal.GetFloat("_Glossiness"), 4);
            Assert.True(metal.IsKeywordEnabled("_ALPHATEST_ON"));
            Assert.Equal("TransparentCutout", metal.GetTag("RenderType", false));
            Assert.Equal(0.4f, metal.GetFloat("_Cutoff"), 4);
            Assert.Equal(2450, metal.renderQueue);
            Assert.Equal(2f, metal.GetFloat("_Cull"));
        }

        [Fact]
        public void TexturesAreLoadedFromTheSceneOrBesideTheModelOnly()
        {
            var metal = AssimpImporter.Load(DataPath("skinned.gltf")).Materials.Single(material => material.name == "Metal");
            // Metal's 3 by 1 texture is decoded from data in the glTF scene. The OBJ's texture is
            // read from texture.png beside the model and recorded in ExternalTexturePaths.
            Assert.Equal((3, 1), (metal.mainTexture.width, metal.mainTexture.height));

            var obj = AssimpImporter.Load(DataPath("model.obj"));
            Assert.Equal(new[] { DataPath("texture.png") }, obj.ExternalTexturePaths);
            var emission = obj.Materials.Single(material => material.name == "Red").GetTexture("_EmissionMap");
            Assert.Equal((2, 2), (emission.width, emission.height));

            // "../texture.png" lies outside the model's folder.
            var outside = AssimpImporter.Load(DataPath(Path.Combine("sub", "outside.obj")));
            // A path that leaves the model's folder is neither loaded nor recorded, so the
            // material has no main texture.
            Assert.Empty(outside.ExternalTexturePaths);
            Assert.Null(outside.Materials.Single(material => material.name == "Outside").mainTexture);

            Assert.Null(TextureImporter.LoadTexture(DataPath("missing.png")));
        }

        [Fact]
        public void AnimationsBecomeLegacyClipsThatMoveTheKeyedObjects()
        {
            var container = AssimpImporter.Load(DataPath("skinned.gltf"));

            var clip = Assert.Single(container.AnimationClips);
            // The clip is attached to an Animation on the container's root, set as its default
            // clip and registered under its name, with automatic playback turned off.
            var animation = container.gameObject.GetComponent<Animation>();
            Assert.Same(clip, animation.clip);
            Assert.Same(clip, animation.GetClip("Bend"));
            Assert.True(clip.legacy);
            Assert.False(animation.playAutomatically);
            var spine = container.Objects["Spine"].transform;
            // The scale track is constant, so it sets no curve and this scale stays.
            spine.localScale = new Vector3(2f, 2f, 2f);

            // Paths in the clip are relative to the object passed here, so sampling on the
            // container's root reaches Spine through its path.
            clip.SampleAnimation(container.gameObject, 1f);

            AssertClose(new Vector3(-0.5f, 2f, 0f), spine.localPosition);
            AssertClose(new Quaternion(0f, -0.7071068f, 0f, 0.7071068f), spine.localRotation);
            AssertClose(new Vector3(2f, 2f, 2f), spine.localScale);

            // The .x file gives no ticks per second, so its 50 ticks take 2 s at 25 a second.
            var split = AssimpImporter.Load(DataPath("split.x"));
            var move = Assert.Single(split.AnimationClips);
            Assert.Equal(2f, move.length);
            move.SampleAnimation(split.gameObject, 1f);
            AssertClose(new Vector3(-1f, 1f, 0f), split.Objects["Spine"].transform.localPosition);
        }

        [Fact]
        public void FilesThatCannotBeReadGiveNullAndLogTheNativeError()
        {
            // A random name in the temp folder keeps runs apart. The .unknown extension and
            // plain-text content give assimp a file it can open but has no reader for.
            var unreadable = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.unknown");
            File.WriteAllText(unreadable, "not a model");
            var log = new StringWriter();
            var standardError = Console.Error;
            // Debug in these stubs writes to Console.Error, so Console.Error is swapped for a
            // StringWriter to capture the native log lines. The finally block puts it back and
            // deletes the file even when an assertion fails.
            Console.SetError(log);
            try
            {
                Assert.Null(AssimpImporter.Load(DataPath("missing.obj")));
                Assert.Null(AssimpImporter.Load(unreadable));
            }
            finally
            {
                Console.SetError(standardError);
                File.Delete(unreadable);
            }

            Assert.Contains("Error, T0: Unable to open file", log.ToString());
            Assert.Contains("Error, T0: No suitable reader found", log.ToString());
        }

        [Fact]
        public void UnloadDestroysTheAssetsOfEveryLiveContainerOnce()
        {
            var container = AssimpImporter.Load(DataPath("skinned.gltf"));
            var material = container.Materials[0];
            var clip = container.AnimationClips[0];
            var texture = container.Textures[0].Value;
            var destroyed = AssimpImporter.Load(DataPath("model.obj"));
            // A container whose GameObject was destroyed before UnloadAll keeps its materials, as
            // the last assertion checks.
            Object.Destroy(destroyed.gameObject);

            AssimpModelContainer.UnloadAll();

            Assert.False(material);
            Assert.False(clip);
            Assert.False(texture);
            Assert.Null(container.Materials);
            Assert.Null(container.AnimationClips);
            Assert.Null(container.Textures);
            container.Unload();
            AssimpModelContainer.UnloadAll();
            Assert.NotNull(destroyed.Materials);
        }

        [Fact]
        public void RootMatrixTransformFollowsTheAxisMetadata()
        {
            var zUp = Assimp.aiImportFileExWithProperties(DataPath("zup.fbx"), 0, IntPtr.Zero, Assimp.aiCreatePropertyStore());
            try
            {
                var matrix = MetadataImporter.ImportRootMatrixTransform(null, Marshalling.GetValue<aiScene>(zUp).Value).Value;
                // The rows are (1,0,0), (0,0,1) and (0,-1,0). Multiplying the Z-up vector (0,0,1)
                // gives (0,1,0), so the file's up axis becomes y, and its y axis becomes -z.
                var rows = Enumerable.Range(0, 3).Select(row => matrix.GetRow(row)).Select(row => new Vector3(row.x, row.y, row.z)).ToList();
                AssertClose(new Vector3(1f, 0f, 0f), rows[0]);
                AssertClose(new Vector3(0f, 0f, 1f), rows[1]);
                AssertClose(new Vector3(0f, -1f, 0f), rows[2]);
            }
            finally
            {
                Assimp.aiReleaseImport(zUp);
            }

            // Every scene that assimp imports has metadata; one without any gives null.
            Assert.Null(MetadataImporter.ImportRootMatrixTransform(null, default));
        }

        [Fact]
        public void TransformExtensionsWalkTheLoadedHierarchy()
        {
            var container = AssimpImporter.Load(DataPath("skinned.gltf"));
            var spine = container.Objects["Spine"].transform;

            Assert.Same(spine, container.transform.RecursiveFindTransform("Spine"));
            Assert.Same(spine.parent, container.transform.RecursiveFindTransform("Hip"));
            Assert.Null(container.transform.RecursiveFindTransform("Missing"));
            // GetPath starts with the given root's name, here "skinned", unless the flag is true,
            // which leaves that name out.
            Assert.Equal("skinned/Hip/Spine", spine.GetPath(container.transform));
            Assert.Equal("Hip/Spine", spine.GetPath(container.transform, true));
            Assert.Equal(3, spine.GetDepthIndex());
        }
    }
}
