// The host: does Unity's part for the game. It builds each scene's objects in code (Scenes/), loads the
// boot scene "Home", runs the player loop in real time and feeds it typed input between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Hosts the game from the command line; one optional argument names a file of commands,
    /// otherwise commands come from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Saved data lives under GAME_DATA_DIR, or ".gamedata" in the working directory when
            // that variable is unset.
            string data = Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? ".gamedata";
            Directory.CreateDirectory(data);
            // Each file path is derived only when unset, so a value already in the environment
            // wins over the data directory.
            if (Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") == null)
                Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(data, "playerprefs.json"));
            if (Environment.GetEnvironmentVariable("PLAYFAB_STANDIN_FILE") == null)
                Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_FILE", Path.Combine(data, "playfab.json"));
            StandIns.Web3.Web3Server.StartAndMapHosts();

            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            var commands = new BlockingCollection<string>();
            // The reader runs on its own background thread so a blocking ReadLine never stalls
            // frames and cannot keep the process alive; CompleteAdding at end of input is what
            // lets the main loop stop.
            new Thread(() => { string line; while ((line = input.ReadLine()) != null) commands.Add(line); commands.CompleteAdding(); }) { IsBackground = true }.Start();

            var clock = Stopwatch.StartNew();
            double last = 0;
            void Frame()
            {
                double now = clock.Elapsed.TotalSeconds;
                // The step is clamped to 1–100 ms, so a long stall such as a slow command counts
                // as 0.1 s and not as one huge jump.
                PlayerLoop.Step((float)Math.Clamp(now - last, 0.001, 0.1));
                last = now;
                // This paces the loop to about 60 frames a second from the frame's start: a step
                // taking 5 ms sleeps about 11 ms, and an overrun clamps to 0, not a negative
                // sleep.
                Thread.Sleep(Math.Max(0, (int)((now + 1.0 / 60 - clock.Elapsed.TotalSeconds) * 1000)));
            }
            // The host's wait runs whole frames until the given seconds pass; do-while gives at
            // least one frame even for zero seconds.
            var host = new Host(seconds => { double end = clock.Elapsed.TotalSeconds + seconds; do Frame(); while (clock.Elapsed.TotalSeconds < end); });
            host.Boot();
            while (!Application.QuitRequested)
            {
                // Queued commands run back to back with no frame between them; frames run only
                // while the queue is empty.
                if (commands.TryTake(out var command))
                {
                    Console.WriteLine("> " + command);
                    if (!host.Run(command)) break;
                }
                else if (commands.IsCompleted) break;
                else Frame();
            }
            // Prefs are saved on every way out of the loop: quit, a command returning false, or
            // end of input.
            PlayerPrefs.Save();
            return 0;
        }
    }
}
