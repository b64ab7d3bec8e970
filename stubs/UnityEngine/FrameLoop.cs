// Stand-in for the Unity engine: the scene's behaviours and the frame loop that the Unity player runs,
// with Input, Random and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class FrameLoop
    {
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        public static bool CoroutineRunning => coroutines.Count > 0;

        /// <summary>
        /// Makes these objects the scene, their fields already set, and wakes their behaviours.
        /// </summary>
        public static void Load(params GameObject[] sceneObjects)
        {
            behaviours.Clear();
            coroutines.Clear();
            foreach (GameObject sceneObject in sceneObjects) Add(sceneObject);
        }

        internal static void Add(GameObject sceneObject)
        {
            // An object inactive when it is added never joins the loop here, unlike Unity, which
            // wakes its behaviours once the object is activated.
            if (!sceneObject.activeSelf) return;
            foreach (MonoBehaviour behaviour in sceneObject.components.OfType<MonoBehaviour>())
            {
                behaviours.Add(behaviour);
                behaviour.Send("Awake");
            }
        }

        internal static void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) coroutines.Add(routine);
        }

        /// <summary>
        /// One frame: Start for the behaviours new to it, Update for all, then one step of each coroutine that was running before it.
        /// </summary>
        public static void RunFrame()
        {
            IEnumerator[] running = coroutines.ToArray();
            MonoBehaviour[] active = behaviours.Where(b => b.gameObject.activeSelf).ToArray();
            foreach (MonoBehaviour behaviour in active.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (MonoBehaviour behaviour in active) behaviour.Send("Update");
            foreach (IEnumerator routine in running)
            {
                if (!routine.MoveNext()) coroutines.Remove(routine);
            }
            Input.keysDown.Clear();
        }
    }

    public enum KeyCode { E, Q, V, W, X }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        /// <summary>
        /// Holds key down for the next frame.
        /// </summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static float value => generator.NextSingle();

        public static void InitState(int seed) => generator = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);
    }
}
