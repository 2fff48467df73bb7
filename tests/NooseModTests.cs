using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NooseMod.Tests
{
    public class NooseModTests : IDisposable
    {
        readonly string gameFolder = Path.Combine(Path.GetTempPath(), "noosemod-" + Guid.NewGuid().ToString("N"));
        readonly string oldFolder = Environment.CurrentDirectory;
        readonly TextWriter oldOut = Console.Out;
        readonly StringWriter output = new StringWriter();

        public NooseModTests()
        {
            // A folder laid out like the game's, with one mission and no mission played
            Directory.CreateDirectory(Path.Combine(gameFolder, "scripts/NooseMod/missions"));
            File.WriteAllText(Path.Combine(gameFolder, "scripts/NooseMod/missions/warehouse.txt"),
                "name: Warehouse raid\ntime: 23:30:00\nlocation: 620.5, -340.0, 14.8\nsuspect: 630.0, -335.2, 14.8\nsuspect: 628.4, -350.9, 14.8\nhostage: 625.0, -345.0, 14.8\n");
            File.WriteAllText(Path.Combine(gameFolder, "scripts/NooseMod/save.txt"), "-1\n");
            Environment.CurrentDirectory = gameFolder;
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(oldOut);
            Environment.CurrentDirectory = oldFolder;
            Directory.Delete(gameFolder, true);
        }

        [Fact]
        public void LoadingPrintsTheMissionCount()
        {
            new Host.Host();
            Assert.Contains("NooseMod is running. 1 mission(s) loaded", output.ToString());
        }
    }
}
