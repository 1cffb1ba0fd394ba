/*
 * An invisible controller that turns the mod's sword-attack binding into SlashSprite entities
 * aimed by the player's facing.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Celeste;

namespace Celeste.Mod.ZombossHelper.Code
{
    [CustomEntity("ZombossHelper/swordcontroller")]
    public class SwordController : Entity
    {
        private float swordDelay = 0f;

        public SwordController(EntityData data, Vector2 offset)
        {

        }

        public override void Awake(Scene scene)
        {
            base.Awake(Scene);
        }

        public override void Update()
        {
            Level level = Scene as Level;
            Player player = Engine.Scene.Tracker.GetEntity<Player>();

            // Counts frames, not seconds; after a slash it is set to 5, so the next slash can
            // start five frames later.
            swordDelay--;

            // Requires positive stamina, which each slash drains, so further slashes wait until
            // the player's stamina is restored.
            if (ZombossHelperModule.Settings.SwordAttack.Pressed && swordDelay <= 0 && player != null && player.Stamina > 0f)
            {
                SlashSprite slashSprite = new SlashSprite(player.Facing);
                Scene.Add(slashSprite);
                swordDelay = 5f;
            }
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

        /// <summary>
        /// Left empty so the controller draws nothing.
        /// </summary>
        public override void Render()
        {
        }


        public override void Removed(Scene scene)
        {
            base.Removed(scene);
        }
    }
}
