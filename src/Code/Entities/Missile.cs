/*
 * A projectile created from code rather than from map data. It falls straight down at a randomised
 * speed and removes itself with a sound once it touches a solid on any side. Touching the player
 * launches them and, unless an "ouchie" window is already running, raises "ouchie" and
 * "missileHit" so that HPController deals 35 damage and a stun.
 */
using System;
using Monocle;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.Entities;
using static Celeste.Mod.ZombossHelper.ZombossHelperModule;
using FMOD.Studio;
using Celeste.Mod.UI;

namespace Celeste.Mod.ZombossHelper.Code
{
    [Tracked(false)]
    [CustomEntity("ZombossHelper/missile")]
    public class Missile : Actor
    {
        private PlayerCollider playerCollider;

        public Sprite sprite = GFX.SpriteBank.Create("missile");

        private Random rand = new Random();

        private bool falling = true;

        private float speedRand = 1f;

        public Missile(Vector2 position) : base(position)
        {

            sprite = GFX.SpriteBank.Create("missile");

            Position = position;

            Add(sprite);
            // NextFloat(rand, 0.5f) is in [0, 0.5), so the multiplier is in [1, 1.5) and the
            // missile falls at 80–120 px per second.
            speedRand *= 1f + Calc.NextFloat(rand, 0.5f);
            sprite.Visible = true;

            Collider = new Hitbox(8, 8, -4, -4);
            playerCollider = new PlayerCollider(OnPlayer, new Hitbox(8, 8, -4, -4));
            Add(playerCollider);
        }

		public override void Awake(Scene scene)
		{
			base.Awake(Scene);
		}

		public override void Update()
        {
            Level level = Scene as Level;
            Player player = Engine.Scene.Tracker.GetEntity<Player>();

            if (player == null) return;

            // Sets a fixed quarter-turn rotation every frame rather than adding to it.
            sprite.Rotation = (float)(Math.PI / 2);

            if (falling)
            {
                MoveV(speedRand * Engine.DeltaTime * 80, null);
            }

            // Tests one pixel away from the centre in each of the four directions, so a wall
            // beside the missile destroys it as well as the floor below.
            if (CollideCheck<Solid>(Center + Vector2.UnitX) || CollideCheck<Solid>(Center + Vector2.UnitY) || CollideCheck<Solid>(Center - Vector2.UnitX) || CollideCheck<Solid>(Center - Vector2.UnitY))
            {
                Audio.Play("event:/game/general/wall_break_dirt");
                RemoveSelf();
            }

            base.Update();

        }

        /// <summary>
        /// The launch and sound happen on every touch; only the damage flags are held back by
        /// "ouchie". The missile is removed either way.
        /// </summary>
        private void OnPlayer(Player player)
        {
            Level level = Scene as Level;

            player.ExplodeLaunch(Center, false, true);
            Audio.Play("event:/game/general/wall_break_dirt");
            if (!level.Session.GetFlag("ouchie") && player != null)
            {
                level.Session.SetFlag("ouchie", true);
                level.Session.SetFlag("missileHit", true);
            }
            RemoveSelf();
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
