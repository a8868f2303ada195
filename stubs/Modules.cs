// Stand-ins for the engine's modules that the scripts call (UnityEngine.Audio, UnityEngine.Events,
// UnityEngine.SceneManagement), for uGUI's Button (UnityEngine.UI) and for TextMesh Pro's text
// (TMPro): called members only, written from their callers.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Audio
{
    /// <summary>
    /// No sound is mixed: a transition keeps each snapshot's weight.
    /// </summary>
    public class AudioMixer : Object
    {
        public AudioMixerSnapshot FindSnapshot(string aName)
        {
            return new AudioMixerSnapshot { name = aName };
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] aSnapshots, float[] aWeights, float aTimeToReach)
        {
            for (int i = 0; i < aSnapshots.Length; i++)
                aSnapshots[i].weight = aWeights[i];
        }
    }

    public class AudioMixerSnapshot : Object
    {
        /// <summary>
        /// Not Unity's API: the weight that the last transition gave this snapshot.
        /// </summary>
        public float weight { get; internal set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction aAction)
        {
            _listeners.Add(aAction);
        }

        public void Invoke()
        {
            foreach (UnityAction tAction in _listeners.ToArray())
                tAction();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Not Unity's API: the builder of each scene by build index, registered by the start program
        /// in place of the engine's scene files.
        /// </summary>
        public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        internal static AsyncOperation loading;
        internal static bool building;
        private static int _scene;

        public static AsyncOperation LoadSceneAsync(int aScene)
        {
            _scene = aScene;
            return loading = new AsyncOperation();
        }

        /// <summary>
        /// Called at the start of a frame: removes every object that DontDestroyOnLoad did not keep,
        /// builds the scene, then awakes its objects.
        /// </summary>
        internal static void Complete()
        {
            if (loading == null)
                return;
            foreach (GameObject tObj in GameObject.all.ToArray())
            {
                if (tObj.transform.parent == null && !tObj.kept)
                    Object.Destroy(tObj);
            }
            building = true;
            try
            {
                scenes[_scene]();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject tObj in GameObject.all.ToArray())
            {
                if (tObj.transform.parent == null)
                    EngineLoop.Awaken(tObj);
            }
            loading.isDone = true;
            loading = null;
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = string.Empty;
    }
}
