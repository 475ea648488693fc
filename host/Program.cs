using System;
using System.IO;

namespace Host
{
    /// <summary>
    /// The start: builds the scene, runs the contexts and drives the player loop, reading one
    /// command a line from standard input (see README).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dataPath = Environment.GetEnvironmentVariable("TAVERN_DATA");
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--data")
                {
                    dataPath = args[i + 1];
                }
            }

            if (string.IsNullOrEmpty(dataPath))
            {
                dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tavern-game");
            }

            using var game = new GameHost(dataPath, Console.Out);
            game.Start();
            string line;
            while (!game.Quit && (line = Console.ReadLine()) != null)
            {
                game.Execute(line);
            }

            return 0;
        }
    }
}
