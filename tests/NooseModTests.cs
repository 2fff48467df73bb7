/*
 * Runs the NooseMod script in-process through Host.Host and checks its console log, the static
 * World state and the save file after scripted input lines. Each test gets a fresh temporary game
 * folder from the constructor, which also makes it the current directory and redirects Console.Out
 * into a StringWriter; Dispose undoes both and deletes the folder. Start clears the captured log
 * and builds a new Host, whose constructor resets World, and Send executes lines and returns
 * everything logged since that Start. Tests run one at a time because they all share Console.Out,
 * the current directory and World.
 */
using System;
using System.IO;
using GTA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NooseMod.Tests
{
    // Drives the NooseMod script through the host stand-in, line by line as `dotnet run --project stubs/Host` does.
    // In the game folder below: ped 0 is the player, peds 1 to 3 the squad, peds 4 and 5 the suspects, ped 6 the hostage.
    public class NooseModTests : IDisposable
    {
        /// <summary>
        /// The 23:30:00 time is what the next-mission test expects the clock to become, and the
        /// location is where that test expects the route marker.
        /// </summary>
        const string Mission = "name: Warehouse raid\ntime: 23:30:00\nlocation: 620.5, -340.0, 14.8\nsuspect: 630.0, -335.2, 14.8\nsuspect: 628.4, -350.9, 14.8\nhostage: 625.0, -345.0, 14.8\n";
        const string AtPd = "goto 85.57 1237.79 15.33";
        /// <summary>
        /// Ten units from the mission location along y, close enough that the next tick sets up the
        /// suspects and hostage.
        /// </summary>
        const string AtMission = "goto 620.5 -330 14.8";

        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own folder name.
        /// </summary>
        readonly string gameFolder = Path.Combine(Path.GetTempPath(), "noosemod-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Both are captured before the constructor changes them so that Dispose can put them back.
        /// </summary>
        readonly string oldFolder = Environment.CurrentDirectory;
        readonly TextWriter oldOut = Console.Out;
        readonly StringWriter output = new StringWriter();
        Host.Host host;

        public NooseModTests()
        {
            // A folder laid out like the game's, with one mission and no mission played
            Directory.CreateDirectory(Path.Combine(gameFolder, "scripts/NooseMod/missions"));
            Directory.CreateDirectory(Path.Combine(gameFolder, "scripts/NooseMod/sounds"));
            File.WriteAllText(Path.Combine(gameFolder, "scripts/NooseMod/missions/warehouse.txt"), Mission);
            File.WriteAllText(Path.Combine(gameFolder, "scripts/NooseMod/sounds/epilogue.wma"), "");
            // "-1" means no mission has been played yet; the wrap test writes "0" instead, which
            // reads back as last played mission 0.
            File.WriteAllText(Path.Combine(gameFolder, "scripts/NooseMod/save.txt"), "-1\n");
            // The script's paths, like scripts/NooseMod and PoliceDepartments.txt, are relative,
            // so this must be set before any Host is built.
            Environment.CurrentDirectory = gameFolder;
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(oldOut);
            Environment.CurrentDirectory = oldFolder;
            // Recursive delete also removes files the script wrote here, such as
            // PoliceDepartments.txt.
            Directory.Delete(gameFolder, true);
        }

        /// <summary>
        /// Calling Start twice in one test resets the log and World but keeps the folder, so
        /// save.txt carries over between the runs.
        /// </summary>
        string Start(params string[] lines)
        {
            output.GetStringBuilder().Clear();
            host = new Host.Host();
            return Send(lines);
        }

        /// <summary>
        /// The result holds the whole log since the last Start, not just these lines; the
        /// squad-warning test relies on this when it still counts one warning after sending more
        /// lines.
        /// </summary>
        string Send(params string[] lines)
        {
            foreach (string line in lines)
                host.Execute(line);
            return output.ToString();
        }

        /// <summary>
        /// Trim drops the trailing newline, so a file holding "-1\n" compares equal to "-1".
        /// </summary>
        string Saved { get { return File.ReadAllText(Path.Combine(gameFolder, "scripts/NooseMod/save.txt")).Trim(); } }

        /// <summary>
        /// Counts non-overlapping occurrences: "a x b x" split on " x" gives "a", " b" and "", so
        /// the result is 3 - 1 = 2.
        /// </summary>
        static int Count(string text, string part)
        {
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void LoadingPrintsTheMissionCount()
        {
            string log = Start();
            Assert.Contains("NooseMod is running. 1 mission(s) loaded", log);
            Assert.Contains("added at 85.57, 1237.79, 15.33", log);
            Assert.Equal(4, Count(log, " added at "));
        }

        [Fact]
        public void OnDutyAtAPoliceDepartment()
        {
            Start();
            // The wanted level is raised only after loading, so the zero checked below must come
            // from going on duty.
            World.Player.WantedLevel = 2;
            string log = Send(AtPd, "key F12");
            Assert.Contains("Welcome on duty.", log);
            Assert.Equal("M_Y_SWAT", World.Player.Model.ToString());
            Assert.Equal("", World.Player.Character.Weapons.ToString());
            Assert.Equal(0, World.Player.WantedLevel);
            Assert.Equal(3, World.Player.Group.Members.Count);
            Assert.All(World.Player.Group.Members, ped => Assert.Equal(500, ped.Weapons.AssaultRifle_M4.Ammo));
        }

        [Fact]
        public void OffDutyGivesBackModelAndWeapons()
        {
            // The second F12 goes off duty, so the squad ped 1 is gone and the player's model and
            // Glock ammo are back.
            Start(AtPd, "key F12", "key F12");
            Assert.Empty(World.Player.Group.Members);
            Assert.False(World.Peds[1].Exists());
            Assert.Equal("PLAYER", World.Player.Model.ToString());
            Assert.Equal(60, World.Player.Character.Weapons.Glock.Ammo);
        }

        [Fact]
        public void ArmoryEquipsPrimaryAndSecondary()
        {
            // The frame line makes the script draw, so the armory's Pri/Sec text reaches the log
            // before the second F11.
            string log = Start(AtPd, "key F12", "key F11", "key D2", "key D9", "frame", "key F11");
            Assert.Contains("Pri: M4", log);
            Assert.Contains("Sec: Glock", log);
            Assert.Equal("Rifle_M4 500, Handgun_Glock 500, Thrown_Grenade 3", World.Player.Character.Weapons.ToString());
        }

        [Fact]
        public void NextMissionSetsTimeEnforcerRouteAndDifficulty()
        {
            // D3 answers the difficulty prompt; checkup is not a host command, so it goes on to
            // the script as a console command.
            string log = Start(AtPd, "key F12", "key F10", "frame", "key D3", "checkup");
            Assert.Equal(new TimeSpan(23, 30, 0), World.CurrentDayTime);
            Assert.Contains("vehicle 1911513875 created", log);
            Assert.Contains("added at 620.5, -340, 14.8", log);
            Assert.Contains("Select difficulty", log);
            Assert.Contains("Difficulty: Hard", log);
        }

        [Fact]
        public void ArrivalCreatesSuspectsAndHostagesAndStartsTheMusic()
        {
            string log = Start(AtPd, "key F12", "key F10", "key D2", AtMission, "tick");
            Assert.Contains("ped 4 (random Male) created at 630, -335.2, 14.8", log);
            Assert.Contains("ped 6 (random) created at 625, -345, 14.8", log);
            Assert.Contains("Eliminate all threats", log);
            Assert.Contains("[audio] playing scripts/NooseMod/sounds/epilogue.wma", log);
        }

        [Fact]
        public void MissionAccomplishedPaysSavesAndStopsTheMusic()
        {
            // With both suspects dead, the second tick ends the mission, and the save then holds
            // 0, the index of the mission just played.
            string log = Start(AtPd, "key F12", "key F10", "key D2", AtMission, "tick", "kill 4", "kill 5", "tick");
            Assert.Contains("Mission accomplished! Officers down: 0, hostages down: 0. Reward: $200.", log);
            Assert.Equal(200, World.Player.Money);
            Assert.Equal("0", Saved);
            Assert.Contains("[audio] stopped", log);
        }

        [Fact]
        public void FailureEndsTheMissionAndOffersItAgain()
        {
            // Killing ped 0 kills the player; the host restores health to 100 right after the
            // tick, which is why the check below expects 100.
            string log = Start(AtPd, "key F12", "key F10", "key D2", AtMission, "tick", "kill 0", "tick");
            Assert.Contains("Failure.", log);
            Assert.Empty(World.Player.Group.Members);
            Assert.False(World.Peds[4].Exists());
            Assert.Equal(100, World.Player.Character.Health);
            log = Send(AtPd, "key F12", "key F10", "checkup");
            Assert.Contains("Active mission: Warehouse raid", log);
            Assert.Equal("-1", Saved);
            // A fresh run that dies before any mission still leaves the same mission offered.
            log = Start(AtPd, "key F12", "kill 0", "tick", "key F12", "key F10", "checkup");
            Assert.Contains("Active mission: Warehouse raid", log);
        }

        [Fact]
        public void HudWarnsOfSquadLeftBehindAndCountsSuspects()
        {
            // After tripskip the squad is reported left behind and the suspects are counted, so
            // the player is on the mission while the squad is not.
            string log = Start(AtPd, "key F12", "key F10", "key D2", "tripskip", "tick", "tick", "frame");
            Assert.Contains("You are leaving your squad behind!", log);
            Assert.Contains("Warehouse raid, remaining suspects: 2", log);
            // The log still holds the earlier warning, so a count of one means no new warning was
            // drawn after the player died.
            log = Send("kill 0", "tick", "frame");
            Assert.Equal(1, Count(log, "You are leaving your squad behind!"));
        }

        [Fact]
        public void ConsoleCommands()
        {
            // Each set_pd line appends the player's position, with a "//name" label when a name is
            // given; set_mission 5 is reported back as last played mission 4.
            string log = Start(AtPd, "set_pd MissionRow", "set_pd", "set_difficulty easy", "set_mission 5", "checkup");
            Assert.Equal(new[] { "85.57, 1237.79, 15.33 //MissionRow", "85.57, 1237.79, 15.33" }, File.ReadAllLines("PoliceDepartments.txt"));
            Assert.Contains("Last played mission: 4", log);
            Assert.Contains("Difficulty: Easy", log);
            // After set_mission 0 the next F10 starts the only mission, which is where the two
            // alive suspects come from.
            log = Send("set_difficulty impossible", "set_mission 0", "key F12", "key F10", "tripskip", "tick", "checkup");
            // The bad name fails in Enum.Parse; the host's catch prints the message and the
            // difficulty stays Easy.
            Assert.Contains("[error] Requested value 'impossible' was not found.", log);
            Assert.Contains("Difficulty: Easy", log);
            Assert.Contains("Alive suspects: 2", log);
        }

        // The rules the jobs rest on

        [Fact]
        public void LoadingSkipsAMalformedMissionAndAbortsWithoutSave()
        {
            // This file has only two coordinates and no time or suspects, so loading skips it and
            // still counts one mission.
            File.WriteAllText(Path.Combine(gameFolder, "scripts/NooseMod/missions/broken.txt"), "name: Broken\nlocation: 1, 2\n");
            Assert.Contains("NooseMod is running. 1 mission(s) loaded", Start());
            File.Delete(Path.Combine(gameFolder, "scripts/NooseMod/save.txt"));
            // Without save.txt the script stops during loading, and Host.Execute returns before
            // echoing any line once the script is not running, so checkup never appears.
            string log = Start("checkup");
            Assert.Contains("save.txt", log);
            Assert.DoesNotContain("NooseMod is running", log);
            Assert.DoesNotContain("checkup", log);
            // The four deletions match the four additions that a normal load logs.
            Assert.Equal(4, Count(log, " deleted"));
            Assert.Equal("PLAYER", World.Player.Model.ToString());
            Assert.Equal(60, World.Player.Character.Weapons.Glock.Ammo);
        }

        [Fact]
        public void RefusalsAndTheEnforcerArmory()
        {
            // The player has not been moved to the department yet, so all three keys are refused.
            string log = Start("key F12", "key F11", "key F10");
            Assert.Contains("You need to be at police department to go on/off duty.", log);
            Assert.Contains("You need to be on duty to access the armory.", log);
            Assert.Contains("You need to be on duty to play mission.", log);
            // Once the mission has started, F11 opens the armory even at 0, 0, 0, away from the
            // department, while F12 there stays refused until the mission ends.
            log = Send(AtPd, "key F12", "goto 0 0 0", "key F11", "key F10", "key D2", "key F10", "key F11", "frame", "key F11", AtPd, "key F12");
            Assert.Contains("You need to be at police department or close to Enforcer to access the armory.", log);
            Assert.Contains("You are already on mission.", log);
            Assert.Contains("Pri: Unarmed", log);
            Assert.Contains("You must finish your mission first!", log);
        }

        [Fact]
        public void DifficultyEasyMarksAndWeakensSuspectsHardArmoursThem()
        {
            // D1 picks Easy: suspects get a marker and half health. The second run with D3 (Hard)
            // gives them no marker and full armour.
            string log = Start(AtPd, "key F12", "key F10", "key D1", AtMission, "tick");
            Assert.Contains("added to ped 4", log);
            Assert.Equal(50, World.Peds[4].Health);
            Assert.Equal(0, World.Peds[4].Armor);
            log = Start(AtPd, "key F12", "key F10", "key D3", AtMission, "tick");
            Assert.DoesNotContain("added to ped 4", log);
            Assert.Equal(100, World.Peds[4].Health);
            Assert.Equal(100, World.Peds[4].Armor);
        }

        [Fact]
        public void RewardWithOfficersAndHostagesDown()
        {
            // Losing one officer and one hostage cuts the reward from $200 to $50, and a new
            // M_Y_SWAT ped brings the squad back to three.
            string log = Start(AtPd, "key F12", "key F10", "key D2", AtMission, "tick", "kill 1", "kill 6", "kill 4", "kill 5", "tick", "checkup");
            Assert.Contains("Officers down: 1, hostages down: 1. Reward: $50.", log);
            Assert.Contains("ped 7 (M_Y_SWAT) created", log);
            Assert.Contains("Squad member count: 3", log);
        }

        [Fact]
        public void ProgressIsReadBackAndWrapsAfterTheLastMission()
        {
            // "0" marks the only mission as played, so the first F10 congratulates and the next
            // one starts again from that mission.
            File.WriteAllText(Path.Combine(gameFolder, "scripts/NooseMod/save.txt"), "0\n");
            string log = Start(AtPd, "key F12", "checkup", "key F10");
            Assert.Contains("Last played mission: 0", log);
            Assert.Contains("Congratulations! You have completed all NooseMod missions!", log);
            Assert.Contains("added at 620.5, -340, 14.8", Send("key F10"));
        }
    }
}
