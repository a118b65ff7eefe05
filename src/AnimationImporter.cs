/*
 * Turns each scene animation into a legacy Unity AnimationClip and attaches all of them to one
 * Animation component on the model's root object. For each channel, the node name is looked up in
 * the container's Objects map, which the hierarchy import fills and so must run first. The node's
 * transform path relative to the model root becomes the curve binding, and position, rotation and
 * scale keys become one curve per component. Channels whose keys never change add nothing to the
 * clip, and each clip is both registered with the Animation component and added to the container's
 * AnimationClips list.
 */
using System.Linq;
using UnityEngine;

namespace Assimp
{
    public static class AnimationImporter
    {
        public static void Import(AssimpModelContainer model, aiScene sceneObject)
        {
            if (sceneObject.Animations == null)
            {
                return;
            }

            var animation = model.gameObject.AddComponent<Animation>();
            // Clips are only stored here; nothing plays until a caller starts one by name.
            animation.playAutomatically = false;
            foreach (var aiAnimation in sceneObject.Animations)
            {
                var clip = new AnimationClip();
                clip.name = aiAnimation.Name;
                // Legacy clips are required because they are played by the legacy Animation
                // component added above rather than by an Animator.
                clip.legacy = true;
                foreach (var aiAnimationChannel in aiAnimation.Channels)
                {
                    // Channels naming a node with no matching entry are skipped. Because the
                    // hierarchy import adds a suffix to repeated node names, a channel only
                    // reaches the first node bearing that name.
                    if (!model.Objects.TryGetValue(aiAnimationChannel.Name, out var gameObject))
                    {
                        continue;
                    }
                    // The path is taken relative to the model root, the object that carries the
                    // Animation component, so the bindings resolve against the imported hierarchy.
                    var path = gameObject.transform.GetPath(model.transform, true);
                    
                    ProcessLocalPosition(aiAnimationChannel, aiAnimation, clip, path);
                    ProcessLocalRotation(aiAnimationChannel, aiAnimation, clip, path);
                    ProcessLocalScale(aiAnimationChannel, aiAnimation, clip, path);
                }

                // The first clip processed becomes the default clip; later clips leave it
                // unchanged.
                if (!animation.clip)
                {
                    animation.clip = clip;
                }

                // Ensure quaternion continuity.
                clip.EnsureQuaternionContinuity();
                animation.AddClip(clip, clip.name);
                model.AnimationClips.Add(clip);
            }
        }

        /// <summary>
        /// Writes the three scale curves only when some key differs from the first by more than
        /// Mathf.Epsilon. An empty key list leaves constantValue at its default, skips the loop and
        /// adds nothing. Scale values are used as stored, without the handedness conversion that
        /// position and rotation receive.
        /// </summary>
        private static void ProcessLocalScale(aiNodeAnim aiAnimationChannel, aiAnimation aiAnimation, AnimationClip animationClip, string path)
        {
            var isConstant = true;
            var constantValue = aiAnimationChannel.ScaleKeys.FirstOrDefault().Value;
            //Apply transform
            var xScaleAnimationCurve = new AnimationCurve();
            var yScaleAnimationCurve = new AnimationCurve();
            var zScaleAnimationCurve = new AnimationCurve();
            foreach (var vectorKey in aiAnimationChannel.ScaleKeys)
            {
                var value = vectorKey.Value;
                if (Vector3.Distance(constantValue, value) > Mathf.Epsilon)
                {
                    isConstant = false;
                }
                // Assimp key times are in ticks, and dividing by ticks per second gives seconds:
                // tick 48 at 24 ticks per second becomes a key at 2.0 s.
                var keyTime = (float)(vectorKey.Time / aiAnimation.TicksPerSeconds);
                xScaleAnimationCurve.AddKey(keyTime, value.x);
                yScaleAnimationCurve.AddKey(keyTime, value.y);
                zScaleAnimationCurve.AddKey(keyTime, value.z);
            }

            if (!isConstant)
            {
                animationClip.SetCurve(path, typeof(Transform), "localScale.x", xScaleAnimationCurve);
                animationClip.SetCurve(path, typeof(Transform), "localScale.y", yScaleAnimationCurve);
                animationClip.SetCurve(path, typeof(Transform), "localScale.z", zScaleAnimationCurve);
            }
        }

