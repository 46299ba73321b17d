// Stand-in for the Unity engine's player loop, coroutines and clock (UnityEngine); not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>Drives frames by hand: the stand-in's player loop.</summary>
    public static class StubRuntime
    {
        public static float FrameSeconds = 0.05f;
        internal static float Clock;
        internal static readonly List<Coroutine> Coroutines = new();
        internal static readonly List<Object> PendingDestroys = new();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();

        public static void RunFrame()
        {
            Time.frameCount++;
            Clock += FrameSeconds;
            Input.BeginFrame();
            var behaviours = Object.Live.OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.Where(Runs))
            {
                if (!b.Started)
                {
                    b.Started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.Started && Runs(b)))
            {
                Send(b, "Update");
            }
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.Owner.Destroyed || !c.Owner.gameObject.activeInHierarchy)
                {
                    c.Done = true;
                }
                else if (!c.Done && c.Ready())
                {
                    Step(c);
                }
            }
            Coroutines.RemoveAll(c => c.Done);
            foreach (MonoBehaviour b in behaviours.Where(b => b.Started && Runs(b)))
            {
                Send(b, "LateUpdate");
            }
            FlushDestroys();
            Input.EndFrame();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                RunFrame();
            }
        }

        /// <summary>Destroys every live object at once and clears input, GUI and event-system state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Object.Live.OfType<GameObject>().Where(g => g.transform.parent == null).ToList())
            {
                Object.DestroyImmediate(go);
            }
            foreach (Object obj in Object.Live.ToList())
            {
                Object.DestroyImmediate(obj);
            }
            PendingDestroys.Clear();
            Coroutines.Clear();
            Input.Clear();
            GUI.enabled = true;
            GUILayout.Drawn.Clear();
            GUILayout.Clicks.Clear();
            EventSystem.current = null;
        }

        private static bool Runs(MonoBehaviour b) => !b.Destroyed && b.enabled && b.gameObject.activeInHierarchy;

        private static void FlushDestroys()
        {
            while (PendingDestroys.Count > 0)
            {
                Object[] batch = PendingDestroys.ToArray();
                PendingDestroys.Clear();
                foreach (Object obj in batch)
                {
                    Object.DestroyImmediate(obj);
                }
            }
        }

        internal static void Send(Behaviour target, string message)
        {
            MethodInfo method = Find(target.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                // The return value is dropped, so a Start declared as IEnumerator only builds its
                // iterator and none of its body runs, whereas Unity runs such a Start as a
                // coroutine.
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Log(e.InnerException ?? e);
            }
        }

        private static MethodInfo Find(Type type, string message)
        {
            if (Messages.TryGetValue((type, message), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null)
                {
                    break;
                }
            }
            Messages[(type, message)] = found;
            return found;
        }

        internal static void Step(Coroutine c)
        {
            c.SteppedFrame = Time.frameCount;
            try
            {
                while (c.Stack.Count > 0)
                {
                    IEnumerator top = c.Stack.Peek();
                    if (!top.MoveNext())
                    {
                        c.Stack.Pop();
                        continue;
                    }
                    if (top.Current is IEnumerator nested)
                    {
                        c.Stack.Push(nested);
                        continue;
                    }
                    c.Wait = top.Current;
                    return;
                }
            }
            catch (Exception e)
            {
                Log(e);
            }
            c.Done = true;
        }

        internal static void Log(Exception e) => System.Console.Error.WriteLine($"{e.GetType().Name}: {e.Message}\n{e.StackTrace}");
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }

        public static float time => StubRuntime.Clock;

        /// <summary>
        /// Always FrameSeconds, and time grows by exactly that much on each RunFrame, whereas in
        /// Unity both follow the measured length of each frame.
        /// </summary>
        public static float deltaTime => StubRuntime.FrameSeconds;
    }

    public class YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    /// <summary>Counts real time, not the frame clock, as Unity's does.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly System.Diagnostics.Stopwatch _watch = System.Diagnostics.Stopwatch.StartNew();
        private readonly float _time;

        public WaitForSecondsRealtime(float time)
        {
            _time = time;
        }

        public override bool keepWaiting => _watch.Elapsed.TotalSeconds < _time;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new();
        internal object Wait;
        internal int SteppedFrame;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }

        /// <summary>A coroutine resumes at most once a frame, and never in the frame it last ran.</summary>
        internal bool Ready() => Time.frameCount > SteppedFrame && (Wait is not Coroutine other || other.Done);
    }
}
