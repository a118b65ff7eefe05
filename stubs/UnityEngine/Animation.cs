// Stand-in for the Unity engine, which can't run here: legacy animation clips with linear curves that can be
// sampled onto a hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animation : Component
    {
        private readonly Dictionary<string, AnimationClip> _clips = new Dictionary<string, AnimationClip>();

        public bool playAutomatically { get; set; } = true;
        public AnimationClip clip { get; set; }

        public void AddClip(AnimationClip clip, string newName) => _clips[newName] = clip;
        public AnimationClip GetClip(string name) => _clips.GetValueOrDefault(name);
    }

    public class AnimationClip : Object
    {
        private readonly List<(string Path, string Property, AnimationCurve Curve)> _bindings = new List<(string, string, AnimationCurve)>();

        public bool legacy { get; set; }

        public float length => _bindings.Select(binding => binding.Curve.Keys.LastOrDefault().Time).DefaultIfEmpty(0f).Max();

        /// <summary>
        /// Only Transform properties, such as "localPosition.x", are bound here.
        /// </summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            // The type argument is ignored and every curve is treated as a Transform property.
            // Unity uses the type to choose which component the curve drives.
            _bindings.RemoveAll(binding => binding.Path == relativePath && binding.Property == propertyName);
            _bindings.Add((relativePath, propertyName, curve));
        }

        /// <summary>
        /// Flips the sign of each rotation key that points away from the key before it, so that
        /// interpolation takes the short way.
        /// </summary>
        public void EnsureQuaternionContinuity()
        {
            foreach (var path in _bindings.Where(binding => binding.Property == "localRotation.x").Select(binding => binding.Path).ToList())
            {
                var curves = "xyzw".Select(axis => _bindings.Find(binding => binding.Path == path && binding.Property == "localRotation." + axis).Curve).ToArray();
                for (var key = 1; key < curves[0].Keys.Count; key++)
                {
                    if (curves.Sum(curve => curve.Keys[key].Value * curve.Keys[key - 1].Value) < 0f)
                    {
                        foreach (var curve in curves)
                        {
                            curve.Keys[key] = (curve.Keys[key].Time, -curve.Keys[key].Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets each bound property of the object at the curve's path under gameObject to the curve's
        /// value at time.
        /// </summary>
        public void SampleAnimation(GameObject gameObject, float time)
        {
            foreach (var (path, property, curve) in _bindings)
            {
                var target = path == "" ? gameObject.transform : gameObject.transform.Find(path);
                if (!target)
                {
                    continue;
                }

                var member = property.Substring(0, property.Length - 2);
                var axis = "xyzw".IndexOf(property[property.Length - 1]);
                var value = curve.Evaluate(time);
                switch (member)
                {
                    case "localPosition":
                    {
                        var position = target.localPosition;
                        position[axis] = value;
                        target.localPosition = position;
                        break;
                    }
                    case "localScale":
                    {
                        var scale = target.localScale;
                        scale[axis] = value;
                        target.localScale = scale;
                        break;
                    }
                    case "localRotation":
                    {
                        var rotation = target.localRotation;
                        var components = new Vector4(rotation.x, rotation.y, rotation.z, rotation.w);
                        components[axis] = value;
                        target.localRotation = new Quaternion(components.x, components.y, components.z, components.w);
                        break;
                    }
                }
            }
        }
    }

    public class AnimationCurve
    {
        internal readonly List<(float Time, float Value)> Keys = new List<(float, float)>();

        public int AddKey(float time, float value)
        {
            // A key whose time already has a key is inserted after it in this stub. Unity adds no
            // key in that case and returns -1.
            var index = Keys.FindIndex(key => key.Time > time);
            index = index < 0 ? Keys.Count : index;
            Keys.Insert(index, (time, value));
            return index;
        }

        /// <summary>
        /// Linear between keys, and held at the first and last key outside them.
        /// </summary>
        public float Evaluate(float time)
        {
            // Unity interpolates between keys along their tangents, which AddKey(time, value)
            // smooths by default, so its values between keys differ from this straight line.
            var next = Keys.FindIndex(key => key.Time > time);
            if (next <= 0)
            {
                return next == 0 ? Keys[0].Value : Keys.LastOrDefault().Value;
            }

            var (startTime, startValue) = Keys[next - 1];
            var (endTime, endValue) = Keys[next];
            return startValue + (endValue - startValue) * (time - startTime) / (endTime - startTime);
        }
    }
}
