/*
 * Rebuilds the Assimp node tree as GameObjects under the container, converting each node's
 * transform to Unity's handedness. Each object is registered by name and, when its node has
 * meshes, by its mesh indices. The root node is handled on its own: when it has meshes it gets its
 * own child object, and otherwise the container itself stands for it. The root's transform is
 * folded into each of its direct children rather than kept on the root, while deeper nodes use
 * their own local transforms.
 */
using System;
using UnityEngine;

namespace Assimp
{
    public static class HierarchyImporter
    {
        public static void Import(AssimpModelContainer container, aiScene scene)
        {
            if (!scene.RootNode.HasValue)
            {
                return;
            }
            var root = container.transform;

            // A root with meshes gets its own object, so the container's transform is not reused
            // for a renderer; the new object starts at identity under the container.
            if (scene.RootNode.Value.MeshesIndices != null)
            {
                root = new GameObject(scene.RootNode.Value.Name)
                {
                    transform =
                    {
                        parent = container.transform,
                        localPosition = Vector3.zero,
                        localRotation = Quaternion.identity,
                        localScale = Vector3.one
                    }
                }.transform;
            }
            // root.parent is passed so the root keeps its current parent. The root is reset to
            // identity when it has children, because their offset already carries its transform; a
            // childless root keeps its own transform.
            SetupObject(container, root.parent, root.gameObject, scene.RootNode.Value, scene.RootNode.Value.Children != null, UnityEngine.Matrix4x4.identity);
            CreateRootHierarchy(container, root, scene);
        }

        private static void CreateRootHierarchy(AssimpModelContainer container, Transform parent, aiScene scene)
        {
            if (scene.RootNode?.Children == null)
            {
                return;
            }

            foreach (var childNode in scene.RootNode.Value.Children!)
            {
                var child = new GameObject(childNode.Name);

                // The root matrix is premultiplied into each direct child. For example, a root
                // scaled by 0.01 moves a child at local (100,0,0) to (1,0,0), while the root
                // itself stays at scale one.
                SetupObject(container, parent, child, childNode, false, LeftHandedSystem.GetMatrix(scene.RootNode.Value.Transform));
                CreateObjectHierarchy(container, child.transform, childNode);
            }
        }

        private static void CreateObjectHierarchy(AssimpModelContainer container, Transform parent, aiNode? node)
        {
            if (node?.Children == null)
            {
                return;
            }

            foreach (var childNode in node.Value.Children)
            {
                var child = new GameObject(childNode.Name);

                // Below the first level no offset is needed, because parenting already applies the
                // ancestors' transforms.
                SetupObject(container, parent.transform, child, childNode, false, UnityEngine.Matrix4x4.identity);
                CreateObjectHierarchy(container, child.transform, childNode);
            }
        }

        private static void SetupObject(AssimpModelContainer container, Transform parent, GameObject targetObject, aiNode node, bool isRoot, UnityEngine.Matrix4x4 offset)
        {
            targetObject.transform.parent = parent;
            if (!isRoot)
            {
                var nodeTransform = offset * LeftHandedSystem.GetMatrix(node.Transform);
                targetObject.transform.localPosition = nodeTransform.GetPosition();
                targetObject.transform.localRotation = nodeTransform.rotation;
                targetObject.transform.localScale = nodeTransform.lossyScale;
            }
            else
            {
                targetObject.transform.localPosition = Vector3.zero;
                targetObject.transform.localRotation = Quaternion.identity;
                targetObject.transform.localScale = Vector3.one;
            }

            // A repeated name gets a new GUID suffix so the dictionary Add below cannot throw; a
            // lookup by the plain name then finds only the first object.
            var name = container.Objects.ContainsKey(node.Name) ? $"{node.Name}_{Guid.NewGuid()}" : node.Name;

            container.Objects.Add(name, targetObject);

            if (node.MeshesIndices != null)
            {
                container.Renderers.Add(targetObject.gameObject,
                    node.MeshesIndices);
            }
        }
    }
}
