// The start: reads commands, one a line, from standard input while the plug-in stand-in runs
// the game's frames; end of input quits.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(delegate ()
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            Plugin plugin = new Plugin();
            while (true)
            {
                plugin.Frame();
                string line;
                if (!lines.TryTake(out line, 15))
                {
                    if (lines.IsCompleted)
                        break;
                    continue;
                }
                if (line.Trim() == "quit")
                    break;
                Console.Write(plugin.Do(line));
            }
            plugin.Exit();
        }
    }
}
