// The host's part in place of the Unity player: builds the scene (Scene.cs), starts it, runs the
// frame loop on the main thread and hands typed taps from standard input to the game (Commands.cs).
// Usage: dotnet run --project Host -- [server address, default http://127.0.0.1:8485]
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string server = args.Length > 0 ? args[0] : "http://127.0.0.1:8485";
            Engine.Start();
            var scene = new Scene(server);
            scene.Start();
            var commands = new Commands(scene);

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (!lines.IsCompleted)
            {
                Engine.Frame();
                if (!lines.TryTake(out string line, 10)) continue;
                string output;
                try
                {
                    output = commands.Run(line);
                }
                catch (Exception e)
                {
                    output = e.Message;
                }
                if (output == null) break;
                Console.Write(output.Length > 0 && !output.EndsWith("\n") ? output + "\n" : output);
            }
        }
    }
}
