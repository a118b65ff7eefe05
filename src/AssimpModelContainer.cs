/*
 * Holds the Unity objects produced by one import and tracks every live container in a static list
 * so they can all be unloaded at once. Awake and OnDestroy keep that list in step with the
 * component's lifetime. Unload destroys the materials, clips and textures the container owns and
 * sets those fields to null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assimp
{
    public class AssimpModelContainer : MonoBehaviour
    {
        /// <summary>
        /// Keys are node names; a repeated name is stored with a GUID suffix.
        /// </summary>
        public Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();
        /// <summary>
        /// Maps each object that carries meshes to the scene mesh indices of its node.
        /// </summary>
        public Dictionary<GameObject, List<uint>> Renderers = new Dictionary<GameObject, List<uint>>();
        public Material[] Materials;
        public List<AnimationClip> AnimationClips = new List<AnimationClip>();
        /// <summary>
        /// Entries are keyed by the path string a material referenced, so several materials naming
        /// the same path share one texture.
        /// </summary>
        public List<KeyValuePair<string, Texture>> Textures = new List<KeyValuePair<string, Texture>>();

        public string ModelPath;
        public List<string> ExternalTexturePaths = new List<string>();

        static List<AssimpModelContainer> _containers = new List<AssimpModelContainer>();

        private void Awake()
        {
            _containers.Add(this);
        }

        /// <summary>
        /// Objects, Renderers, ExternalTexturePaths and the GameObject itself are left as they are.
        /// Afterwards Materials, AnimationClips and Textures are null, so any later access must
        /// handle null.
        /// </summary>
        public void Unload()
        {
            if (Materials != null)
            {
                foreach (var material in Materials)
                {
                    if (material)
                    {
                        Destroy(material);
                    }
                }

                Materials = null;
            }

            if (this.AnimationClips != null)
            {
                foreach (var clip in AnimationClips)
                {
                    if (clip)
                    {
                        Destroy(clip);
                    }
                }

                AnimationClips = null;
            }

            if (this.Textures != null)
            {
                foreach (var texture in Textures)
                {
                    if (texture.Value)
                    {
                        Destroy(texture.Value);
                    }
                }

                Textures = null;
            }
        }

        public static void UnloadAll()
        {
            if (_containers == null || _containers.Count == 0) return;

            // Unload does not change the list, so iterating it here stays valid; containers that
            // were destroyed fail the Unity null check and are skipped.
            foreach (var container in _containers)
            {
                if (container)
                {
                    container.Unload();
                }
            }

            _containers.Clear();
        }

        private void OnDestroy()
        {
            _containers.Remove(this);
        }
    }
}
