using System;
using System.Linq;
using Celeste.Mod;
using Example;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZombossHelper.Tests
{
    // Loads the mod once, as the example does, and builds levels from the example's items.
    public abstract class LevelTests
    {
        protected static readonly EverestModule Module;

        static LevelTests()
        {
            Module = Everest.LoadMod(Run.ModFolder);
        }

        protected const string Floor = "solid@0,160,width=320,height=16";
        protected const string Hp = "ZombossHelper/hpcontroller@0,0";

        // A new level; the game's freeze timer and keys left by an earlier level are cleared.
        protected static Run Level(params string[] items)
        {
            Engine.FreezeTimer = 0f;
            MInput.Update(new Keys[0]);
            return new Run(items);
        }

        protected static Run Steps(Run run, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                run.Step();
            }
            return run;
        }

        // Steps until the condition holds, at most `frames` frames; whether it came to hold.
        protected static bool StepUntil(Run run, Func<bool> condition, int frames = 600)
        {
            // The condition is checked before the first step, so a condition that already holds
            // costs no frame.
            for (int i = 0; i < frames && !condition(); i++)
            {
                run.Step();
            }
            return condition();
        }

        protected static bool Flag(Run run, string flag) => run.Level.Session.GetFlag(flag);

        // The player's HP on the HUD line "Madeline: HP / 100".
        protected static int Health(Run run) => int.Parse(run.Hud.First(text => text.StartsWith("Madeline: ")).Split(' ')[1]);

        protected static T Find<T>(Run run) => run.Level.Entities.OfType<T>().FirstOrDefault();
    }
}
