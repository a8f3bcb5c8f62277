// The start: boots the game in the engine stand-in and reads commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Zenvelin.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var commands = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true }.Start();

            using (var host = new PlayerHost())
            {
                host.Boot();
                // Frames run in real time; a command is carried out between two frames.
                while (!host.Quit && !commands.IsCompleted)
                {
                    if (commands.TryTake(out var line)) host.Execute(line, Console.Out);
                    else host.Wait(PlayerHost.FrameTime);
                }
            }
            return 0;
        }
    }
}
