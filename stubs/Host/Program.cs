// The host: plays the engine's part for the game's scripts. It runs the game's [RuntimeInitializeOnLoadMethod]
// methods, lays out scene 0's start object (a GameObject with BralezoLifeCycleBootstrapper) and runs the player
// loop in real time. Each line typed on standard input goes to the Quantum Console stand-in; the end of input or
// Application.Quit ends it.
using System;
using System.Collections.Concurrent;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Bralezo.Scripts;
using QFSW.QC;
using UnityEngine;

namespace Host
{
    public static class GameHost
    {
        /// <summary>
        /// Frames run before typed lines are taken, so the boot is done when the first command arrives.
        /// </summary>
        private const int StartupFrames = 60;

        /// <summary>
        /// Frames run after the end of input, so the last command's effects show before the host ends.
        /// </summary>
        private const int ClosingFrames = 60;

        /// <summary>
        /// What the engine does before the first frame: the start-up methods, then scene 0's start object.
        /// </summary>
        public static void Boot()
        {
            foreach (MethodInfo method in typeof(BralezoLifeCycleBootstrapper).Assembly.GetTypes()
                         .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                         .Where(method => method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))))
            {
                method.Invoke(null, null);
            }

            new GameObject("Bootstrapper").AddComponent<BralezoLifeCycleBootstrapper>();
        }

        /// <summary>
        /// Runs the player loop in real time, passing each line of the input to the console, until the input ends
        /// or the game quits.
        /// </summary>
        public static void Run(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lines.Add(line);
                }

                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Stopwatch clock = Stopwatch.StartNew();
            int closingFrames = ClosingFrames;
            for (long frame = 1; !EngineLoop.QuitRequested && closingFrames > 0; frame++)
            {
                EngineLoop.RunFrame();
                if (frame == StartupFrames)
                {
                    LogLiveObjects();
                }

                if (frame > StartupFrames)
                {
                    while (lines.TryTake(out string line))
                    {
                        QuantumConsoleProcessor.InvokeCommand(line);
                    }

                    if (lines.IsCompleted)
                    {
                        closingFrames--;
                    }
                }

                // Read the clock once: between two reads it may pass the due time, and a negative wait throws.
                TimeSpan wait = TimeSpan.FromSeconds(frame * EngineLoop.FrameTime) - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
            }

            EngineLoop.SendApplicationQuit();
        }

        /// <summary>
        /// Lists the live root objects and their children with their components, so the log shows what the boot
        /// brought up.
        /// </summary>
        public static void LogLiveObjects()
        {
            foreach (GameObject root in UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include).Where(go => go.transform.parent == null))
            {
                Debug.Log($"[Host] {Describe(root)}");
                foreach (Transform child in root.transform)
                {
                    Debug.Log($"[Host]   {Describe(child.gameObject)}");
                }
            }
        }

        private static string Describe(GameObject gameObject) =>
            $"{gameObject.name}{(gameObject.activeSelf ? "" : " (inactive)")}: " +
            string.Join(", ", gameObject.GetComponents<Component>().Where(component => !(component is Transform)).Select(component => component.GetType().Name));
    }

    public static class Program
    {
        public static int Main()
        {
            GameHost.Boot();
            GameHost.Run(Console.In);
            return 0;
        }
    }
}