        private static void ProcessLocalRotation(aiNodeAnim aiAnimationChannel, aiAnimation aiAnimation, AnimationClip animationClip, string path)
        {
            var isConstant = true;
            // The first key, converted to Unity's handedness, is the reference that every key is
            // compared against.
            var constantValue = LeftHandedSystem.GetQuaternion(aiAnimationChannel.RotationKeys.FirstOrDefault().Value);
            //Apply transform
            var xRotationAnimationCurve = new AnimationCurve();
            var yRotationAnimationCurve = new AnimationCurve();
            var zRotationAnimationCurve = new AnimationCurve();
            var wRotationAnimationCurve = new AnimationCurve();
            foreach (var quatKey in aiAnimationChannel.RotationKeys)
            {
                var value = LeftHandedSystem.GetQuaternion(quatKey.Value);
                // The test uses the angle between the two rotations, so any key more than
                // Mathf.Epsilon degrees away from the first makes the curves necessary.
                if (Quaternion.Angle(value, constantValue) > Mathf.Epsilon)
                {
                    isConstant = false;
                }
                var keyTime = (float)(quatKey.Time / aiAnimation.TicksPerSeconds);
                // Each quaternion component gets its own curve and is interpolated on its own,
                // which is why the clip is passed through EnsureQuaternionContinuity before it is
                // stored.
                xRotationAnimationCurve.AddKey(keyTime, value.x);
                yRotationAnimationCurve.AddKey(keyTime, value.y);
                zRotationAnimationCurve.AddKey(keyTime, value.z);
                wRotationAnimationCurve.AddKey(keyTime, value.w);
            }

            if (!isConstant)
            {
                animationClip.SetCurve(path, typeof(Transform), "localRotation.x", xRotationAnimationCurve);
                animationClip.SetCurve(path, typeof(Transform), "localRotation.y", yRotationAnimationCurve);
                animationClip.SetCurve(path, typeof(Transform), "localRotation.z", zRotationAnimationCurve);
                animationClip.SetCurve(path, typeof(Transform), "localRotation.w", wRotationAnimationCurve);
            }
        }

        private static void ProcessLocalPosition(aiNodeAnim aiAnimationChannel, aiAnimation aiAnimation, AnimationClip animationClip, string path)
        {
            var isConstant = true;
            // Positions are converted to Unity's handedness both here and for each key, so the
            // constancy test compares converted values.
            var constantValue = LeftHandedSystem.GetVector3(aiAnimationChannel.PositionKeys.FirstOrDefault().Value);
            //Apply transform
            var xPositionAnimationCurve = new AnimationCurve();
            var yPositionAnimationCurve = new AnimationCurve();
            var zPositionAnimationCurve = new AnimationCurve();
            foreach (var vectorKey in aiAnimationChannel.PositionKeys)
            {
                var value = LeftHandedSystem.GetVector3(vectorKey.Value);
                if (Vector3.Distance(constantValue, value) > Mathf.Epsilon)
                {
                    isConstant = false;
                }
                var keyTime = (float)(vectorKey.Time / aiAnimation.TicksPerSeconds);
                xPositionAnimationCurve.AddKey(keyTime, value.x);
                yPositionAnimationCurve.AddKey(keyTime, value.y);
                zPositionAnimationCurve.AddKey(keyTime, value.z);
            }

            // A channel with a single key, or with all keys equal, adds no position curves and
            // leaves the object's imported local position in place.
            if (!isConstant)
            {
                animationClip.SetCurve(path, typeof(Transform), "localPosition.x", xPositionAnimationCurve);
                animationClip.SetCurve(path, typeof(Transform), "localPosition.y", yPositionAnimationCurve);
                animationClip.SetCurve(path, typeof(Transform), "localPosition.z", zPositionAnimationCurve);
            }
        }
    }
}
