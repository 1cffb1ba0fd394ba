/*
 * xUnit tests of the HP controller in a boss fight: each hit flag's damage and stun, invincibility
 * and stun timing, regeneration, the HUD outline flash and death. Fight places the player, the
 * floor, the Hp item and the pharoah flag but no boss entity, so only the player's HP and the
 * flags are in play.
 */
using System.Linq;
using Celeste;
using Example;
using Microsoft.Xna.Framework;
using Xunit;

namespace ZombossHelper.Tests
{
    public class HPControllerTests : LevelTests
    {
        private static Run Fight(params string[] items) => Level(new[] { "player@100,150", Floor, Hp, "flag=pharoah" }.Concat(items).ToArray());

        [Fact]
        public void TwoMissilesInOneInvincibilityWindowCostOneHitAndHealthComesBackAfterTenSeconds()
        {
            // Both missiles fall on the player close together, and one invincibility window means
            // only one hit of 35, from 100 to 65.
            Run run = Fight("ZombossHelper/missile@100,60", "ZombossHelper/missile@100,40");
            Assert.Contains("Madeline: 100 / 100", Steps(run, 1).Hud);
            Assert.True(StepUntil(run, () => run.Hud.Contains("Madeline: 65 / 100")));
            // After 590 more frames the HP still shows 65; the first point comes back within the
            // next 60, near 600 frames or ten seconds at 60 frames a second, and the next within
            // 31.
            Steps(run, 590);
            Assert.Contains("Madeline: 65 / 100", run.Hud);
            Assert.True(StepUntil(run, () => run.Hud.Contains("Madeline: 66 / 100"), 60));
            Assert.True(StepUntil(run, () => run.Hud.Contains("Madeline: 67 / 100"), 31));
        }

        [Theory]
        [InlineData("pharoahMelee", 15, false)]
        [InlineData("barrelHit", 8, false)]
        [InlineData("swabbieBomb", 24, false)]
        [InlineData("bighookContact", 10, false)]
        [InlineData("bighookHook", 28, true)]
        [InlineData("missileHit", 35, true)]
        [InlineData("bugbotMelee", 17, false)]
        public void EachHitFlagCostsItsDamageOnceAndTheHeavyOnesStun(string flag, int damage, bool stuns)
        {
            // The flag set at frame 1 is consumed in that same step, so it reads false afterwards.
            Run run = Steps(Fight("1:flag=" + flag), 1);
            Assert.Contains($"Madeline: {100 - damage} / 100", run.Hud);
            Assert.False(Flag(run, flag));
            Assert.Equal(stuns, Flag(run, "stun"));
        }

        [Fact]
        public void OuchieFlashesTheHpOutlineForItsInvincibilityTimeAndStunLastsOneSecond()
        {
            // Ouchie and stun come on at frame 1, and over 40 frames the HP line is drawn with a
            // white outline 12 to 14 times.
            Run run = Fight("1:flag=ouchie", "1:flag=stun");
            int flashes = 0;
            for (int i = 0; i < 40; i++)
            {
                Steps(run, 1);
                flashes += ActiveFont.Drawn.Count(d => d.Text.StartsWith("Madeline") && d.StrokeColor == Color.White);
            }
            Assert.InRange(flashes, 12, 14);
            Assert.True(Flag(run, "ouchie"));
            // Ouchie is still on at frame 40 and off by 44; stun is still on at 58 and off by 62,
            // about 60 frames after frame 1.
            Steps(run, 4);
            Assert.False(Flag(run, "ouchie"));
            Steps(run, 14);
            Assert.True(Flag(run, "stun"));
            Steps(run, 4);
            Assert.False(Flag(run, "stun"));
        }

        [Fact]
        public void ThePlayerDiesAtZeroButNothingHappensInACutscene()
        {
            // Three hits of 35 (105 in all) take more than the 100 HP.
            Assert.True(Steps(Fight("1:flag=missileHit", "2:flag=missileHit", "3:flag=missileHit"), 4).Player.Dead);

            // In a cutscene the HP does not change and the hit flags are not consumed.
            Run cutscene = Steps(Fight("flag=cutscene", "1:flag=missileHit", "1:flag=ouchie"), 60);
            Assert.Contains("Madeline: 100 / 100", cutscene.Hud);
            Assert.True(Flag(cutscene, "missileHit") && Flag(cutscene, "ouchie"));
        }
    }
}
