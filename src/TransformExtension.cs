/*
 * Extension methods for walking a transform hierarchy: a recursive name search, a slash-separated
 * path up to an ancestor, and a depth count that RendererImporter uses to choose the shallowest
 * bone as root.
 */
using Assimp;
using UnityEngine;

namespace Assimp
{
    public static class TransformExtension
    {
        /// <summary>
        /// This is a depth-first search over descendants. The sender itself is never matched, a
        /// child matches by its own name, and Find on each child also accepts a slash-separated path.
        /// </summary>
        public static Transform RecursiveFindTransform(this Transform sender, string name)
        {
            foreach (Transform t in sender)
            {
                Transform r = t.name == name ? t : t.Find(name);
                if (r)
                {
                    return r;
                }
                else
                {
                    var found = RecursiveFindTransform(t, name);
                    if (found)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walking from C under B under A with to = A gives "A/B/C", or "B/C" with
        /// ignoreDestination; if to is not an ancestor, the path runs up to the scene root.
        /// </summary>
        public static string GetPath(this Transform from, Transform to, bool ignoreDestination = false)
        {
            var path = from.name ?? "";

            var parent = from;
            while (parent && parent != to)
            {
                parent = parent.parent;
                if (!parent) continue;

                if (ignoreDestination && parent == to)
                    break;
                path = parent.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// Counts the transform itself, so a scene root has depth 1 and its child depth 2.
        /// </summary>
        public static int GetDepthIndex(this Transform sender)
        {
            Transform currentParent = sender;
            int currentDepth = 0;
            while (currentParent)
            {
                currentParent = currentParent.parent;
                currentDepth++;
            }
            return currentDepth;
        }
    }
}
