/*
 * xUnit tests that play each of the mod's bosses (the Pharaoh, Bighook and Bugbot) in a Run and
 * check them through session flags, HUD text, entity positions and player speed. Most tests build
 * a level from item strings, step it a set number of frames or until a condition holds, and read
 * the boss's HP back from its HUD percentage. Some set the boss's own fields (sprite, attack and
 * parry timers) to force a state before stepping. Several place no boss entity and drive its
 * health through flags alone.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod.ZombossHelper.Code;
using Example;
using Xunit;

namespace ZombossHelper.Tests
{
    public class BossTests : LevelTests
    {
        // The boss's HP from its HUD percentage, brackets (shields) left out.
        private static float BossHealth(Run run, float perPercent)
        {
            // Trim strips every leading and trailing bracket and the percent sign, so "[[100]]%"
            // reads as 100; perPercent is the HP one percent stands for, so for Bugbot 25 * 100
            // gives 2500.
            return perPercent * float.Parse(run.Hud.First(text => text.EndsWith("%")).Trim('[', ']', '%'), CultureInfo.InvariantCulture);
        }

        // The death flag HPController sets at 0 HP: the boss sets win and is gone.
        private static void AssertDeathFlagWins<T>(Run run, string flag)
        {
            // The death flag is set directly, without bringing the HP to 0, and one frame has to
            // be enough for the boss to set win and leave the scene.
            run.Level.Session.SetFlag(flag);
            Steps(run, 1);
            Assert.True(Flag(run, "win"));
            Assert.Null(Find<T>(run));
        }

        [Fact]
        public void ThePharaohStartsOnTalkIsHurtByClimbingFlailsLaunchesThePlayerAndDies()
        {
            // Up at frame 2 talks to the boss, Z is held from frame 3 to 180 and Right from 400 to
            // 420; stepping 3 frames gets past the talk.
            Run run = Steps(Level("player@100,150", Floor, Hp, "ZombossHelper/pharoah@115,144", "2:Up", "3-180:Z", "400-420:Right"), 3);
            Assert.True(Flag(run, "pharoah"));
            Assert.Contains("Loose Pharaoh", run.Hud);
            Assert.Contains("100%", run.Hud);
            Pharoah pharoah = Find<Pharoah>(run);
            // 177 more steps reach frame 180, the last frame of the Z hold; at 10 HP per percent
            // the boss starts at 1000.
            Steps(run, 177);
            Assert.True(BossHealth(run, 10f) < 1000f);
            Assert.True(StepUntil(run, () => pharoah.sprite.CurrentAnimationID == "flail", 200));
            // 85 is 100 minus the 15 that pharoahMelee costs in HPControllerTests.
            Assert.True(StepUntil(run, () => Health(run) == 85, 240));
            Assert.True(run.Player.Speed.Length() > 200f);

            run.Level.Session.SetFlag("pharoahDie");
            Steps(run, 2);
            Assert.Equal("death", pharoah.sprite.CurrentAnimationID);
            Assert.True(Flag(run, "win"));
            // The death animation plays first, so the removal is waited for rather than checked at
            // once.
            Assert.True(StepUntil(run, () => Find<Pharoah>(run) == null, 200));
        }

        [Fact]
        public void TheCrumblingPharaohSetsItsWindFromTheSecondFlail()
        {
            Run run = Steps(Level("player@100,150", "solid@0,160,width=1200,height=16", Hp, "ZombossHelper/pharoah@115,144", "flag=exboss", "2:Up", "3-300:Right"), 3);
            Assert.Contains("Crumbling Pharaoh", run.Hud);
            Assert.True(StepUntil(run, () => Find<WindController>(run) != null, 900));
            // The wind controller appears with no wind and only later switches to Up.
            Assert.Equal(WindController.Patterns.None, Find<WindController>(run).Pattern);
            Assert.True(StepUntil(run, () => Find<WindController>(run).Pattern == WindController.Patterns.Up, 1200));
            Assert.False(run.Player.Dead);
        }

        [Fact]
        public void BighookStartsOnTalkHurtsOnContactAndHookAndLosesHealthToTheSwordUntilItDies()
        {
            Run run = Steps(Level("player@120,150", Floor, Hp, "ZombossHelper/swordcontroller@0,0", "ZombossHelper/bighook@140,151", "2:Up", "20:F"), 3);
            Assert.True(Flag(run, "bighook"));
            Assert.Contains("Bighook The Beardless", run.Hud);
            Assert.Contains("100%", run.Hud);
            // 90 is 100 minus the 10 that bighookContact costs.
            Assert.True(StepUntil(run, () => Health(run) == 90, 90));
            Assert.True(StepUntil(run, () => Find<Bighook>(run).sprite.CurrentAnimationID == "idle", 120));
            Steps(run, 60);
            // At 20 HP per percent the boss starts at 2000, so any value below it means the
            // frame-20 slash landed.
            Assert.True(BossHealth(run, 20f) < 2000f);
            int before = 0;
            // Keeps the player's health from the last frame before stun comes on, so it can be
            // compared with the health on the first stunned frame; 28 is what bighookHook costs.
            Assert.True(StepUntil(run, () => { bool stunned = Flag(run, "stun"); before = stunned ? before : Health(run); return stunned; }));
            Assert.Equal(before - 28, Health(run));

            AssertDeathFlagWins<Bighook>(run, "bighookDie");
        }

        [Fact]
        public void BighooksHookReachesAPlayerBesideHisBody()
        {
            // Bighook stands 14 px from the player here instead of 20, which tests the hook's
            // reach beside his body.
            Run run = Steps(Level("player@120,150", Floor, "ZombossHelper/bighook@134,151", "2:Up"), 3);
            Bighook bighook = Find<Bighook>(run);
            // The attack type, timer and hook animation are forced so the hook lands on the very
            // next frame.
            bighook.attackType = 1;
            bighook.attackTimer = 1f;
            bighook.sprite.Play("hook");
            Assert.True(Flag(Steps(run, 1), "bighookHook"));
        }

        [Fact]
        public void BighookLogsWhenHisParryWindowOpens()
        {
            Run run = Steps(Level("player@120,150", Floor, "ZombossHelper/bighook@140,151", "2:Up"), 3);
            Find<Bighook>(run).parrybufferTimer = 0f;
            // Stderr is captured because the stub Logger writes there; 3.4 on the parry timer is
            // where the window opens.
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            StepUntil(run, () => Find<Bighook>(run).parrybufferTimer > 3.4f);
            // Console.Error is put back before asserting, so later output goes to the real stream
            // again.
            Console.SetError(error);
            Assert.Contains("PARRY AVAILABLE!", log.ToString());
        }

        [Fact]
        public void ASlashSetsParryOnlyInBighooksParryWindow()
        {
            // Not stepped yet, so the timer is zeroed before the frame-2 slash, and 4 steps pass
            // that slash outside the window.
            Run run = Level("player@120,150", Floor, "ZombossHelper/swordcontroller@0,0", "ZombossHelper/bighook@140,151", "2:F", "30:F");
            Find<Bighook>(run).parrybufferTimer = 0f;
            Steps(run, 4);
            Assert.True(Flag(run, "bighookHurt"));
            Assert.False(Flag(run, "parry"));
            // With the window open, stepping to frame 32 passes the slash at frame 30, which sets
            // parry.
            Find<Bighook>(run).parrybufferTimer = 3.4f;
            Steps(run, 28);
            Assert.True(Flag(run, "parry"));
        }

        [Fact]
        public void EachSwordHitDoesMoreUntilThePlayerIsHurtAndAParriedHitDoesTriple()
        {
            // No Bighook is placed: the bighook flag and a hurt flag on each of frames 1 to 3
            // drive the HUD alone.
            Run run = Steps(Level("player@120,150", Floor, Hp, "flag=bighook", "1:flag=bighookHurt", "2:flag=bighookHurt", "3:flag=bighookHurt"), 3);
            Assert.Contains("Extra Damage: 4", run.Hud);
            // Three hits of 6, 7 and 8 leave 1979; the tolerance of 20 is one HUD percent at 20 HP
            // per percent.
            Assert.Equal(2000f - 6f - 7f - 8f, BossHealth(run, 20f), 20f);
            run.Level.Session.SetFlag("parry");
            run.Level.Session.SetFlag("bighookHurt");
            Assert.True(StepUntil(run, () => !Flag(run, "bighookHurt"), 30));
            Assert.Contains("Extra Damage: 10", run.Hud);
            // The parried hit costs 3 * (9 + 5) = 42, leaving 1937, again within one percent.
            Assert.Equal(1979f - 3f * (9f + 5f), BossHealth(run, 20f), 20f);
            // Hurting the player through bighookContact resets the extra damage to 0.
            run.Level.Session.SetFlag("bighookContact");
            Assert.Contains("Extra Damage: 0", Steps(run, 1).Hud);
        }

        [Fact]
        public void BugbotFightsByItselfWithShieldsMissilesAndBodyContactAndDies()
        {
            // No input is given: Bugbot is up within one frame, and one bracket around 100 on the
            // HUD is one shield.
            Run run = Steps(Level("player@100,150", Floor, Hp, "ZombossHelper/bugbot@200,144"), 1);
            Assert.True(Flag(run, "bugbot"));
            Assert.Contains("Bugbot Beta Build", run.Hud);
            Assert.Contains("[100]%", run.Hud);
            Assert.True(StepUntil(run, () => Health(run) == 83, 240));
            Assert.True(StepUntil(run, () => Find<Missile>(run) != null, 120));
            Missile missile = Find<Missile>(run);
            // When first seen, the missile is within 75 px of the player's x and more than 200 px
            // above the player (y below -50).
            Assert.InRange(missile.X, 100f - 75f, 100f + 75f);
            Assert.True(missile.Y < 150f - 200f);
            Assert.True(StepUntil(run, () => run.Hud.Contains("[[100]]%"), 300));

            AssertDeathFlagWins<Bugbot>(run, "bugbotDie");
        }

        [Fact]
        public void JumpingOnBugbotsHeadHurtsIt()
        {
            // C at frames 60, 90 and so on up to 270: eight jumps, from Range(2, 8) times 30.
            string[] jumps = Enumerable.Range(2, 8).Select(i => $"{30 * i}:C").ToArray();
            // Both shield flags are cleared on every frame from 1 to 300, so each hit lands
            // unshielded.
            Run run = Steps(Level(new[] { "player@100,150", Floor, Hp, "ZombossHelper/bugbot@200,144", "1-300:flag=!redShield", "1-300:flag=!blueShield" }.Concat(jumps).ToArray()), 1);
            Assert.True(StepUntil(run, () => BossHealth(run, 25f) < 2500f, 300));
            // Unshielded damage is 30 to 59 a hit (see the theory below), so the total must lie
            // between one hit and three.
            Assert.InRange(2500f - BossHealth(run, 25f), 30f, 59f * 3f);
        }

        [Theory]
        [InlineData(2, 1, 5)]
        [InlineData(1, 10, 19)]
        [InlineData(0, 30, 59)]
        public void BugbotTakesLessThroughEachShield(int shields, int least, int most)
        {
            string[] items = { "player@100,150", Floor, Hp, "flag=bugbot", "1:flag=bugbotHurt" };
            // Take(shields) adds no shield, the red one only, or both; a hurt flag at frame 1 then
            // costs between least and most, with 0.01 slack.
            Run run = Steps(Level(items.Concat(new[] { "flag=redShield", "flag=blueShield" }.Take(shields)).ToArray()), 1);
            Assert.InRange(2500f - BossHealth(run, 25f), least - 0.01f, most + 0.01f);
        }

        [Fact]
        public void EachBossDiesAtZeroWithItsDeathFlag()
        {
            // pharoahHurt is set once at the start and given 1001 frames; the other two bosses get
            // their hurt flag again on every frame from 1 to 100.
            foreach ((string boss, string hurt, int frames) in new[] { ("pharoah", "flag=pharoahHurt", 1001), ("bighook", "1-100:flag=bighookHurt", 100), ("bugbot", "1-100:flag=bugbotHurt", 100) })
            {
                Run run = Steps(Level("player@100,150", Floor, Hp, "flag=" + boss, hurt), frames);
                Assert.True(Flag(run, boss + "Die"), boss);
                // Dying clears the boss's own flag as well as setting its death flag.
                Assert.False(Flag(run, boss), boss);
            }
        }

        [Fact]
        public void TheExbossFlagRenamesEachBoss()
        {
            foreach ((string boss, string name) in new[] { ("pharoah", "Crumbling Pharaoh"), ("bighook", "Pitch Dark Bighook The Beardless"), ("bugbot", "Bugbot Alpha Build") })
            {
                Assert.Contains(name, Steps(Level("player@100,150", Floor, Hp, "flag=" + boss, "flag=exboss"), 1).Hud);
            }
        }
    }
}
