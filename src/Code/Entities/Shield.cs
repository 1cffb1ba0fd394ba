/*
 * A solid vertical barrier that follows the player sideways. Each frame Update rebuilds a tall,
 * thin hitbox. It makes the barrier collidable only once the player is at least 16 pixels to its
 * right, then slides it one pixel per frame toward the player's center X. While the player is left
 * of that line, the barrier stays still and lets them pass. Dashing into it calls OnDashed, which
 * bounces the player back sideways from the barrier.
 */
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod;
using System;

namespace Celeste.Mod.ZombossHelper.Code
{
    [CustomEntity("ZombossHelper/shield")]
    public class Shield : Solid
    {

        public int attackTimer;

        public int attackType;

        public int phase;

        public Sprite sprite;

        public Sprite forceField;

        private SoundSource chargeSfx;

        private bool showedUp;

        private Random rand = new Random();

        public const float height = -24f;

        private Vector2 targetPos;

        private TalkComponent talk;

        public Vector2 velocity;

        public float cutsceneTimer = 0;

        private float moveLerp = 0;


        public int health = 0;

        private Wiggler wiggler;

        /// <summary>
        /// The Solid starts with a zero-size collider; Update swaps in the real hitbox only once a
        /// player exists, so before that nothing can touch it.
        /// </summary>
        public Shield(EntityData data, Vector2 offset) : base(data.Position + offset, 0f, 0f, false)
        {
            sprite = GFX.SpriteBank.Create("shield");
            forceField = GFX.SpriteBank.Create("forcefield");
            Add(sprite);
            Add(forceField);
            Add(chargeSfx = new SoundSource());
            // Dash contacts go to OnDashed instead of the default Solid handling.
            OnDashCollide = OnDashed;
            Add(wiggler = Wiggler.Create(1.2f, 2f, null, false, false));
        }

        public override void Awake(Scene scene)
        {
            int randomNumber = rand.Next(100, 999);
            Logger.Log(LogLevel.Warn, $"SHIELDZOMBIE-Z{randomNumber}", "FORCEFIELD, ACTIVATE. CRUSHING COMMAND RECEIVED FROM BASE. COMPRESS THE REDHEAD.");
            base.Awake(Scene);
        }

        public override void Update()
        {
            // Depth is set again every frame so the barrier draws in front of nearly everything
            // else.
            Depth = -1000000;
            Level level = Scene as Level;
            Player player = Engine.Scene.Tracker.GetEntity<Player>();
            forceField.X = 12;
            // The force field sprite is stretched 64 times vertically so it covers the tall
            // hitbox.
            forceField.Scale = new Vector2(1, 64);

            // With no player, or on the frame the player respawns, the rest of Update is skipped,
            // including base.Update, so the barrier neither moves nor changes collision.
            if (player == null || player.JustRespawned)
            {
                return;
            }

            // The box spans from 8 to 16 pixels right of X and 950 pixels above and below Y, so it
            // blocks the whole screen height.
            Collider = new Hitbox(8, 1900, 8, -950);

            // Example: with X at 100 the barrier turns solid once the player's X reaches 116;
            // below that it is non-collidable so the player can cross it.
            if (player.X - 16 < X)
            {
                showedUp = false;
                Collidable = false;
            }
            else
            {
                showedUp = true;
                Collidable = true;
            }

            if (!showedUp)
            {
                targetPos = new Vector2(player.Center.X, player.Center.Y + 32);
            }
            else
            {
                targetPos = new Vector2(player.Center.X, player.Center.Y);
                // Moves at most 1 pixel per frame toward the player's center X, using Solid
                // movement so riders are carried or pushed rather than overlapped.
                MoveTowardsX(targetPos.X, 1f);
            }



            base.Update();
        }

        public DashCollisionResults OnDashed(Player player, Vector2 direction)
        {
            if (player != null)
            {
                // The launch origin takes the barrier's center X and the player's own center Y, so
                // the blast pushes the player purely sideways.
                player.ExplodeLaunch(Center + new Vector2(0, player.Center.Y - Center.Y));
            }
            return DashCollisionResults.Rebound;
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

        public void UpdateVelocity()
        {
            Level level = Scene as Level;
            Player player = Engine.Scene.Tracker.GetEntity<Player>();
        }

        private void OnPlayer(Player player)
        {

        }

        public override void Render()
        {
            Level level = Scene as Level;
            Player player = Engine.Scene.Tracker.GetEntity<Player>();

            base.Render();
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
        }

        private double ToRadians(double degrees)
        {
            // Example: 180 degrees gives PI.
            return degrees * (Math.PI / 180);
        }
    }
}
