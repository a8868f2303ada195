// Stand-in for the Unity engine (UnityEngine): only the members that the game's scripts and the start
// program call, written from those callers. The engine itself is not rebuilt: objects, components,
// coroutines and scenes work as the scripts expect; drawing and sound are plain stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        /// <summary>
        /// As in Unity, a destroyed object equals null.
        /// </summary>
        public static bool operator ==(Object aA, Object aB)
        {
            bool tA = Alive(aA), tB = Alive(aB);
            return tA && tB ? ReferenceEquals(aA, aB) : tA == tB;
        }

        public static bool operator !=(Object aA, Object aB)
        {
            return !(aA == aB);
        }

        public override bool Equals(object aOther)
        {
            return aOther is Object tObj && this == tObj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static bool Alive(Object aObj)
        {
            return !ReferenceEquals(aObj, null) && !aObj.destroyed;
        }

        /// <summary>
        /// Components of active objects, in the order their objects were made.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Destroy acts at once here, while Unity waits until the end of the current frame; and a
        /// destroyed component is only marked here, so it stays on its object and still gets
        /// Update, where Unity removes it.
        /// </summary>
        public static void Destroy(Object aObj)
        {
            if (aObj is GameObject tObj)
                tObj.Kill();
            aObj.destroyed = true;
        }

        /// <summary>
        /// Only a GameObject works here; Unity also takes a component and keeps its object, where
        /// this cast throws InvalidCastException.
        /// </summary>
        public static void DontDestroyOnLoad(Object aObj)
        {
            ((GameObject)aObj).kept = true;
        }

        /// <summary>
        /// Copies the object, its children and components with their serialized fields; UnityEvent
        /// fields start fresh and empty in the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject aOriginal, Transform aParent)
        {
            // The copy keeps the original's name, where Unity adds "(Clone)".
            GameObject tCopy = aOriginal.Copy(aParent);
            EngineLoop.Awaken(tCopy);
            return tCopy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        private bool _active = true;

        public GameObject(string aName, params Type[] aTypes)
        {
            name = aName;
            all.Add(this);
            transform = (Transform)Attach(new Transform());
            foreach (Type tType in aTypes)
                AddComponent(tType);
        }

        public Transform transform { get; }

        public bool activeInHierarchy
        {
            get { return _active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool aValue)
        {
            _active = aValue;
            EngineLoop.Awaken(this);
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Inactive children are searched too, unlike Unity's default, which returns components on
        /// active objects only.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            T tFound = GetComponent<T>();
            foreach (Transform tChild in transform.children)
                tFound = tFound ?? tChild.gameObject.GetComponentInChildren<T>();
            return tFound;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type aType)
        {
            Component tComp = Attach((Component)Activator.CreateInstance(aType));
            EngineLoop.Awaken(this);
            return tComp;
        }

        public void SendMessage(string aMethod, SendMessageOptions aOptions)
        {
            SendMessage(aMethod, null, aOptions);
        }

        /// <summary>
        /// Calls the method on every script of this object, with the value when it takes one.
        /// </summary>
        public void SendMessage(string aMethod, object aValue, SendMessageOptions aOptions = SendMessageOptions.RequireReceiver)
        {
            bool tReceived = false;
            foreach (Component tComp in components.ToArray())
            {
                MethodInfo tMethod = tComp.GetType().GetMethod(aMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (tMethod == null)
                    continue;
                tReceived = true;
                tMethod.Invoke(tComp, tMethod.GetParameters().Length == 0 ? null : new[] { aValue });
            }
            if (!tReceived && aOptions == SendMessageOptions.RequireReceiver)
                Console.Error.WriteLine("SendMessage " + aMethod + " has no receiver on " + name);
        }

        private Component Attach(Component aComp)
        {
            aComp.gameObject = this;
            components.Add(aComp);
            return aComp;
        }

        /// <summary>
        /// Only the objects are marked destroyed, not their components, so a component of a
        /// destroyed object does not equal null here as it does in Unity.
        /// </summary>
        internal void Kill()
        {
            destroyed = true;
            all.Remove(this);
            foreach (Transform tChild in transform.children.ToArray())
                tChild.gameObject.Kill();
        }

        internal GameObject Copy(Transform aParent)
        {
            GameObject tCopy = new GameObject(name);
            tCopy._active = _active;
            tCopy.transform.SetParent(aParent);
            foreach (Component tComp in components.Where(c => !(c is Transform)))
            {
                Component tNew = tCopy.Attach((Component)Activator.CreateInstance(tComp.GetType()));
                for (Type tType = tComp.GetType(); tType != typeof(Component); tType = tType.BaseType)
                {
                    foreach (FieldInfo tField in tType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((tField.IsPublic || tField.IsDefined(typeof(SerializeField))) && !typeof(UnityEvent).IsAssignableFrom(tField.FieldType))
                            tField.SetValue(tNew, tField.GetValue(tComp));
                    }
                }
            }
            foreach (Transform tChild in transform.children.ToArray())
                tChild.gameObject.Copy(tCopy.transform);
            return tCopy;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform aParent)
        {
            parent?.children.Remove(this);
            parent = aParent;
            aParent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator aRoutine)
        {
            return EngineLoop.StartCoroutine(this, aRoutine);
        }

        public void StopCoroutine(Coroutine aRoutine)
        {
            EngineLoop.coroutines.Remove(aRoutine);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return Activator.CreateInstance<T>();
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float wait;
        internal int frame;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float aSeconds)
        {
            seconds = aSeconds;
        }
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string aText)
        {
            text = aText;
        }

        public string text { get; }
    }

    public class Sprite : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class RenderTexture : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();

        public void SetFloat(string aName, float aValue)
        {
            _floats[aName] = aValue;
        }

        public float GetFloat(string aName)
        {
            return _floats.TryGetValue(aName, out float tValue) ? tValue : 0;
        }

        public void SetTexture(string aName, Texture2D aTexture)
        {
            _textures[aName] = aTexture;
        }
    }

    /// <summary>
    /// No renderer stands behind this: a blit draws nothing.
    /// </summary>
    public static class Graphics
    {
        public static void Blit(RenderTexture aSource, RenderTexture aDest, Material aMaterial = null)
        {
        }
    }

    public class Camera : Component
    {
        public float orthographicSize = 5;

        /// <summary>
        /// Any camera on an active object counts here; Unity's main is the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get { return Object.FindObjectOfType<Camera>(); }
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class Animator : Component
    {
        private readonly Dictionary<int, List<KeyValuePair<string, object>>> _events = new Dictionary<int, List<KeyValuePair<string, object>>>();
        private readonly List<KeyValuePair<string, object>> _pending = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// string.GetHashCode gives other values than Unity's hash, and on .NET Core different ones
        /// each run, so a hash holds only within one run.
        /// </summary>
        public static int StringToHash(string aName)
        {
            return aName.GetHashCode();
        }

        /// <summary>
        /// Not Unity's API: what a clip's events are in the engine, an event that playing the state
        /// sends to this object.
        /// </summary>
        public void AddEvent(string aState, string aMethod, object aValue)
        {
            int tHash = StringToHash(aState);
            if (!_events.ContainsKey(tHash))
                _events[tHash] = new List<KeyValuePair<string, object>>();
            _events[tHash].Add(new KeyValuePair<string, object>(aMethod, aValue));
        }

        /// <summary>
        /// Play here only queues the state's registered events for this object's next Update and
        /// plays no clip; Unity sends clip events at their times as the state plays.
        /// </summary>
        public void Play(int aState)
        {
            if (_events.TryGetValue(aState, out List<KeyValuePair<string, object>> tEvents))
                _pending.AddRange(tEvents);
        }

        /// <summary>
        /// A trigger moves to the state of the same name.
        /// </summary>
        public void SetTrigger(int aTrigger)
        {
            Play(aTrigger);
        }

        private void Update()
        {
            KeyValuePair<string, object>[] tEvents = _pending.ToArray();
            _pending.Clear();
            foreach (KeyValuePair<string, object> tEvent in tEvents)
                gameObject.SendMessage(tEvent.Key, tEvent.Value);
        }
    }

    /// <summary>
    /// No speaker stands behind this: playing writes the clip's name to the console.
    /// </summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public int priority = 128;

        public void Play()
        {
            Console.WriteLine("[sound] " + (clip == null ? "none" : clip.name));
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        public static bool anyKeyDown { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        public static int Range(int aMin, int aMax)
        {
            return _random.Next(aMin, aMax);
        }
    }

    public static class Mathf
    {
        public static int Min(int aA, int aB)
        {
            return Math.Min(aA, aB);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float aMin, float aMax)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenu : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
