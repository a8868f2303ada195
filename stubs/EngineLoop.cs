// Not Unity's API: the player loop of the engine stand-in, which the start program calls in place of
// the engine's own. Frame runs one frame; Running tells whether a coroutine or a scene load is still
// under way; PressKey makes Input.anyKeyDown true for the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly RenderTexture _source = new RenderTexture(), _dest = new RenderTexture();
        private static int _frame;
        private static bool _keyPressed;

        public static bool Running
        {
            get { return coroutines.Count > 0 || SceneManager.loading != null; }
        }

        public static void PressKey()
        {
            _keyPressed = true;
        }

        /// <summary>
        /// A pending scene load, Start, Update, the coroutines, then the main camera's render.
        /// </summary>
        public static void Frame(float aDeltaTime)
        {
            _frame++;
            Time.deltaTime = aDeltaTime;
            Input.anyKeyDown = _keyPressed;
            _keyPressed = false;
            SceneManager.Complete();

            foreach (Component tComp in Components())
            {
                if (tComp.awoken && !tComp.started && tComp.gameObject.activeInHierarchy)
                {
                    tComp.started = true;
                    Call(tComp, "Start");
                }
            }
            foreach (Component tComp in Components())
            {
                if (tComp.started && tComp.gameObject.activeInHierarchy)
                    Call(tComp, "Update");
            }
            foreach (Coroutine tRoutine in coroutines.ToArray())
            {
                if (!coroutines.Contains(tRoutine) || tRoutine.frame == _frame)
                    continue;
                if (!tRoutine.owner.gameObject.activeInHierarchy)
                    coroutines.Remove(tRoutine);
                else if ((tRoutine.wait -= aDeltaTime) <= 0)
                    Step(tRoutine);
            }

            Camera tCamera = Camera.main;
            if (tCamera != null)
            {
                foreach (Component tComp in tCamera.gameObject.components.ToArray())
                    Call(tComp, "OnRenderImage", _source, _dest);
            }
            Input.anyKeyDown = false;
        }

        /// <summary>
        /// Calls Awake once on the scripts of an active object and its children, unless a scene is
        /// still being built.
        /// </summary>
        internal static void Awaken(GameObject aObj)
        {
            if (SceneManager.building)
                return;
            foreach (Component tComp in aObj.components.ToArray())
            {
                if (!tComp.awoken && aObj.activeInHierarchy)
                {
                    tComp.awoken = true;
                    Call(tComp, "Awake");
                }
            }
            foreach (Transform tChild in aObj.transform.children.ToArray())
                Awaken(tChild.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour aOwner, IEnumerator aRoutine)
        {
            Coroutine tRoutine = new Coroutine { owner = aOwner, routine = aRoutine };
            coroutines.Add(tRoutine);
            Step(tRoutine);
            return tRoutine;
        }

        private static void Step(Coroutine aRoutine)
        {
            aRoutine.frame = _frame;
            bool tGoesOn = false;
            try
            {
                tGoesOn = aRoutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            if (!tGoesOn)
                coroutines.Remove(aRoutine);
            else
                aRoutine.wait = aRoutine.routine.Current is WaitForSeconds tWait ? tWait.seconds : 0;
        }

        private static Component[] Components()
        {
            return GameObject.all.ToArray().SelectMany(g => g.components).ToArray();
        }

        /// <summary>
        /// An exception from a script is written to standard error and the frame goes on.
        /// </summary>
        private static void Call(Component aComp, string aMethod, params object[] aArgs)
        {
            MethodInfo tMethod = aComp.GetType().GetMethod(aMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (tMethod == null)
                return;
            try
            {
                tMethod.Invoke(aComp, aArgs.Length == 0 ? null : aArgs);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }
}
