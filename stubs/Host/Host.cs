// Stand-in for GTA IV with ScriptHookDotNet: creates the NooseMod script in a new game and passes it
// ticks, key presses, frames and console commands read from standard input, one a line.
using System;
using System.Globalization;
using GTA;
using Keys = System.Windows.Forms.Keys;

namespace Host
{
    public class Host
    {
        readonly Script script;

        public Host()
        {
            World.Reset();
            script = new NooseMod.NooseMod();
        }

        public static void Main()
        {
            // The game's folder, laid out as the build's output folder
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Host host = new Host();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit" && host.script.IsRunning)
                host.Execute(line);
        }

        public void Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !script.IsRunning)
                return;
            Console.WriteLine("> " + line);
            Player player = World.Player;
            try
            {
                switch (words[0])
                {
                    case "key":
                        script.RaiseKeyUp((Keys)Enum.Parse(typeof(Keys), words[1], true));
                        break;
                    case "tick":
                        script.RaiseTick();
                        if (player.Character.isDead)
                            player.Character.Health = 100;
                        break;
                    case "frame":
                        WeaponCollection weapons = player.Character.Weapons;
                        Console.WriteLine("[hud] position " + player.Character.Position + ", health " + player.Character.Health + ", armour " + player.Character.Armor
                            + ", money $" + player.Money + ", wanted " + player.WantedLevel + ", model " + player.Model
                            + ", weapon " + weapons.Current + " (" + weapons.FromType(weapons.Current).Ammo + "), carried: " + weapons + ", time " + World.CurrentDayTime);
                        script.RaisePerFrameDrawing();
                        break;
                    case "goto":
                        Vector3 target = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture));
                        foreach (Ped member in player.Group.Members)
                            member.Position = target - (player.Character.Position - member.Position);
                        player.Character.Position = target;
                        break;
                    case "kill":
                        World.Peds[int.Parse(words[1])].Health = 0;
                        break;
                    default:
                        script.RunConsoleCommand(line);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[error] " + ex.Message);
            }
        }
    }
}
