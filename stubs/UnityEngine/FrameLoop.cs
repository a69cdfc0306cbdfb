// Stand-in for Unity's player loop (Unity is not on this machine): start/ and the tests call FrameLoop to move time on, frame by frame.
// Time is kept in double and handed out as floats; a frame is 1/64 s, so that frame times add up exactly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class FrameLoop
    {
        internal sealed class Invocation
        {
            public string methodName;
            public float dueTime;
            public float repeatRate;
        }

        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly List<(float time, Action action)> pendingActions = new List<(float, Action)>();

        public const float frameTime = 1f / 64f;

        public static int exceptionCount { get; private set; }

        internal static void register(Behaviour b)
        {
            behaviours.Add(b);
        }

        internal static void unregister(Behaviour b)
        {
            behaviours.Remove(b);
        }

        internal static void scheduleDestroy(Object target, float delay)
        {
            pendingDestroys.Add((target, Time.time + delay));
        }

        internal static void after(float delay, Action action)
        {
            pendingActions.Add((Time.time + delay, action));
        }

        public static void Step(float deltaTime = frameTime)
        {
            Time.advance(deltaTime);
            Behaviour[] current = behaviours.ToArray();
            foreach (Behaviour b in current)
            {
                // FixedUpdate runs exactly once per Step, before Start and with no check that
                // Start has run, and 2D physics then moves by the whole frame's deltaTime; Unity
                // runs FixedUpdate zero or more times per frame at fixedDeltaTime steps, with a
                // physics step after each, and calls Start before a script's first FixedUpdate.
                if (b is MonoBehaviour && !b.destroyed && b.isActiveAndEnabled && b.hasMessage("FixedUpdate"))
                {
                    b.callMessage("FixedUpdate");
                }
            }
            Physics2D.simulate(Time.deltaTime);
            foreach (Behaviour b in current)
            {
                if (!b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = true;
                    b.callMessage("Start");
                }
            }
            foreach (Behaviour b in current)
            {
                if (b.started && !b.destroyed && b.isActiveAndEnabled && b.hasMessage("Update"))
                {
                    b.callMessage("Update");
                }
            }
            runInvokes();
            runPendingActions();
            resumeCoroutines(false);
            foreach (Behaviour b in current)
            {
                if (b.started && !b.destroyed && b.isActiveAndEnabled && b.hasMessage("LateUpdate"))
                {
                    b.callMessage("LateUpdate");
                }
            }
            resumeCoroutines(true);
            flushDestroys();
        }

        public static void Run(float seconds, float deltaTime = frameTime)
        {
            float end = Time.unscaledTime + seconds - deltaTime * 0.5f;
            do
            {
                Step(deltaTime);
            }
            while (Time.unscaledTime < end);
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds, float deltaTime = frameTime)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end)
                {
                    return false;
                }
                Step(deltaTime);
            }
            return true;
        }

        public static void Reset()
        {
            foreach (GameObject go in GameObject.allObjects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    Object.DestroyImmediate(go);
                }
            }
            GameObject.allObjects.Clear();
            behaviours.Clear();
            running.Clear();
            pendingDestroys.Clear();
            pendingActions.Clear();
            exceptionCount = 0;
            Views.clear();
            Physics2D.reset();
            Input.reset();
            Time.reset();
        }

        static void flushDestroys()
        {
            foreach (var pending in pendingDestroys.ToArray())
            {
                if (pending.time <= Time.time)
                {
                    pendingDestroys.Remove(pending);
                    Object.DestroyImmediate(pending.target);
                }
            }
        }

        static void runPendingActions()
        {
            foreach (var pending in pendingActions.ToArray())
            {
                if (pending.time > Time.time)
                {
                    continue;
                }
                pendingActions.Remove(pending);
                try
                {
                    pending.action();
                }
                catch (Exception e)
                {
                    reportException(e);
                }
            }
        }

        static void runInvokes()
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (!(b is MonoBehaviour mb) || mb.destroyed || mb.invocations.Count == 0)
                {
                    continue;
                }
                foreach (Invocation inv in mb.invocations.ToArray())
                {
                    if (inv.dueTime > Time.time || mb.destroyed)
                    {
                        continue;
                    }
                    if (inv.repeatRate > 0f)
                    {
                        inv.dueTime += inv.repeatRate;
                    }
                    else
                    {
                        mb.invocations.Remove(inv);
                    }
                    if (!Messages.send(mb, inv.methodName, null))
                    {
                        Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.methodName + " couldn't be called.");
                    }
                }
            }
        }

        internal static void startCoroutine(Coroutine c)
        {
            advance(c, null);
            if (!c.finished)
            {
                running.Add(c);
            }
        }

        internal static void reportException(Exception e)
        {
            exceptionCount++;
            Debug.LogException(e);
        }

        static void resumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.finished)
                {
                    running.Remove(c);
                    continue;
                }
                object w = c.waiting;
                bool ready;
                if (w is WaitForEndOfFrame)
                {
                    ready = endOfFrame;
                }
                else if (endOfFrame || c.waitingSinceFrame >= Time.frameCount)
                {
                    ready = false;
                }
                else if (w is WaitForSeconds ws)
                {
                    ready = Time.time >= c.waitStart + ws.seconds;
                }
                else if (w is CustomYieldInstruction cy)
                {
                    ready = !cy.keepWaiting;
                }
                else if (w is Coroutine other)
                {
                    ready = other.finished;
                }
                else
                {
                    // WaitForFixedUpdate and any other value not handled above land here, so they
                    // resume in the next Step's update pass, whereas Unity resumes
                    // WaitForFixedUpdate after the next FixedUpdate.
                    ready = true;
                }
                if (ready)
                {
                    advance(c, w);
                }
                if (c.finished)
                {
                    running.Remove(c);
                }
            }
        }

        static void advance(Coroutine c, object previous)
        {
            while (c.stack.Count > 0 && !c.finished)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    reportException(e);
                    c.finish();
                    return;
                }
                if (c.finished)
                {
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.finish();
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                if (y is CustomYieldInstruction cy && !cy.keepWaiting)
                {
                    continue;
                }
                if (y is Coroutine other && other.finished)
                {
                    continue;
                }
                c.waiting = y;
                c.waitingSinceFrame = Time.frameCount;
                c.waitStart = Time.time;
                return;
            }
        }
    }

    public static partial class Time
    {
        static double timeD;
        static double unscaledTimeD;
        static double timeSinceLevelLoadD;

        public static float time { get { return (float)timeD; } }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get { return (float)unscaledTimeD; } }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Follows the stepped unscaled clock rather than the wall clock, unlike Unity, so
        /// WaitForSecondsRealtime here counts stepped seconds.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)unscaledTimeD; } }
        public static float timeSinceLevelLoad { get { return (float)timeSinceLevelLoadD; } }
        /// <summary>
        /// fixedTime equals time and smoothDeltaTime equals deltaTime in this stub; in Unity
        /// fixedTime is the time of the latest fixed step and smoothDeltaTime is smoothed over
        /// frames.
        /// </summary>
        public static float fixedTime { get { return (float)timeD; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        /// <summary>
        /// dt is not clamped to maximumDeltaTime, which Unity applies to deltaTime, and
        /// fixedDeltaTime plays no part in stepping.
        /// </summary>
        internal static void advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            timeD += (double)dt * timeScale;
            timeSinceLevelLoadD += (double)dt * timeScale;
            unscaledTimeD += dt;
        }

        internal static void reset()
        {
            timeD = unscaledTimeD = timeSinceLevelLoadD = 0d;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string methodName;
        internal object waiting;
        internal int waitingSinceFrame;
        internal float waitStart;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void finish()
        {
            finished = true;
            stack.Clear();
            owner.coroutines.Remove(this);
        }

        internal void stop()
        {
            finish();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float waitUntilTime = -1f;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntilTime < 0f)
                {
                    waitUntilTime = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < waitUntilTime;
                if (!wait)
                {
                    waitUntilTime = -1f;
                }
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }
}
