// Stand-in for the Unity engine, which can't run here: objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// False for null and for destroyed objects, as the engine's overloaded check is.
        /// </summary>
        public static implicit operator bool(Object value)
        {
            return value is not null && !value._destroyed;
        }

        /// <summary>
        /// Destroying a GameObject destroys its components, and a MonoBehaviour's OnDestroy is called.
        /// </summary>
        public static void Destroy(Object target)
        {
            if (!target)
            {
                return;
            }

            // Destruction takes effect at once here, whereas Unity defers Destroy to the end of
            // the current frame.
            target._destroyed = true;
            if (target is GameObject gameObject)
            {
                // Only this object's own components are destroyed here; unlike Unity, the
                // GameObjects under its transform stay alive.
                foreach (var component in gameObject.Components)
                {
                    Destroy(component);
                }
            }

            if (target is MonoBehaviour)
            {
                Invoke(target, "OnDestroy");
            }
        }

        internal static void Invoke(Object target, string methodName)
        {
            target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(target, null);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        /// <summary>
        /// Calls a MonoBehaviour's Awake, as the engine does when the component is added.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            if (component is MonoBehaviour)
            {
                Invoke(component, "Awake");
            }

            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return Components.Find(component => component is T) as T;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?._children.Remove(this);
                // Local position, rotation and scale stay unchanged here, unlike Unity's parent
                // setter, which keeps the world pose and recomputes the local values.
                _parent = value;
                _parent?._children.Add(this);
            }
        }

        /// <summary>
        /// Looks among the direct children, one '/'-separated segment at a time.
        /// </summary>
        public Transform Find(string path)
        {
            var current = this;
            foreach (var segment in path.Split('/'))
            {
                current = current?._children.Find(child => child.name == segment);
            }

            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return _children.GetEnumerator();
        }
    }
}
