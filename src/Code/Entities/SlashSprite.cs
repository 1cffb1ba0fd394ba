/*
 * A short-lived sword slash spawned in front of the player. Every frame it snaps 16 pixels ahead
 * in its facing direction, drains player stamina and checks overlaps. Any seeker it touches is
 * removed. The first barrel, swabbie or bighook it hits, checked in that order, takes a single hit
 * per slash. The slash removes itself once its animation reaches the "nothing" state.
 */
using Celeste;
using Monocle;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using System.Timers;

namespace Celeste.Mod.ZombossHelper.Code
{
    [CustomEntity("ZombossHelper/slash"), Tracked(false)]
    public class SlashSprite : Entity
    {
        public Sprite sprite = GFX.SpriteBank.Create("slashSprite");

        private Facings face;

        private bool playedAnim = false;

        private const float minParrySeconds = 3.3f;

        private const float maxParrySeconds = 3.6f;

        private bool hasDoneDamage = false;

        private int timer = 0;

        /// <summary>
        /// Facings converts to +1 or -1, which Update uses to mirror the 16-pixel offset; the
        /// 32-by-32 box is centered on Position.
        /// </summary>
        public SlashSprite(Facings facing)
        {
            sprite = GFX.SpriteBank.Create("slashSprite");
            Add(sprite);
            sprite.Visible = true;
            this.face = facing;
            Collider = new Hitbox(32, 32, -16, -16);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(Scene);
        }

        public override void Update()
        {
            Level level = Scene as Level;
            Player player = Engine.Scene.Tracker.GetEntity<Player>();

            if (player != null)
            {
                Center = player.Center + new Vector2(16f * (int)face, 0);
                // Subtracts 110 on every frame the slash lives; SwordController refuses a new
                // slash until stamina is above zero again, so slashes are limited by stamina
                // refills.
                player.Stamina -= 110f; 
            }

            if (!playedAnim)
            {
                playedAnim = true;
                sprite.Play("slash");
            }
            // RemoveSelf only queues removal, so the hit checks below still run on this frame.
            if (sprite.CurrentAnimationID == "nothing")
            {
                RemoveSelf();
            }

            // Seekers are removed on contact regardless of hasDoneDamage, so one slash can clear
            // several of them across its frames.
            Seeker seeker = CollideFirst<Seeker>(Position);
            if (seeker != null)
            {
                seeker.RemoveSelf();
            }

            Barrel barrel = CollideFirst<Barrel>(Position);
            // hasDoneDamage is shared by barrel, swabbie and bighook; a slash overlapping both a
            // barrel and a swabbie damages only the barrel.
            if (barrel != null && !hasDoneDamage)
            {
                barrel.health -= 2;
                hasDoneDamage = true;
            }

            Swabbie swabbie = CollideFirst<Swabbie>(Position);
            if (swabbie != null && !hasDoneDamage)
            {
                swabbie.health -= 1;
                hasDoneDamage = true;
            }

            Bighook bighook = CollideFirst<Bighook>(Position);
            if (bighook != null && !hasDoneDamage)
            {
                level.Session.SetFlag("bighookHurt");

                // The parry window is inclusive: a parrybufferTimer from 3.3 through 3.6 sets the
                // parry flag in addition to bighookHurt.
                if (bighook.parrybufferTimer >= minParrySeconds && bighook.parrybufferTimer <= maxParrySeconds)
                {
                    Logger.Log(LogLevel.Warn, "ZombossHelper", "PARRY!");
                    level.Session.SetFlag("parry");
                }


                hasDoneDamage = true;
            }

            base.Update();
        }


        public override void Added(Scene scene)
        {
            base.Added(scene);
        }

        public override void SceneBegin(Scene scene)
        {
            base.SceneBegin(scene);
        }

        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
        }


        public override void Render()
        {
            base.Render();
        }


        public override void Removed(Scene scene)
        {
            base.Removed(scene);
        }
    }
}
