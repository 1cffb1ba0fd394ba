/*
 * A small falling enemy that blows up when the player gets close. Update checks distance to the
 * player first, then water contact and health, and finally applies its own gravity through MoveV.
 * Each of the first three paths removes the entity, the first two with an explosion sound and a
 * displacement burst.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste;
using Celeste.Mod.Entities;

namespace Celeste.Mod.ZombossHelper.Code
{
    [CustomEntity("ZombossHelper/swabbie"), Tracked(false)]
    public class Swabbie : Actor
    {
        public Sprite sprite = GFX.SpriteBank.Create("swabbie");

        private int timer = 0;

        /// <summary>
        /// Each slash takes 1, so a third hit removes it silently, with no explosion or launch.
        /// </summary>
        public int health = 3;

        private Vector2 speed = Vector2.Zero;

        public Swabbie(Vector2 position) : base(position)
        {
            sprite = GFX.SpriteBank.Create("swabbie");
            Add(sprite);
            sprite.Visible = true;
            Collider = new Hitbox(5, 9, -2, -1);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(Scene);
        }

        public override void Update()
        {
            // Turning off AllowPushing stops moving solids from shoving it.
            AllowPushing = false;

            Level level = Scene as Level;
            Player player = Engine.Scene.Tracker.GetEntity<Player>();

            if (player != null)
            {
                // Distance is measured from a point 3 pixels above its center; within 16 pixels it
                // explodes.
                if (Vector2.Distance(player.Center, Center + new Vector2(0, -3)) <= 16f)
                {
                    // Both flags are set only while "ouchie" is still unset, so only the first
                    // explosion in the session marks them; later ones still launch the player.
                    if (!level.Session.GetFlag("ouchie") && player != null)
                    {
                        level.Session.SetFlag("ouchie");
                        level.Session.SetFlag("swabbieBomb");
                    }

                    Audio.Play("event:/new_content/game/10_farewell/puffer_splode");
                    // The player is launched away from the swabbie's center.
                    player.ExplodeLaunch(Center, true);
                    level.Displacement.AddBurst(Position, 1, 24, 64);
                    RemoveSelf();
                }
            }

            if (CollideCheck<Water>())
            {
                level.Displacement.AddBurst(Position, 1, 24, 64);
                Audio.Play("event:/new_content/game/10_farewell/puffer_splode");
                RemoveSelf();
            }
            if (health <= 0)
            {
                RemoveSelf();
            }

            // Speed is scaled by DeltaTime times 16, and a collision zeroes it. Example: at 60 fps
            // with speed 1.2 it moves about 0.32 pixels that frame.
            if (MoveV(speed.Y * Engine.DeltaTime * 16, null))
            {
                speed.Y = 0f;
            }

            // Gravity of 0.12 per frame is added after moving, so even when resting it starts the
            // next frame with 0.12.
            speed.Y += 0.12f;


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
