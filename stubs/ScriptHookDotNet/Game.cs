// Stand-in for ScriptHookDotNet's Game and natives (namespaces GTA, GTA.Native): each call prints a line.
using System;
using System.Drawing;

namespace GTA
{
    public static class Game
    {
        /// <summary>
        /// Fixed at 1280 by 720 in this stub; the real Game reports the game's actual screen
        /// resolution.
        /// </summary>
        public static Size Resolution { get { return new Size(1280, 720); } }
        public static GameConsole Console { get; } = new GameConsole();
        public static float WantedMultiplier { get; set; } = 1f;

        public static void DisplayText(string text, int duration)
        {
            System.Console.WriteLine("[text] " + text);
        }

        /// <summary>
        /// No fade happens here, and wait returns at once.
        /// </summary>
        public static void FadeScreenOut(int duration, bool wait) { }

        public static void FadeScreenIn(int duration, bool wait) { }
    }

    public class GameConsole
    {
        public void Print(string text)
        {
            System.Console.WriteLine("[console] " + text);
        }
    }
}

namespace GTA.Native
{
    public static class Function
    {
        public static void Call(string name, params Parameter[] args)
        {
            System.Console.WriteLine("[native] " + name + "(" + string.Join<Parameter>(", ", args) + ")");
        }
    }

    public class Parameter
    {
        readonly object value;

        public Parameter(object value) { this.value = value; }

        public static implicit operator Parameter(int value) { return new Parameter(value); }
        public static implicit operator Parameter(string value) { return new Parameter(value); }
        public static implicit operator Parameter(Ped value) { return new Parameter(value); }

        public override string ToString() { return value.ToString(); }
    }
}
