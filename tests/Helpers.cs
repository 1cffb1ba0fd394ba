using System.Linq;
using Celeste.Mod;
using Example;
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

        protected static Run Level(params string[] items) => new Run(items);

        protected static Run Steps(Run run, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                run.Step();
            }
            return run;
        }

        protected static T Find<T>(Run run) => run.Level.Entities.OfType<T>().FirstOrDefault();
    }
}
