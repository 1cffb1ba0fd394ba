/*
 * Checks that the mod loaded once by the base class is the module exposed as Instance, binds two
 * actions to F and the right shoulder, and registers each listed entity id.
 */
using Celeste.Mod;
using Celeste.Mod.ZombossHelper;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace ZombossHelper.Tests
{
    public class ModTests : LevelTests
    {
        [Fact]
        public void LoadingTheModFolderCreatesTheModuleWithItsBindingsAndRegistersEveryId()
        {
            // IsType requires this exact runtime type, not a subclass, and returns the module
            // already cast.
            ZombossHelperModule module = Assert.IsType<ZombossHelperModule>(Module);
            Assert.Same(module, ZombossHelperModule.Instance);
            foreach (ButtonBinding binding in new[] { ZombossHelperModule.Settings.SwordAttack, ZombossHelperModule.Settings.CitronChargeUp })
            {
                // Compared as whole sequences, so any extra key or button on a binding fails the
                // test.
                Assert.Equal(new[] { Keys.F }, binding.Keys);
                Assert.Equal(new[] { Buttons.RightShoulder }, binding.Buttons);
            }
            foreach (string id in new[] { "hpcontroller", "pharoah", "bighook", "bugbot", "missile", "shield", "swordcontroller", "slash", "barrelthrower", "barrel", "swabbie" })
            {
                // The id is passed as the failure message, so a failing run names the missing
                // entry.
                Assert.True(Everest.CustomEntities.ContainsKey("ZombossHelper/" + id), id);
            }
        }
    }
}
