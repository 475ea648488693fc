using System;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// One run of the game through the host, as the start command runs it, on a data folder of
    /// its own; frames are 1/60 s of game time and run without waiting.
    /// </summary>
    public sealed class Play : IDisposable
    {
        public Play(string dataPath = null)
        {
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "tavern-test-" + Guid.NewGuid().ToString("N"));
            Host = new GameHost(DataPath, Output, realTime: false);
            Host.Start();
        }

        public string DataPath { get; }

        public StringWriter Output { get; } = new();

        public GameHost Host { get; }

        /// <summary>
        /// Runs the host's commands, one a line, and gives what they printed.
        /// </summary>
        public string Do(params string[] commands)
        {
            Output.GetStringBuilder().Clear();
            foreach (var command in commands)
            {
                Host.Execute(command);
            }

            return Output.ToString();
        }

        /// <summary>
        /// Quits and starts the game again on the same data folder.
        /// </summary>
        public Play Restart()
        {
            Host.Dispose();
            return new Play(DataPath);
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }
}
