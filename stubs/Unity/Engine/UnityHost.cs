// Stand-in for the Unity player loop: the host API that example/ and tests drive (frames, posting, input, pause).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public static class UnityHost
    {
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        private static LoopContext context;

        public static bool QuitRequested { get; internal set; }

        public static string LastOpenedUrl { get; internal set; }

        // When set, Application.internetReachability reports this instead of the machine's network state.
        public static NetworkReachability? Reachability { get; set; }

        public static GameObject[] AllObjects
        {
            get { return Scene.objects.ToArray(); }
        }

        public static void Reset(string persistentDataPath)
        {
            Scene.Clear();
            Input.Clear();
            posted.Clear();
            QuitRequested = false;
            LastOpenedUrl = null;
            clock.Restart();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Application.persistentDataPath = persistentDataPath ?? Application.DefaultDataPath();
            Directory.CreateDirectory(Application.persistentDataPath);
            PlayerPrefs.Load();
            context = new LoopContext(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void Frame()
        {
            if (context != null && SynchronizationContext.Current != context && Thread.CurrentThread == context.thread)
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            Scene.frame++;
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = Math.Min(now - Time.time, 1f / 3f);
            // Time.time here is the wall-clock seconds since Reset, so after a stall it jumps by
            // the whole gap while deltaTime is capped at a third of a second. In Unity, Time.time
            // advances only by the capped deltaTime and follows timeScale.
            Time.time = now;
            Input.BeginFrame();
            Scene.RunMessages();
            Scene.RunInvokes();
            Scene.RunCoroutines();
            int count = posted.Count;
            for (int i = 0; i < count && posted.TryDequeue(out Action action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            Input.EndFrame();
            Scene.RunDestroys();
        }

        public static void RunFor(float seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds && !QuitRequested)
            {
                Frame();
                Thread.Sleep(10);
            }
        }

        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds >= timeoutSeconds || QuitRequested)
                {
                    return false;
                }
                Frame();
                Thread.Sleep(10);
            }
            return true;
        }

        // Runs the action on the loop thread during the next frame; safe from any thread.
        public static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        public static void SendApplicationPause(bool paused)
        {
            Scene.Broadcast("OnApplicationPause", paused);
        }

        public static T[] FindAll<T>() where T : Object
        {
            return Scene.Find<T>(true).ToArray();
        }

        public static void PressKey(KeyCode key)
        {
            Input.Press(key);
        }

        public static void MouseClick(Vector3 position)
        {
            Input.Click(position);
        }

        public static void MoveMouse(float dx, float dy)
        {
            Input.Move(dx, dy);
        }

        public static void Wheel(float delta)
        {
            Input.Scroll(delta);
        }

        private sealed class LoopContext : SynchronizationContext
        {
            internal readonly Thread thread;

            internal LoopContext(Thread thread)
            {
                this.thread = thread;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == thread)
                {
                    d(state);
                    return;
                }
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    posted.Enqueue(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
