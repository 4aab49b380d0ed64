// The start: loads the scene on the Unity stand-in, then feeds typed commands (standard input) as the input.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

namespace PurpleExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string reBrand = null;
            // The data folder comes from PURPLE_DATA_PATH, else .purple-data under the working
            // directory, and a --data argument overrides both.
            string data = Environment.GetEnvironmentVariable("PURPLE_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), ".purple-data");
            // The loop stops one short of the end so that every flag has a following value. A flag
            // given last is ignored, and when a flag repeats, the later value wins.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--rebrand") reBrand = args[i + 1];
                if (args[i] == "--data") data = args[i + 1];
            }
            Directory.CreateDirectory(data);

            UnityHost.Reset(data);
            Scene.Build(reBrand);

            // Console.ReadLine blocks, so a background thread feeds lines into this queue while
            // the frame loop keeps running. At the end of input the thread marks the queue
            // complete.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            float waitUntil = 0;
            while (!UnityHost.QuitRequested)
            {
                UnityHost.Frame();
                Thread.Sleep(10);
                // During a wait, queued commands stay in the queue while frames keep running. For
                // example, "wait 1.5" read at 2.0 s sets waitUntil to 3.5 s.
                if (Time.realtimeSinceStartup < waitUntil || !lines.TryTake(out string command)) 
                {
                    // IsCompleted is true only after the end of input with the queue empty. The
                    // time check lets a final wait finish before the program ends.
                    if (lines.IsCompleted && Time.realtimeSinceStartup >= waitUntil) break;
                    continue;
                }
                command = command.Trim();
                if (command.Length == 0 || command.StartsWith("#")) continue;
                if (command == "quit") break;
                if (command.StartsWith("wait "))
                {
                    Console.WriteLine("> " + command);
                    // Invariant culture makes "0.5" parse the same under any system locale.
                    if (float.TryParse(command.Substring(5), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
                        waitUntil = Time.realtimeSinceStartup + seconds;
                    else
                        Console.WriteLine("error: not a number of seconds: " + command.Substring(5));
                    continue;
                }
                try
                {
                    Commands.Execute(command);
                }
                catch (Exception e)
                {
                    // A failing command prints its inner exception when there is one, and the loop
                    // goes on.
                    Console.WriteLine("error: " + (e.InnerException ?? e));
                }
            }
            return 0;
        }
    }
}
