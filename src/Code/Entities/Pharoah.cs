/*
 * A boss that waits behind a talk prompt and, once the player interacts, alternates between an
 * orbiting phase where it can be hurt and a bouncing flail attack, then plays a death sequence. It
 * drives HPController only through session flags. It keeps "pharoah" up while active, sets
 * "pharoahHurt" on each idle frame the player climbs it, and raises "ouchie"/"pharoahMelee" on a
 * flail hit; HPController answers with "pharoahDie" when HP runs out. attackTimer, attackType and
 * the x/y bounce velocity carry state from frame to frame, and originalPosition, taken in Added,
 * anchors the orbit. Each phase also changes the wind pattern.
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
    [CustomEntity("ZombossHelper/pharoah")]
    public class Pharoah : Solid
    {
        /// <summary>
        /// Seconds spent in the current phase; reset at each phase change.
        /// </summary>
        public float attackTimer = 0f;

        /// <summary>
        /// 0 is the idle orbit and 1 the flail attack. Death sets -12, which matches neither
        /// branch, so attacking stops.
        /// </summary>
        public int attackType = 0;

        public int phase = 0;

        private Random rand = new Random();

        public int health = 0;

        public Sprite sprite;

        private SoundSource chargeSfx;

        public Vector2 velocity;

        public bool startFight = false;

        private bool lerpRebound = false;

        public int movetimer = 0;

        /// <summary>
        /// Direction of acceleration on each axis; picked at random when a flail begins and
        /// re-picked when it hits a wall.
        /// </summary>
        private bool negativeX = false;
        private bool negativeY = false;


        private Vector2 originalPosition;

        public const float height = -24;

        private TalkComponent talk;

        private float deadTimer = 0f;

        public float cutsceneTimer = 0;

        /// <summary>
        /// Bounce velocity on each axis, applied as value × 16 × DeltaTime per frame and reset to 0
        /// on a collision.
        /// </summary>
        private float x = 0;

        private float y = 0;

        /// <summary>
        /// Spin added to the sprite rotation every flail frame; it ramps by 0.05 per frame up to a
        /// cap of 0.3.
        /// </summary>
        private float rotator= 0;

        /// <summary>
        /// Makes the wind change only once per flail attack.
        /// </summary>
        private bool setWind = false;

        /// <summary>
        /// Seconds spent orbiting, which feeds the orbit's cosine and sine.
        /// </summary>
        private float moveLerp = 0;

        /// <summary>
        /// Stays false until the player talks to the boss, and all fight logic waits on it.
        /// </summary>
        private bool ready = false;

        public Pharoah(EntityData data, Vector2 offset)
            : base(data.Position + offset, 16, 16, false)
        {
            sprite = GFX.SpriteBank.Create("pharoah");
            Add(sprite);

            Add(chargeSfx = new SoundSource());

            // 8 px wide and centred on Position horizontally, reaching 16 px downward.
            Collider = new Hitbox(8, 16, -4, 0);

            Add(new PlayerCollider(OnPlayer, null, null));

            // The talk zone is 48 × 96, starting 24 px left of and above Position.
            Add(this.talk = new TalkComponent(new Rectangle(-24, -24, 48, 96), new Vector2(-0.5f, -20), this.Interact, default(TalkComponent.HoverDisplay)));
        }

        /// <summary>
        /// Can only happen once, because the talk component is removed as the fight starts.
        /// </summary>
        private void Interact(Player player)
        {
            Level level = Scene as Level;
            ready = true;
            this.talk.RemoveSelf();
            level.Displacement.AddBurst(Position, 1f, 56f, 80f, 1f, null, null);
        }

        public override void Awake(Scene scene)
		{
            Logger.Log(LogLevel.Warn, "ZombossHelper", "the pharoah has risen!");
			base.Awake(Scene);
		}

		public override void Update()
		{

            Level level = Scene as Level;
            Player player = Engine.Scene.Tracker.GetEntity<Player>();
            WindController wind = Scene.Entities.FindFirst<WindController>();

            //will always skip attack cycle if this is false.
            if (ready)
            {
                // Death timeline: the "death" animation starts at 0.02 s, bloom rises by 0.5 per
                // frame from 0.6 to 2.9 s and falls by 4 per frame from 3 s, and at 3.2 s bloom
                // goes back to 1 and the entity removes itself.
                if (level.Session.GetFlag("pharoahDie"))
                {
                    attackType = -12;
                    wind = new WindController(WindController.Patterns.Up);
                    level.Session.SetFlag("win", true);

                    deadTimer += Engine.DeltaTime;

                    // True only on the one frame where deadTimer crosses 0.02, so the animation is
                    // not restarted.
                    if (deadTimer >= 0.02f && deadTimer - Engine.DeltaTime < 0.02f)
                    {
                        sprite.Play("death");
                    }

                    if (deadTimer >= 0.6 && deadTimer <= 2.9f)
                    {
                        level.Bloom.Strength += 0.5f;
                    }

                    if (deadTimer >= 3f)
                    {
                        level.Bloom.Strength -= 4f;
                    }

                    if (deadTimer >= 3.2f)
                    {
                        level.Bloom.Strength = 1f;
                        RemoveSelf();
                    }
                }
                else
                {
                    // Raised again every frame while alive, which keeps HPController's damage
                    // logic and the HUD bar active.
                    level.Session.SetFlag("pharoah", true);
                }

                attackTimer += Engine.DeltaTime;

                // Without a player the attack timer still advances, but the phases and base.Update
                // are skipped.
                if (player == null) return;

                if (attackType == 0)
                {
                    sprite.Rotation = 0f;

                    wind?.SetPattern(WindController.Patterns.Down);
                    wind?.SetPattern(WindController.Patterns.Down);
                    wind?.SetPattern(WindController.Patterns.Down);

                    // Climbing this Solid is the only way to hurt it. HPController removes 1 HP
                    // for each frame the flag is set.
                    if (HasPlayerClimbing())
                    {
                        level.Session.SetFlag("pharoahHurt", true);
                    }
                    else
                    {
                        level.Session.SetFlag("pharoahHurt", false);
                    }

                    sprite.Y = 0f;

                    if (!level.Session.GetFlag("pharoahDie"))
                    {
                        sprite.Play("idle");
                    }
                    // Puts back the small hitbox after a flail has enlarged it.
                    Collider = new Hitbox(8, 16, -4, 0);
                    moveLerp += Engine.DeltaTime;
                    // The horizontal path has a 4 s period and 32 px amplitude, the vertical one a
                    // 2 s period and 16 px amplitude, giving a figure-eight around the anchor. At
                    // moveLerp 0.5 the offset is about (22.6, 16).
                    float circleX = (float)(32 * Math.Cos(moveLerp * Math.PI * 2 / 4));
                    float circleY = (float)(16 * Math.Sin(moveLerp * Math.PI * 2 / 2));
                    MoveTo(originalPosition + new Vector2(circleX, circleY));

                    // After 5 s of orbiting, random directions are chosen and the flail begins
                    // with a fresh timer and spin.
                    if (attackTimer >= 5f)
                    {
                        if (rand.Next(2) == 1)
                        {
                            negativeX = true;
                        } else
                        {
                            negativeX = false;
                        }

                        if (rand.Next(2) == 1)
                        {
                            negativeY = true;
                        }
                        else
                        {
                            negativeY = false;
                        }
                        attackType = 1;
                        attackTimer = 0;
                        rotator = 0;
                        setWind = false;
                    }
                }

                if (attackType == 1)
                {
                    // Cannot be hurt during a flail, even while the player climbs it.
                    level.Session.SetFlag("pharoahHurt", false);

                    sprite.Play("flail");

                    // From 2.6 s the spin winds up before the attack proper starts at 3 s.
                    if (attackTimer >= 2.6f)
                    {
                        rotator += 0.05f;
                        if (rotator >= 0.3f)
                        {
                            rotator = 0.3f;
                        }
                    }

                    // The active attack runs from 3 s until 12 s.
                    if (attackTimer >= 3f)
                    {

                        if (!setWind)
                        {
                            setWind = true;
                            // With no wind controller present, one is created with no pattern, and
                            // the directional choice waits for a later attack.
                            if (wind == null)
                            {
                                wind = new WindController(WindController.Patterns.None);
                                Scene.Add(wind);
                            }
                            else
                            {
                                wind.SetPattern(WindController.Patterns.None);

                                int windType = rand.Next(4);

                                // With "exboss" set, every case applies RightCrazy then Up.
                                // Otherwise the roll picks a strong left or right wind paired with
                                // up or down.
                                if (level.Session.GetFlag("exboss"))
                                {
                                    switch (windType)
                                    {
                                        case 0:
                                            wind.SetPattern(WindController.Patterns.RightCrazy);
                                            wind.SetPattern(WindController.Patterns.Up);
                                            break;

                                        case 1:
                                            wind.SetPattern(WindController.Patterns.RightCrazy);
                                            wind.SetPattern(WindController.Patterns.Up);
                                            break;

                                        case 2:
                                            wind.SetPattern(WindController.Patterns.RightCrazy);
                                            wind.SetPattern(WindController.Patterns.Up);
                                            break;

                                        case 3:
                                            wind.SetPattern(WindController.Patterns.RightCrazy);
                                            wind.SetPattern(WindController.Patterns.Up);
                                            break;
                                    }
                                }
                                else
                                {
                                    switch (windType)
                                    {
                                        case 0:
                                            wind.SetPattern(WindController.Patterns.LeftStrong);
                                            wind.SetPattern(WindController.Patterns.Up);
                                            break;

                                        case 1:
                                            wind.SetPattern(WindController.Patterns.RightStrong);
                                            wind.SetPattern(WindController.Patterns.Up);
                                            break;

                                        case 2:
                                            wind.SetPattern(WindController.Patterns.LeftStrong);
                                            wind.SetPattern(WindController.Patterns.Down);
                                            break;

                                        case 3:
                                            wind.SetPattern(WindController.Patterns.RightStrong);
                                            wind.SetPattern(WindController.Patterns.Down);
                                            break;
                                    }
                                }
                            }
                        }




                        Collider = new Hitbox(16, 16, -8, 0);

                        // Measures from a point 16 px below Position, and launches the player when
                        // they are within 18 px of it.
                        if (Vector2.Distance(player.Position, (Position + new Vector2(0, 16))) <= 18)
                        {
                            player.ExplodeLaunch(Position, false, true);
                            // The launch repeats on every frame the player is in range; "ouchie"
                            // only stops damage from stacking.
                            if (!level.Session.GetFlag("ouchie") && player != null)
                            {
                                level.Session.SetFlag("ouchie", true);
                                level.Session.SetFlag("pharoahMelee", true);
                            }
                        }

                        sprite.Y = 8f;

                        sprite.Rotation += rotator;

                        // On a wall hit the velocity is zeroed and a new horizontal direction is
                        // chosen 50/50, because 3 of rand.Next(6)'s 6 values are ≥ 3.
                        if (MoveHCollideSolids(x * Engine.DeltaTime * 16, true))
                        {
                            if (level.Session.GetFlag("exboss")) level.Displacement.AddBurst(Position, 1f, 16f, 256f, 1f, null, null);
                            if (rand.Next(6) >= 3)
                            {
                                negativeX = false;                                
                                x = 0;
                                y = 0;
                            }
                            else
                            {
                                negativeX = true;
                                x = 0;
                                y = 0;
                            }
                        }

                        if (MoveVCollideSolids(y * Engine.DeltaTime * 16, true))
                        {
                            if (level.Session.GetFlag("exboss")) level.Displacement.AddBurst(Position, 5f, 24f, 256f, 1f, null, null);
                                else { level.Displacement.AddBurst(Position, 1f, 24f, 64f, 1f, null, null); }
                            
                             // Y grows downward, so after hitting a ceiling (y < 0) it accelerates
                             // down, and after hitting a floor it accelerates up.
                             if (y < 0 && y != 0)
                             {
                                negativeY = false;                                                          
                                x = 0;
                                y = 0;
                             } else
                             {
                                negativeY = true;                             
                                x = 0;
                                y = 0;
                             }
                        }

                        // Added to the velocity every frame until a collision, so speed keeps
                        // building. For example, after 10 frames at 1.2, x = 12, which moves 12 ×
                        // 16 = 192 px per second.
                        float acceleration = 1.2f;

                        if (level.Session.GetFlag("exboss"))
                        {
                            acceleration = 2f;
                        }

                        if (negativeX)
                        {
                            x -= acceleration;
                        }
                        else
                        {
                            x += acceleration;
                        }

                        if (negativeY)
                        {
                            y -= acceleration;
                        }
                        else
                        {
                            y += acceleration;
                        }

                        Logger.Log(LogLevel.Warn, "ZombossHelper", string.Format("{0}, {1}, {2}, {3}", negativeX, negativeY, x, y));

                        // Ends the attack. The next idle frame's MoveTo puts the boss back on its
                        // orbit around originalPosition, and the two bursts mark where it left and
                        // where it returns.
                        if (attackTimer >= 12f)
                        {
                            wind.SetPattern(WindController.Patterns.None);
                            level.Displacement.AddBurst(Position, 1f, 56f, 80f, 1f, null, null);
                            level.Displacement.AddBurst(originalPosition, 1f, 56f, 80f, 1f, null, null);
                            attackTimer = 0;
                            attackType = 0;
                        }
                    }
                }
            }
            else 
            {
                // Before the player interacts, "pharoah" stays down, which keeps the HUD bar
                // hidden and HP unchanged.
                level.Session.SetFlag("pharoah", false);
            }           
            base.Update();
		}

        public override void Added(Scene scene)
        {
            // The spawn position is saved as the orbit anchor before anything moves the entity.
            originalPosition = Position;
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

        /// <summary>
        /// Only launches the player during a flail; damage flags are raised separately by the
        /// distance check in Update.
        /// </summary>
        private void OnPlayer(Player player)
        {
            if (attackType == 1)
                player.ExplodeLaunch(Position, false, true);
        }

        public override void Render()
		{
            
			base.Render();
		}

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
        }

        /// <summary>
        /// Converts degrees to radians, so 180 gives π.
        /// </summary>
        private double ToRadians(double degrees)
        {
            return degrees * (Math.PI / 180);
        }





    }










}
