// The host's part (what Celeste and Everest do when a map is played): loads the mod from its output
// folder, lists its Mod Options, builds one level from the items, runs the frames and prints a status.
//   dotnet run --project example -- FRAMES ITEM...
// Items: NAME@X,Y[,key=value...] an entity (a mod id, or player, solid, water, seeker);
// flag=NAME a flag set from the start; F:KEY a key pressed at frame F; F-G:KEY held from F to G;
// F:flag=NAME / F:flag=!NAME a flag set or cleared at frame F.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            EverestModule module = Everest.LoadMod(Run.ModFolder);
            Console.WriteLine("Mod Options: " + module.GetType().Name);
            foreach (string line in OuiModOptions.List(module))
            {
                Console.WriteLine("  " + line);
            }
            Run run = new Run(args.Skip(1));
            int frames = int.Parse(args[0]);
            while (run.Frame < frames)
            {
                run.Step();
                if (run.Frame % 60 == 0 || run.Frame == frames)
                {
                    Console.WriteLine(run.Status());
                }
            }
        }
    }

    public class Run
    {
        public static readonly string ModFolder = typeof(Run).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(attribute => attribute.Key == "ModFolder").Value;

        public readonly Level Level = new Level();
        public readonly Player Player;
        public int Frame;
        private readonly List<(int From, int To, string What)> events = new List<(int, int, string)>();

        public Run(IEnumerable<string> items)
        {
            foreach (string item in items)
            {
                int colon = item.IndexOf(':');
                if (item.StartsWith("flag="))
                {
                    Level.Session.SetFlag(item.Substring(5));
                }
                else if (colon > 0 && char.IsDigit(item[0]))
                {
                    string[] frames = item.Substring(0, colon).Split('-');
                    events.Add((int.Parse(frames[0]), int.Parse(frames[frames.Length - 1]), item.Substring(colon + 1)));
                }
                else
                {
                    string[] parts = item.Split('@', ',');
                    EntityData data = new EntityData { Name = parts[0], Position = new Vector2(Number(parts[1]), Number(parts[2])) };
                    foreach (string[] pair in parts.Skip(3).Select(part => part.Split('=')))
                    {
                        data.Values[pair[0]] = pair[1];
                    }
                    data.Width = (int)data.Float("width");
                    data.Height = (int)data.Float("height");
                    Player = Level.LoadEntity(data, Vector2.Zero) as Player ?? Player;
                }
            }
            Engine.Scene = Level;
            Level.Entities.UpdateLists();
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        public void Step()
        {
            Frame++;
            List<Keys> held = new List<Keys>();
            foreach ((int from, int to, string what) in events.Where(e => e.From <= Frame && Frame <= e.To))
            {
                if (what.StartsWith("flag="))
                {
                    Level.Session.SetFlag(what.Substring(what.StartsWith("flag=!") ? 6 : 5), !what.StartsWith("flag=!"));
                }
                else
                {
                    held.Add(Enum.Parse<Keys>(what));
                }
            }
            Engine.Update(held);
        }

        // HUD texts drawn this frame, a repeated one counted.
        public IEnumerable<string> Hud => ActiveFont.Drawn.Where(d => d.Text != "").GroupBy(d => d.Text).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key);

        public string Status()
        {
            string player = Player == null ? "none" : Player.Dead ? "dead" : $"{Player.X:0},{Player.Y:0}";
            return $"t={Frame / 60f:0.00}s player {player}\n"
                + $"  flags: {string.Join(" ", Level.Session.Flags.OrderBy(flag => flag))}\n"
                + $"  entities: {string.Join(" ", Level.Entities.Select(e => $"{e.GetType().Name}@{e.X:0},{e.Y:0}"))}\n"
                + $"  wind: {Level.Entities.FindFirst<WindController>()?.Pattern.ToString() ?? "none"}\n"
                + $"  hud: {string.Join(" | ", Hud)}";
        }
    }
}
