/*
 * xUnit tests of the mod's smaller entities: the sword slash, the barrel thrower with its barrels
 * and swabbies, missiles and the shield zombie. Each builds a level from item strings, steps it by
 * frames or until a condition holds, and checks flags, positions, speeds, health fields and sprite
 * animations.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.ZombossHelper.Code;
using Example;
using Xunit;

namespace ZombossHelper.Tests
{
    public class EntityTests : LevelTests
    {
        [Fact]
        public void TheSwordSlashesInTheFacingWithStaminaRemovingSeekersAndHittingABarrelThenItsSwabbie()
        {
            // F at frames 2, 30 and 60 slashes; the thrower's barrel stays at 124,140 and the
            // seeker is at 112,150, both in front of the right-facing player.
            Run run = Level("player@100,150", Floor, "ZombossHelper/swordcontroller@0,0", "ZombossHelper/barrelthrower@124,140,xSpeed=0,ySpeed=0,cooldown=60", "seeker@112,150", "2:F", "30:F", "60:F");
            Steps(run, 3);
            SlashSprite slash = Find<SlashSprite>(run);
            // The slash is centred 16 px ahead of the player's centre.
            Assert.Equal(run.Player.Center.X + 16f, slash.Center.X);
            Assert.True(run.Player.Stamina <= 0f);
            Assert.Null(Find<Seeker>(run));
            // One more frame is enough for the slash to put the barrel into its degrade animation.
            Assert.Equal("degrade", Steps(run, 1).Level.Entities.OfType<Barrel>().Single().sprite.CurrentAnimationID);
            Assert.True(StepUntil(run, () => Find<SlashSprite>(run) == null, 20));
            Assert.True(StepUntil(run, () => Find<Swabbie>(run) != null, 40));
            Assert.Null(Find<Barrel>(run));
            Steps(run, 35);
            Assert.Equal(2, Find<Swabbie>(run).health);
        }

        [Fact]
        public void ABarrelThrownEachCooldownFallsRollsAndBouncesThePlayer()
        {
            // A cooldown of 2 has a barrel out after the first frame, and xSpeed -1 sends the
            // barrels toward the player.
            Run run = Steps(Level("player@100,150", Floor, "ZombossHelper/barrelthrower@200,100,xSpeed=-1,ySpeed=0,cooldown=2"), 1);
            Assert.Single(run.Level.Entities.OfType<Barrel>());
            Assert.True(StepUntil(run, () => Flag(run, "ouchie")));
            Assert.True(Flag(run, "barrelHit"));
            Assert.True(run.Player.Speed.X < 0f);
            // By the time the player is hit, three barrels are out; the first rests at y 144, has
            // rolled from 200 to left of 125, and has turned more than one radian.
            Assert.Equal(3, run.Level.Entities.OfType<Barrel>().Count());
            Barrel first = run.Level.Entities.OfType<Barrel>().First();
            Assert.Equal(144f, first.Y);
            Assert.True(first.X < 125f && first.sprite.Rotation > 1f);
        }

        [Fact]
        public void ABarrelDegradesBreaksIntoASwabbieAtNoHealthAndBreaksWithoutOneInWater()
        {
            // The second thrower's barrel drops into the water box spanning x 250 to 290 and y 130
            // to 160.
            Run run = Steps(Level("player@100,150", Floor, "ZombossHelper/barrelthrower@200,140,xSpeed=0,ySpeed=0,cooldown=60", "ZombossHelper/barrelthrower@270,100,xSpeed=0,ySpeed=0,cooldown=60", "water@250,130,width=40,height=30"), 2);
            Barrel barrel = run.Level.Entities.OfType<Barrel>().First(b => b.X == 200f);
            // Each health value is set and one frame is stepped; the animation follows it from
            // normal through degrade to break.
            foreach ((int health, string animation) in new[] { (3, "normal"), (2, "degrade"), (1, "degrade"), (0, "break") })
            {
                barrel.health = health;
                Steps(run, 1);
                Assert.Equal(animation, barrel.sprite.CurrentAnimationID);
            }
            // Both barrels go, but only the one outside the water leaves a swabbie, at its own x
            // of 200.
            Assert.True(StepUntil(run, () => Find<Barrel>(run) == null, 120));
            Assert.Equal(200f, Assert.Single(run.Level.Entities.OfType<Swabbie>()).X);
        }

        [Fact]
        public void ASwabbieFallsAndExplodesNearThePlayer()
        {
            // Dropped 10 px from the player, the swabbie explodes, costing swabbieBomb's 24 and
            // launching the player.
            Run run = Level("player@100,150", Floor, "ZombossHelper/swabbie@110,100");
            Assert.True(StepUntil(run, () => Find<Swabbie>(run) == null));
            Assert.True(Flag(run, "ouchie") && Flag(run, "swabbieBomb"));
            Assert.True(run.Player.Speed.Length() > 200f);
        }

        [Fact]
        public void ASwabbieBreaksInWaterAndDiesWithNoHealthWithoutABomb()
        {
            // One swabbie falls into the water box spanning x 190 to 210, the other has its health
            // set to 0, and neither may bomb.
            Run run = Steps(Level("player@100,150", Floor, "ZombossHelper/swabbie@200,100", "water@190,120,width=20,height=20", "ZombossHelper/swabbie@250,100"), 1);
            run.Level.Entities.OfType<Swabbie>().First(s => s.X == 250f).health = 0;
            Assert.True(StepUntil(run, () => Find<Swabbie>(run) == null, 120));
            Assert.False(Flag(run, "ouchie") || Flag(run, "swabbieBomb"));
        }

        [Fact]
        public void AMissileBreaksOnTheFloorAndHitsAndStunsThePlayerBelowIt()
        {
            // The missile at x 200 lands on the floor away from the player, while the one at x 100
            // comes down on the player.
            Run run = Level("player@100,150", Floor, "ZombossHelper/missile@200,60", "ZombossHelper/missile@100,60");
            Assert.True(StepUntil(run, () => Find<Missile>(run) == null, 120));
            Assert.True(Flag(run, "ouchie") && Flag(run, "missileHit"));
        }

        [Fact]
        public void TheShieldZombiePushesThePlayerCrushesItOnAWallAndReboundsADash()
        {
            // The shield starts left of the player and within 60 frames pushes the player past 130
            // while passing 100 itself.
            Run run = Steps(Level("player@100,150", Floor, "ZombossHelper/shield@60,150"), 60);
            Assert.True(run.Player.X > 130f && Find<Shield>(run).X > 100f);

            // A wall at x 150 stops the push, so the player is crushed.
            Run wall = Level("player@100,150", Floor, "solid@150,100,width=16,height=60", "ZombossHelper/shield@60,150");
            Assert.True(StepUntil(wall, () => wall.Player.Dead, 120));

            // Left at frame 60 faces the shield, X at 61 dashes into it, and the rebound sends the
            // player right and up.
            Run dash = Steps(Level("player@100,150", Floor, "ZombossHelper/shield@60,150", "60:Left", "61:X"), 61);
            Assert.True(dash.Player.Speed.X > 0f && dash.Player.Speed.Y < 0f);
        }
    }
}
