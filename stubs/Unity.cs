// Stand-in for the Unity engine, which can't be had here: only the members that src/ and the
// example call. Nothing renders. PlayerLoop does the engine's own part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Runs scripts without rendering. AddComponent and Instantiate register each MonoBehaviour
    /// with PlayerLoop and call its Awake at once. Each Frame then runs pending Start methods and
    /// Update on active objects. It also advances each coroutine by one step, unless a WaitUntil is
    /// still blocking it.
    /// </summary>
    public class Object {
        /// <summary>
        /// Only the original object's own components are cloned, member-wise, with references among
        /// them remapped to the copies; Unity would also clone child objects.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Component {
            var clone = new GameObject();
            var copies = original.gameObject.components.ToDictionary(c => c, c => (Component)c.MemberwiseClone());
            foreach (var copy in copies.Values) {
                clone.Attach(copy);
                foreach (var field in copy.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if (field.GetValue(copy) is Component value && copies.TryGetValue(value, out var mapped)) {
                        field.SetValue(copy, mapped);
                    }
                }
            }
            parent.gameObject.children.Add(clone);
            clone.components.ForEach(PlayerLoop.Awake);
            return (T)copies[original];
        }

        /// <summary>
        /// Does nothing here; in Unity it keeps the object across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) {
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.GetComponent<Transform>();

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component { }

    public class RectTransform : Transform {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition;
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        // what Instantiate put under this object's transform
        public readonly List<GameObject> children = new List<GameObject>();
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() {
            var component = new T();
            Attach(component);
            PlayerLoop.Awake(component);
            return component;
        }

        internal void Attach(Component component) {
            component.gameObject = this;
            components.Add(component);
        }
    }

    public class TextAsset : Object { }

    public sealed class SerializeFieldAttribute : Attribute { }

    public enum RuntimeInitializeLoadType { SubsystemRegistration }

    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute {
        /// <summary>
        /// The load type is ignored here; Unity uses it to decide when the method runs.
        /// </summary>
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    public record struct Vector2(float x, float y) {
        public static Vector2 zero => default;
    }

    public class WaitUntil {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) {
            this.predicate = predicate;
        }
    }

    public static class Time {
        public static float deltaTime { get; internal set; }
    }

    public static class Random {
        private static readonly System.Random _random = new System.Random();
        public static float value => (float)_random.NextDouble();
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application {
        public static string dataPath => Environment.CurrentDirectory;
    }

    public static class PlayerLoop {
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> _unstarted = new List<MonoBehaviour>();
        private static readonly List<IEnumerator> _coroutines = new List<IEnumerator>();

        // a new empty scene, then each [RuntimeInitializeOnLoadMethod] of the game's assembly
        public static void EnterPlayMode() {
            _behaviours.Clear();
            _unstarted.Clear();
            _coroutines.Clear();
            foreach (var type in Assembly.Load("Assembly-CSharp").GetTypes()) {
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) {
                        method.Invoke(null, null);
                    }
                }
            }
        }

        public static void Frame(float deltaTime) {
            Time.deltaTime = deltaTime;
            foreach (var behaviour in _unstarted.Where(b => b.gameObject.activeSelf).ToList()) {
                _unstarted.Remove(behaviour);
                if (Call(behaviour, "Start") is IEnumerator coroutine && coroutine.MoveNext()) {
                    _coroutines.Add(coroutine);
                }
            }
            foreach (var behaviour in _behaviours.Where(b => b.gameObject.activeSelf).ToList()) {
                Call(behaviour, "Update");
            }
            foreach (var coroutine in _coroutines.ToList()) {
                if (!(coroutine.Current is WaitUntil wait && !wait.predicate()) && !coroutine.MoveNext()) {
                    _coroutines.Remove(coroutine);
                }
            }
        }

        internal static void Awake(Component component) {
            if (component is MonoBehaviour behaviour) {
                _behaviours.Add(behaviour);
                _unstarted.Add(behaviour);
                Call(behaviour, "Awake");
            }
        }

        private static object Call(MonoBehaviour behaviour, string name) =>
            behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
    }
}

namespace UnityEngine.UI {
    public class Text : Component {
        public string text;
    }
}

namespace UnityEngine.SceneManagement {
    // only so that `using UnityEngine.SceneManagement` compiles
    public static class SceneManager { }
}
