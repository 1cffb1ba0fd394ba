// Stand-in for Celeste's actors, solids, player and player components: not the game. Pixel-step
// moves stopped by solids; solids that push, carry and squish; a player on Left/Right, C (jump),
// X (dash), Z (grab) and Up (talk), with gravity and stamina.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste
{
    public class Actor : Entity
    {
        public bool AllowPushing = true;
        private Vector2 remainder;

        public Actor(Vector2 position) : base(position)
        {
        }

        public bool MoveH(float moveH, Action onCollide = null) => Move(ref remainder.X, moveH, Vector2.UnitX, MoveExact, onCollide);

        public bool MoveV(float moveV, Action onCollide = null) => Move(ref remainder.Y, moveV, Vector2.UnitY, MoveExact, onCollide);

        public void MoveTowardsX(float targetX, float maxAmount, Action onCollide = null)
        {
            MoveH(Calc.Approach(X + remainder.X, targetX, maxAmount) - X - remainder.X, onCollide);
        }

        // Adds `amount` to the sub-pixel counter and takes its whole pixels one step at a time;
        // true (and the counter cleared) when a step is refused.
        internal static bool Move(ref float counter, float amount, Vector2 axis, Func<Vector2, bool> step, Action onCollide = null)
        {
            counter += amount;
            int move = (int)Math.Round(counter);
            counter -= move;
            for (; move != 0; move -= Math.Sign(move))
            {
                if (!step(axis * Math.Sign(move)))
                {
                    counter = 0f;
                    onCollide?.Invoke();
                    return true;
                }
            }
            return false;
        }

        internal bool MoveExact(Vector2 step)
        {
            if (CollideCheck<Solid>(Position + step))
            {
                return false;
            }
            Position += step;
            return true;
        }

        internal virtual bool IsRiding(Solid solid) => Collider != null && Collider.Collides(Position + Vector2.UnitY, solid.Collider, solid.Position);

        internal virtual void Squish()
        {
        }
    }

    public class Solid : Entity
    {
        public Func<Player, Vector2, DashCollisionResults> OnDashCollide;
        private Vector2 remainder;

        public Solid(Vector2 position, float width, float height, bool safe) : base(position)
        {
            // The safe argument is dropped in this stub, unlike Celeste, which keeps it on the
            // platform.
            Collider = new Hitbox(width, height);
        }

        public void MoveH(float moveH) => Actor.Move(ref remainder.X, moveH, Vector2.UnitX, Step);

        public void MoveV(float moveV) => Actor.Move(ref remainder.Y, moveV, Vector2.UnitY, Step);

        public void MoveTo(Vector2 position)
        {
            MoveH(position.X - X - remainder.X);
            MoveV(position.Y - Y - remainder.Y);
        }

        public void MoveTowardsX(float x, float amount) => MoveH(Calc.Approach(X + remainder.X, x, amount) - X - remainder.X);

        // Moves until another solid is in the way; true when one was.
        public bool MoveHCollideSolids(float moveH, bool thruDashBlocks) => Actor.Move(ref remainder.X, moveH, Vector2.UnitX, StepUnlessSolid);

        /// <summary>
        /// thruDashBlocks is ignored on both axes in this stub, whereas Celeste uses it to let the
        /// solid go through dash blocks.
        /// </summary>
        public bool MoveVCollideSolids(float moveV, bool thruDashBlocks) => Actor.Move(ref remainder.Y, moveV, Vector2.UnitY, StepUnlessSolid);

        public bool HasPlayerClimbing() => Scene?.Tracker.GetEntity<Player>()?.Climbing == this;

        private bool StepUnlessSolid(Vector2 step) => !CollideCheck<Solid>(Position + step) && Step(step);

        // One pixel: the actors riding it (or the player climbing it) come along, the actors in the way
        // are pushed, and one pushed into another solid is squished.
        private bool Step(Vector2 step)
        {
            if (!Collidable || Scene == null)
            {
                Position += step;
                return true;
            }
            List<Actor> actors = Scene.Entities.OfType<Actor>().ToList();
            List<Actor> riders = actors.Where(actor => actor.IsRiding(this)).ToList();
            Position += step;
            Collidable = false;
            foreach (Actor actor in actors.Where(actor => actor.AllowPushing && actor.Collidable))
            {
                if (Collider.Collides(Position, actor.Collider, actor.Position))
                {
                    for (float depth = Depth(actor, step); depth > 0f; depth--)
                    {
                        if (!actor.MoveExact(step))
                        {
                            actor.Squish();
                            break;
                        }
                    }
                }
                else if (riders.Contains(actor))
                {
                    actor.MoveExact(step);
                }
            }
            Collidable = true;
            return true;
        }

        // How far an actor inside this solid must go along the step to come out at its far edge.
        private float Depth(Actor actor, Vector2 step)
        {
            Vector2 near = Position + Collider.Position;
            Vector2 far = near + new Vector2(Collider.Width, Collider.Height);
            Vector2 actorNear = actor.Position + actor.Collider.Position;
            Vector2 actorFar = actorNear + new Vector2(actor.Collider.Width, actor.Collider.Height);
            return (float)Math.Ceiling(Math.Abs(Vector2.Dot(step, step.X + step.Y > 0f ? far - actorNear : actorFar - near)));
        }
    }

    public class Player : Actor
    {
        public Vector2 Speed;
        public Facings Facing = Facings.Right;
        public float Stamina = 110f;
        public bool JustRespawned;
        public bool Dead;
        private float dashTimer;

        public Player(Vector2 position) : base(position)
        {
            Collider = new Hitbox(8f, 11f, -4f, -11f);
        }

        public Solid Climbing { get; private set; }

        public override void Update()
        {
            float delta = Engine.DeltaTime;
            bool onGround = CollideCheck<Solid>(Position + Vector2.UnitY);
            if (onGround)
            {
                Stamina = 110f;
            }
            int input = (MInput.Check(Keys.Right) ? 1 : 0) - (MInput.Check(Keys.Left) ? 1 : 0);
            if (input != 0 && dashTimer <= 0f)
            {
                Facing = (Facings)input;
            }
            Climbing = MInput.Check(Keys.Z) && dashTimer <= 0f ? CollideFirst<Solid>(Position + Vector2.UnitX * (int)Facing) : null;
            if (dashTimer > 0f)
            {
                dashTimer -= delta;
            }
            else if (MInput.Pressed(Keys.X))
            {
                dashTimer = 0.15f;
                Speed = new Vector2(240f * (int)Facing, 0f);
            }
            else if (Climbing != null)
            {
                Speed = Vector2.Zero;
            }
            else
            {
                Speed.X = Calc.Approach(Speed.X, 90f * input, 1000f * delta);
                Speed.Y = Math.Min(Speed.Y + 900f * delta, 160f);
                if (onGround && MInput.Pressed(Keys.C))
                {
                    Speed.Y = -210f;
                }
            }
            MoveH(Speed.X * delta, OnCollideH);
            MoveV(Speed.Y * delta, () => Speed.Y = 0f);
            base.Update();
        }

        // A dash into a solid asks it what happens: a rebound throws the player back and up.
        private void OnCollideH()
        {
            Vector2 direction = new Vector2(Math.Sign(Speed.X), 0f);
            Solid solid = CollideFirst<Solid>(Position + direction);
            if (dashTimer > 0f && solid?.OnDashCollide?.Invoke(this, direction) == DashCollisionResults.Rebound)
            {
                dashTimer = 0f;
                Speed = new Vector2(-120f * direction.X, -120f);
            }
            else
            {
                Speed.X = 0f;
            }
        }

        public void Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true)
        {
            // Every argument is ignored and the player is always marked dead and removed, whereas
            // Celeste plays a death, can skip it under invincibility when evenIfInvincible is
            // false, and returns the dead body.
            Dead = true;
            RemoveSelf();
        }

        /// <summary>
        /// snapUp is ignored in this stub, unlike Celeste, where it can turn a low launch upward.
        /// </summary>
        public void ExplodeLaunch(Vector2 from, bool snapUp = true, bool sidesOnly = false) => Launch(from, 280f, sidesOnly);

        public void PointBounce(Vector2 from) => Launch(from, 220f, false);

        public void ReflectBounce(Vector2 direction)
        {
            if (direction.X != 0f)
            {
                Speed.X = 220f * direction.X;
            }
            if (direction.Y != 0f)
            {
                Speed.Y = 220f * direction.Y;
            }
        }

        private void Launch(Vector2 from, float speed, bool sidesOnly)
        {
            Vector2 direction = Center - from;
            if (sidesOnly)
            {
                direction.Y = 0f;
            }
            Speed = direction == Vector2.Zero ? new Vector2(0f, -speed) : Vector2.Normalize(direction) * speed;
            dashTimer = 0f;
        }

        internal override bool IsRiding(Solid solid) => Climbing == solid || base.IsRiding(solid);

        internal override void Squish() => Die(Vector2.Zero);
    }

    public class PlayerCollider : Component
    {
        public Action<Player> OnCollide;
        public Collider Collider;

        /// <summary>
        /// featherCollider is ignored in this stub, whereas Celeste uses it while the player is a
        /// feather.
        /// </summary>
        public PlayerCollider(Action<Player> onCollide, Collider collider = null, Collider featherCollider = null)
        {
            OnCollide = onCollide;
            Collider = collider;
        }

        // Each frame the player overlaps this hitbox (the entity's own when none was given).
        public override void Update()
        {
            // The check runs in this component's own update, so an inactive entity never triggers
            // it, unlike Celeste, where the player checks every PlayerCollider.
            Player player = Scene?.Tracker.GetEntity<Player>();
            Collider collider = Collider ?? Entity.Collider;
            if (player != null && Entity.Collidable && collider != null && collider.Collides(Entity.Position, player.Collider, player.Position))
            {
                OnCollide(player);
            }
        }
    }

    public class TalkComponent : Component
    {
        public struct HoverDisplay
        {
        }

        public Hitbox Bounds;
        public Action<Player> OnTalk;

        public TalkComponent(Rectangle bounds, Vector2 drawAt, Action<Player> onTalk, HoverDisplay hoverDisplay = default)
        {
            // drawAt and hoverDisplay are ignored and no prompt is drawn, unlike Celeste, which
            // shows a hover prompt.
            Bounds = new Hitbox(bounds.Width, bounds.Height, bounds.X, bounds.Y);
            OnTalk = onTalk;
        }

        // The player in its bounds pressing Up (Talk).
        public override void Update()
        {
            Player player = Scene?.Tracker.GetEntity<Player>();
            if (player != null && MInput.Pressed(Keys.Up) && Bounds.Collides(Entity.Position, player.Collider, player.Position))
            {
                OnTalk(player);
            }
        }
    }
}
