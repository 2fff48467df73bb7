// Stand-in for ScriptHookDotNet's Script (namespace GTA): no game, only what NooseMod calls,
// plus the host's side that raises the events and runs console commands.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Keys = System.Windows.Forms.Keys;

namespace GTA
{
    public abstract class Script
    {
        readonly Dictionary<string, Action<ParameterCollection>> commands = new Dictionary<string, Action<ParameterCollection>>();

        /// <summary>
        /// Nothing here runs on Interval: Tick comes only from RaiseTick, whereas the real Script
        /// raises it every Interval milliseconds.
        /// </summary>
        public int Interval { get; set; }
        public event EventHandler Tick;
        public event EventHandler<KeyEventArgs> KeyUp;
        public event EventHandler<GraphicsEventArgs> PerFrameDrawing;
        public Player Player { get { return World.Player; } }
        public bool IsRunning { get; private set; } = true;

        /// <summary>
        /// Here Abort only clears IsRunning, and the Raise methods still fire the events; the real
        /// Abort stops the script.
        /// </summary>
        public void Abort()
        {
            IsRunning = false;
        }

        protected void BindConsoleCommand(string name, Action<ParameterCollection> command)
        {
            commands[name] = command;
        }

        // Host side

        public void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseKeyUp(Keys key)
        {
            KeyUp?.Invoke(this, new KeyEventArgs(key));
        }

        public void RaisePerFrameDrawing()
        {
            PerFrameDrawing?.Invoke(this, new GraphicsEventArgs(new Graphics()));
        }

        public void RunConsoleCommand(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Action<ParameterCollection> command;
            if (words.Length == 0 || !commands.TryGetValue(words[0], out command))
                throw new ArgumentException("Unknown console command: " + line);
            command(new ParameterCollection(new List<string>(words).GetRange(1, words.Length - 1)));
        }
    }

    public class ParameterCollection : ReadOnlyCollection<string>
    {
        public ParameterCollection(IList<string> args) : base(args) { }
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys key) { Key = key; }
        public Keys Key { get; private set; }
    }

    public class GraphicsEventArgs : EventArgs
    {
        public GraphicsEventArgs(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; private set; }
    }

    public class Graphics
    {
        public void DrawRectangle(RectangleF rect, Color color)
        {
            System.Console.WriteLine("[draw] rectangle " + rect + " " + color);
        }

        public void DrawText(string text, float x, float y)
        {
            System.Console.WriteLine("[draw] text at " + x + ", " + y + ": " + text);
        }
    }
}
