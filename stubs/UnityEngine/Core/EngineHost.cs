// Stand-in for Unity's player loop and scene loading: the hooks a host uses to run frames, build scenes and reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static partial class EngineHost
    {
        internal sealed class Invocation
        {
            public MonoBehaviour owner;
            public string methodName;
            public float due;
        }

        internal static readonly List<Object> objects = new List<Object>();
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Action> pendingLoads = new List<Action>();
        static readonly List<ScriptableObject> heldScriptables = new List<ScriptableObject>();
        static readonly List<MethodInfo> afterSceneLoad = new List<MethodInfo>();
        static bool firstSceneLoaded;
        static bool inFrame;

        internal static bool holding;
        internal static event Action FrameStarting;
        internal static event Action FrameEnded;
        internal static Func<string, bool> SceneBuilder;
        internal static readonly List<string> BuildScenes = new List<string>();   // scene names by build index
        internal static bool QuitRequested;

        // One frame of dt seconds (unscaled).
        internal static void RunFrame(float dt)
        {
            inFrame = true;
            FrameStarting?.Invoke();
            Time.Advance(dt);
            Action[] loads = pendingLoads.ToArray();
            pendingLoads.Clear();
            foreach (Action load in loads)
                load();
            for (int i = 0; i < behaviours.Count; i++)
            {
                Behaviour b = behaviours[i];
                if (b.m_Live && !b.m_Started && !b.m_Destroyed)
                {
                    b.m_Started = true;
                    var routine = Send(b, Msg.Start) as IEnumerator;
                    if (routine != null && b is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                        mb.StartCoroutine(routine);
                }
            }
            int count = behaviours.Count;
            // No FixedUpdate message is sent anywhere in this frame in this stub, unlike Unity,
            // which runs FixedUpdate at a fixed timestep before Update.
            SendToStarted(Msg.Update, count);
            ResumeCoroutines(false);
            RunInvokes();
            SendToStarted(Msg.LateUpdate, count);
            GUI.labels.Clear();
            // OnGUI is sent once per frame here, unlike Unity, which calls it at least twice per
            // frame (a Layout event and a Repaint event) and again for each input event.
            SendToStarted(Msg.OnGUI, count);
            ResumeCoroutines(true);
            ProcessDestroys();
            inFrame = false;
            FrameEnded?.Invoke();
        }

        static void SendToStarted(Msg msg, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Behaviour b = behaviours[i];
                if (b.m_Live && b.m_Started && !b.m_Destroyed)
                    Send(b, msg);
            }
        }

        // Runs build() with messages held back, then wakes what it made (assets first), as a scene load does.
        internal static void BuildScene(Action build)
        {
            int first = behaviours.Count;
            bool outer = holding;
            holding = true;
            try
            {
                build();
            }
            finally
            {
                holding = outer;
            }
            if (outer)
                return;
            ScriptableObject[] held = heldScriptables.ToArray();
            heldScriptables.Clear();
            foreach (ScriptableObject so in held)
                WakeScriptable(so);
            for (int i = first; i < behaviours.Count; i++)
            {
                Behaviour b = behaviours[i];
                if (!b.m_Destroyed && b.m_GameObject.activeInHierarchy)
                    Wake(b);
            }
        }

        // Immediate outside a frame; during a frame (and always when async) at the start of the next one.
        internal static void LoadScene(string sceneName, AsyncOperation op)
        {
            // In Unity, SceneManager.LoadScene never finishes in the same call; the scene always
            // loads on the next frame. Here it loads at once when no frame is running.
            if (op != null || inFrame)
                pendingLoads.Add(() => DoLoadScene(sceneName, op));
            else
                DoLoadScene(sceneName, null);
        }

        static void DoLoadScene(string sceneName, AsyncOperation op)
        {
            // The current scene's objects are destroyed before the builder reports whether the
            // scene exists, so a scene that is missing still empties the current one here; Unity
            // only logs an error for a scene that is not in the build settings.
            foreach (Transform root in roots.ToArray())
            {
                GameObject go = root.m_GameObject;
                if (!go.m_DontDestroyOnLoad && (go.m_HideFlags & HideFlags.DontSave) == 0)
                    DestroyNow(go);
            }
            bool found = false;
            BuildScene(() => found = SceneBuilder != null && SceneBuilder(sceneName));
            if (!found)
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            if (op != null)
            {
                // Progress jumps straight to 1 here in the same step that sets isDone, unlike
                // Unity, which reports intermediate progress values over several frames while an
                // asynchronous load runs.
                op.progress = 1f;
                op.isDone = true;
            }
            if (!firstSceneLoaded)
            {
                firstSceneLoaded = true;
                foreach (MethodInfo m in afterSceneLoad)
                    Call(m, null, null);
                afterSceneLoad.Clear();
            }
        }

        // Calls the [RuntimeInitializeOnLoadMethod(BeforeSceneLoad)] methods now, keeps the others for after the first scene.
        internal static void RunBeforeSceneLoad(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attribute == null)
                        continue;
                    if (attribute.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)
                        Call(m, null, null);
                    else if (firstSceneLoaded)
                        Call(m, null, null);
                    else
                        afterSceneLoad.Add(m);
                }
        }

        internal static void ApplicationPause(bool paused)
        {
            if (paused)
                PlayerPrefs.Save();
            foreach (Behaviour b in behaviours.ToArray())
                if (b.m_Awoken && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
                    Send(b, Msg.OnApplicationPause, paused);
        }

        // How many fresh engines there have been: a stand-in keeping state for one run of the player compares it.
        internal static int Resets;

        // A fresh engine: every object gone (references to them compare equal to null), time 0, nothing scheduled.
        internal static void Reset()
        {
            Resets++;
            foreach (Object o in objects)
                o.m_Destroyed = true;
            foreach (Coroutine co in coroutines)
                co.m_Done = true;
            objects.Clear();
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            pendingLoads.Clear();
            heldScriptables.Clear();
            afterSceneLoad.Clear();
            firstSceneLoaded = false;
            inFrame = false;
            holding = false;
            QuitRequested = false;
            Debug.isDebugBuild = false;
            Time.Reset();
            PlayerPrefs.Forget();
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            int count = coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine co = coroutines[i];
                if (co.m_Done)
                    continue;
                if (co.m_Owner == null)
                    Stop(co);
                else if (endOfFrame ? co.m_Wait == Coroutine.Wait.EndOfFrame : Ready(co))
                    Step(co);
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.m_Wait)
            {
                case Coroutine.Wait.Frame:
                    return Time.frameCount > co.m_Frame;
                case Coroutine.Wait.Seconds:
                    return Time.frameCount > co.m_Frame && Time.time >= co.m_Until;
                case Coroutine.Wait.Async:
                    return co.m_Async.isDone;
                default:
                    return false;
            }
        }

        // Runs the coroutine to its next yield and records what it waits for.
        internal static void Step(Coroutine co)
        {
            co.m_Wait = Coroutine.Wait.Running;
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack[co.m_Stack.Count - 1];
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Finish(co);
                    return;
                }
                if (co.m_Done)
                    return;
                if (!more)
                {
                    co.m_Stack.RemoveAt(co.m_Stack.Count - 1);
                    if (co.m_Stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                co.m_Frame = Time.frameCount;
                if (yielded is WaitForSeconds seconds)
                {
                    co.m_Wait = Coroutine.Wait.Seconds;
                    co.m_Until = Time.time + seconds.m_Seconds;
                }
                else if (yielded is WaitForEndOfFrame)
                    co.m_Wait = Coroutine.Wait.EndOfFrame;
                else if (yielded is AsyncOperation op)
                {
                    co.m_Wait = Coroutine.Wait.Async;
                    co.m_Async = op;
                }
                else if (yielded is Coroutine other)
                {
                    if (other.m_Done)
                        continue;
                    co.m_Wait = Coroutine.Wait.Coroutine;
                    other.m_Waiters.Add(co);
                }
                else if (yielded is IEnumerator nested)
                {
                    co.m_Stack.Add(nested);
                    continue;
                }
                else
                    co.m_Wait = Coroutine.Wait.Frame;
                return;
            }
        }

        // Ended: whoever waits on it goes on at once.
        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            foreach (Coroutine waiter in co.m_Waiters)
                if (!waiter.m_Done && waiter.m_Wait == Coroutine.Wait.Coroutine && waiter.m_Owner != null)
                    Step(waiter);
        }

        // Stopped: whoever waits on it goes on next frame.
        internal static void Stop(Coroutine co)
        {
            co.m_Done = true;
            foreach (Coroutine waiter in co.m_Waiters)
                if (!waiter.m_Done && waiter.m_Wait == Coroutine.Wait.Coroutine)
                {
                    waiter.m_Wait = Coroutine.Wait.Frame;
                    waiter.m_Frame = Time.frameCount;
                }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.m_Done && (object)co.m_Owner == owner && match(co))
                    Stop(co);
        }

        static void RunInvokes()
        {
            foreach (Invocation invocation in invokes.ToArray())
            {
                if (invocation.due > Time.time || !invokes.Remove(invocation) || invocation.owner == null)
                    continue;
                MethodInfo m = FindMethod(invocation.owner.GetType(), invocation.methodName, mi => mi.GetParameters().Length == 0);
                if (m == null)
                    Debug.LogError("Trying to Invoke method: " + invocation.owner.GetType().Name + "." + invocation.methodName + " couldn't be called.");
                else
                    Call(m, invocation.owner, null);
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj != null)
                pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void ProcessDestroys()
        {
            for (int i = 0; i < pendingDestroys.Count;)
            {
                KeyValuePair<Object, float> pending = pendingDestroys[i];
                if (pending.Value > Time.time)
                {
                    i++;
                    continue;
                }
                pendingDestroys.RemoveAt(i);
                DestroyNow(pending.Key);
            }
            objects.RemoveAll(o => o.m_Destroyed);
            behaviours.RemoveAll(b => b.m_Destroyed);
            coroutines.RemoveAll(co => co.m_Done);
        }
    }
}
