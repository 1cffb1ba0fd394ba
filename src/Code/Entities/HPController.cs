/*
 * Tracks the player's health and the health of three bosses for a heads-up display, and talks to
 * the boss and projectile entities only through session flags. Each frame Update consumes one-shot
 * hit flags raised elsewhere (Missile and Pharoah set some of them), subtracts a fixed amount of
 * damage and restarts the regeneration delay. It also runs the stun and "ouchie" flash timers and
 * kills the player once health is at or below zero. While a boss flag is up, it applies that
 * boss's hurt flag to the boss HP and, at zero, raises the matching "Die" flag and lowers the boss
 * flag. Render draws the regen gauge, the player health line, the boss name, the percentage and
 * the dash bar from these same fields.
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
    /// <summary>
    /// Placed from map data as a 16×16 Solid, but its job is bookkeeping and drawing the HUD rather
    /// than colliding.
    /// </summary>
    [CustomEntity("ZombossHelper/hpcontroller")]
    public class HPController : Solid
    {

        /// <summary>
        /// Colour of the player health text: set to the damage colour on each hit, faded back to
        /// white during the ouchie window, and forced to Violet by Render while stunned.
        /// </summary>
        private Color hpColor = Color.White;

        /// <summary>
        /// Outline of the player health text, which flickers white during the ouchie window and is
        /// black otherwise.
        /// </summary>
        private Color outlineColor = Color.Black;

        public int phase = 0;

        /// <summary>
        /// Damage and highlight colour, used for hit feedback, the regen gauge, the gauge brackets
        /// and the boss dash bars.
        /// </summary>
        private Color madelineTheColor = new Color(249, 74, 74);

        private Random rand = new Random();

        private string BossName = "";

        /// <summary>
        /// Starts at 100. Hits can push it below zero, which kills the player on the next frame
        /// that is not a cutscene. Regeneration adds one point at a time, so it never raises health
        /// past 100.
        /// </summary>
        int playerHealth = 100;

        /// <summary>
        /// Seconds spent so far in the current ouchie window; reset when the window ends.
        /// </summary>
        float iFrames = 0f;
        /// <summary>
        /// Seconds since the last hit. Every hit block sets it to 0, and it stops growing just past
        /// 10. It gates regeneration and also sets the length of the regen gauge, (int)healthRegen
        /// dashes from 0 to 10.
        /// </summary>
        float healthRegen = 0f;
        /// <summary>
        /// Counts up while "stun" is set and clears the flag after 1 second.
        /// </summary>
        float stunTimer = 0f;
        /// <summary>
        /// Half-second tick between +1 health steps once the 10-second regen delay has passed.
        /// </summary>
        float regenTimer = 0f;

        /// <summary>
        /// Extra seconds added to the 0.7 s ouchie window. Update sets it to 0.05 whenever the
        /// bighook fight runs, and this class never sets it back.
        /// </summary>
        float iFrameAdd = 0f;

        /// <summary>
        /// Pharoah HP. The percentage shown is pharoahHP / 10, so 1000 displays as 100%.
        /// </summary>
        int pharoahHP = 1000;

        /// <summary>
        /// Bighook HP. The percentage shown is bighookHP / 20, so 2000 displays as 100%.
        /// </summary>
        int bighookHP = 2000;

        /// <summary>
        /// Combo bonus for Bighook damage. Each landed hit adds 1, a parry adds 5, and any barrel,
        /// bomb, contact or hook hit on the player resets it to 0.
        /// </summary>
        int bighookExtraDmg = 1;

        /// <summary>
        /// Damage multiplier: 3 for the hit that follows a parry, otherwise 1. parryDone stops the
        /// parry bonus from being applied again while the same hurt flag is still set.
        /// </summary>
        int extraParryDMGMult = 1;
        bool parryDone = false;

        /// <summary>
        /// Bugbot HP. The percentage shown is bugbotHP / 25 as a float, so 2500 displays as 100.
        /// </summary>
        int bugbotHP = 2500;

        public HPController(EntityData data, Vector2 offset)
            : base(data.Position + offset, 16, 16, false)
        {
            // The HUD tag makes Render draw on the HUD layer, so the fixed positions used there
            // are screen positions.
            Tag = Tags.HUD;
        }

        /// <summary>
        /// Clears "stun" when the entity wakes, so a stun left over in the session does not carry
        /// into the room.
        /// </summary>
        public override void Awake (Scene scene)
		{
            Level level = scene as Level;
            level.Session.SetFlag("stun", false);
            hpColor = Color.White;
            base.Awake(Scene);
		}

		public override void Update()
		{
            Level level = Scene as Level;
            Player player = Engine.Scene.Tracker.GetEntity<Player>();

            // With no player nothing runs, including the boss HP updates and base.Update.
            if (player == null) return;

            // During a cutscene, player damage, regen, stun and the ouchie flash are all frozen,
            // but the boss sections below still run.
            if (!level.Session.GetFlag("cutscene"))
            {
                // The death check runs before this frame's hits are applied, so a lethal hit kills
                // the player on the following frame.
                if (playerHealth <= 0) {
                    player?.Die(Vector2.Zero, false, true);
                }

                // Each hit block clears its own flag, so one raised flag deals damage exactly
                // once; flags raised on the same frame all apply. Repeat hits are limited by the
                // attacker checking "ouchie", not here.
                if (level.Session.GetFlag("pharoahMelee") && player != null)
                {
                    playerHealth -= 15;
                    healthRegen = 0f;
                    level.Session.SetFlag("pharoahMelee", false);
                    // The displacement burst is centred on this controller's position, not on the
                    // player.
                    level.Displacement.AddBurst(Position, 0.4f, 36, 60, 0.5f, null, null);
                    player.Speed = Vector2.Zero;
                    hpColor = madelineTheColor;
                }

                // Barrel and bomb hits, unlike the melee and hook hits, leave the player's speed
                // untouched.
                if (level.Session.GetFlag("barrelHit") && player != null)
                {
                    bighookExtraDmg = 0;
                    playerHealth -= 8;
                    healthRegen = 0f;
                    level.Session.SetFlag("barrelHit", false);
                    hpColor = madelineTheColor;

                }

                if (level.Session.GetFlag("swabbieBomb") && player != null)
                {
                    bighookExtraDmg = 0;
                    playerHealth -= 24;
                    healthRegen = 0f;
                    level.Session.SetFlag("swabbieBomb", false);
                    hpColor = madelineTheColor;

                }

                if (level.Session.GetFlag("bighookContact") && player != null)
                {
                    bighookExtraDmg = 0;
                    playerHealth -= 10;
                    healthRegen = 0f;
                    level.Session.SetFlag("bighookContact", false);
                    player.Speed = Vector2.Zero;
                    hpColor = madelineTheColor;
                }

                // Hook and missile hits also raise "stun", which the stun block below clears after
                // 1 second.
                if (level.Session.GetFlag("bighookHook") && player != null)
                {
                    bighookExtraDmg = 0;
                    playerHealth -= 28;
                    healthRegen = 0f;
                    level.Session.SetFlag("bighookHook", false);
                    player.Speed = Vector2.Zero;
                    level.Session.SetFlag("stun", true);
                    hpColor = madelineTheColor;
                }

                if (level.Session.GetFlag("missileHit") && player != null)
                {
                    playerHealth -= 35;
                    healthRegen = 0f;
                    level.Session.SetFlag("missileHit", false);
                    player.Speed = Vector2.Zero;
                    level.Session.SetFlag("stun", true);
                    hpColor = madelineTheColor;
                }

                if (level.Session.GetFlag("bugbotMelee") && player != null)
                {
                    playerHealth -= 17;
                    healthRegen = 0f;
                    level.Session.SetFlag("bugbotMelee", false);
                    player.Speed = Vector2.Zero;
                    hpColor = madelineTheColor;
                }

                // Regeneration starts 10 s after the last hit and then restores 1 point every 0.5
                // s. For example, from 40 HP a full recovery takes 10 + 60 × 0.5 = 40 seconds.
                if (healthRegen <= 10f)
                {
                    healthRegen += Engine.DeltaTime;
                }
                if (healthRegen >= 10f)
                {
                    regenTimer += Engine.DeltaTime;
                    if (regenTimer >= 0.5f)
                    {
                        if (playerHealth < 100)
                        {
                            playerHealth += 1;
                        } else
                        {
                            playerHealth = 100;
                        }
                        regenTimer = 0f;
                    }
                }

                // stunTimer goes back to 0 only when a full second has passed, so while it is
                // non-zero the reset to white further down is held back.
                if (level.Session.GetFlag("stun") && player != null)
                {
                    stunTimer += Engine.DeltaTime;
                    if (stunTimer >= 1f)
                    {
                        stunTimer = 0f;
                        level.Session.SetFlag("stun", false);
                    }
                }

                if (level.Session.GetFlag("ouchie") && player != null)
                {
                    // healthRegen is near zero right after a hit and grows by DeltaTime. Its
                    // remainder modulo 0.05 drops below DeltaTime about once every 0.05 s, and on
                    // those frames the outline flashes white.
                    if (healthRegen % 0.05f < Engine.DeltaTime)
                    {
                        outlineColor =  Color.White;
                    } else
                    {
                        outlineColor = Color.Black;
                    }
                    
                    iFrames += Engine.DeltaTime;

                    // Fades from the damage colour toward white, reaching white when iFrames hits
                    // 0.16 s.
                    hpColor = Color.Lerp(madelineTheColor, Color.White, iFrames / 0.16f);

                    // The window lasts 0.7 s, or 0.75 s once the bighook fight has set iFrameAdd.
                    if (iFrames >= 0.7f + iFrameAdd)
                    {
                        level.Session.SetFlag("ouchie",false);
                        iFrames = 0;
                    }
                   
                } else
                {
                    // Outside the ouchie window the text turns white again only when no stun count
                    // is in progress.
                    if (stunTimer == 0f)
                    {
                        hpColor = Color.White;
                    }
                    outlineColor = Color.Black;
                }

                

            }

            // The boss sections run even during cutscenes; the "Die" flags they raise are what the
            // boss entities watch for.
            if (level.Session.GetFlag("pharoah"))
            {
                PharoahHPUpdate();
                if (pharoahHP <= 0)
                {
                    pharoahHP = 0;
                    level.Session.SetFlag("pharoahDie", true);
                    level.Session.SetFlag("pharoah", false);
                }
            }


            if (level.Session.GetFlag("bighook"))
            {
                BighookHPUpdate();
                iFrameAdd = 0.05f;
                // While "parry" is set, this return skips Bighook's death check, the Bugbot
                // section and base.Update for the frame.
                if (level.Session.GetFlag("parry"))
                {
                    return;
                }
                if (bighookHP <= 0)
                {
                    bighookHP = 0;
                    level.Session.SetFlag("bighookDie", true);
                    level.Session.SetFlag("bighook", false);
                }
            }

            if (level.Session.GetFlag("bugbot"))
            {
                BugbotHPUpdate();
                if (bugbotHP <= 0)
                {
                    bugbotHP = 0;
                    level.Session.SetFlag("bugbotDie", true);
                    level.Session.SetFlag("bugbot", false);
                }
            }
            base.Update();
		}





        /// <summary>
        /// Takes 1 HP per frame for as long as "pharoahHurt" stays set, and does not clear the
        /// flag; Pharoah sets or clears it every idle frame. At 60 updates per second, 1000 HP
        /// lasts about 16.7 seconds of climbing.
        /// </summary>
        public void PharoahHPUpdate()
        {
            Level level = Scene as Level;

            if (level.Session.GetFlag("pharoahHurt"))
            {
                pharoahHP--;
            }
        }

        public void BighookHPUpdate()
        {
            Level level = Scene as Level;

            // A parry pass leaves "bighookHurt" set; only the damage branch clears it. A parry
            // therefore takes two frames: the bonus first, then the hit.
            if (level.Session.GetFlag("bighookHurt"))
            {
                // Worked example: extra damage 2, then a parry raises it to 7 with a multiplier of
                // 3. On the next frame the hit deals 3 × (7 + 5) = 36, extra damage becomes 8, and
                // the multiplier goes back to 1.
                if (level.Session.GetFlag("parry") && !parryDone)
                {
                    Celeste.Freeze(0.2f);
                    Audio.Play("event:/game/general/thing_booped");
                    bighookExtraDmg += 5;
                    extraParryDMGMult = 3;
                    parryDone = true;
                } else
                {
                    // Without a parry a hit deals bighookExtraDmg + 5, so 5 on a fresh combo and 8
                    // when the bonus is 3.
                    bighookHP -= extraParryDMGMult * (bighookExtraDmg + 5);
                    bighookExtraDmg++;
                    extraParryDMGMult = 1;
                    parryDone = false;
                    level.Session.SetFlag("bighookHurt", false);
                }
                

            }
        }

        public void BugbotHPUpdate()
        {
            Level level = Scene as Level;

            if (level.Session.GetFlag("bugbotHurt"))
            {
                // Damage depends on the shields: both up gives 1–5, one up gives 10–19, none up
                // gives 30–59, since Next(0, n) returns 0 to n−1.
                if (level.Session.GetFlag("redShield") && level.Session.GetFlag("blueShield"))
                {
                    bugbotHP -= 1 + rand.Next(0, 5);
                } else if ( level.Session.GetFlag("redShield") || level.Session.GetFlag("blueShield"))
                {
                    bugbotHP -= 10 + rand.Next(0, 10);
                } else
                {
                    bugbotHP -= 30 + rand.Next(0, 30);
                }
                level.Session.SetFlag("bugbotHurt", false);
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
		/// Draws only on the HUD layer. The player section appears while any boss flag is set; each
		/// boss section depends on its own flag.
		/// </summary>
		public override void Render()
		{
            Player player = Engine.Scene.Tracker.GetEntity<Player>();
            SaveData saveData = SaveData.Instance;
            Level level = Scene as Level;

            string hpBar = new string('-', 10);

            if (level.Session.GetFlag("pharoah") || level.Session.GetFlag("bighook") || level.Session.GetFlag("bugbot"))
            {
                // These two bars bracket the regen gauge drawn between them.
                ActiveFont.DrawOutline("|", new Vector2(16, 880), Vector2.Zero, Vector2.One, madelineTheColor, 1f, Color.Black);
                ActiveFont.DrawOutline("|", new Vector2(240, 880), Vector2.Zero, Vector2.One, madelineTheColor, 1f, Color.Black);
                // The gauge grows by one dash per second since the last hit, up to 10, and is
                // empty right after a hit.
                ActiveFont.DrawOutline(hpBar.Substring(0, (int)healthRegen), new Vector2(40, 880), Vector2.Zero, Vector2.One, madelineTheColor, 1f, Color.Black);


                if (level.Session.GetFlag("stun") && player != null)
                {
                    // Setting this inside Render changes the stored colour, so Violet stays until
                    // Update changes it.
                    hpColor = Color.Violet;
                }
                ActiveFont.DrawOutline(string.Format("{0}: {1} / 100", saveData.Name, playerHealth), new Vector2(16, 932), Vector2.Zero, Vector2.One, hpColor, 1f, outlineColor);

                if (level.Session.GetFlag("bighook"))
                {
                    // Drawn at half scale below the health line, and only during the bighook
                    // fight.
                    ActiveFont.DrawOutline(string.Format("Extra Damage: {0}", bighookExtraDmg), new Vector2(16, 988), Vector2.Zero, Vector2.One / 2f, hpColor, 1f, outlineColor);
                }
            }
            

            if (level.Session.GetFlag("pharoah"))
            {

                BossName = "Loose Pharaoh";
                if (level.Session.GetFlag("exboss"))
                {
                    BossName = "Crumbling Pharaoh";
                }

                // Integer division, so 1000 → 100% and 995 → 99%.
                ActiveFont.DrawOutline(string.Format("{0}%", pharoahHP / 10), new Vector2(960f, 150f), Vector2.One / 2f, Vector2.One, Color.White, 1f, Color.Black);
            
                // One dash per 50 HP, placed 20 px apart (i / 5 * 2). A full bar is 20 dashes from
                // x = 768 to 1148.
                for (int i = 0; i < pharoahHP; i++)
                {
                    if (i % 50 == 0 && !(i > 1000))
                    {
                        ActiveFont.DrawOutline("-", new Vector2(960 + i / 5 * 2 - 192, 175f), Vector2.One / 2f, Vector2.One, madelineTheColor, 1f, Color.Black);
                    }
                }
            }

            if (level.Session.GetFlag("bighook"))
            {
                BossName = "Bighook The Beardless";

                if (level.Session.GetFlag("exboss"))
                {
                    BossName = "Pitch Dark Bighook The Beardless";
                }

                // Integer division by 20, so 2000 → 100%.
                ActiveFont.DrawOutline(string.Format("{0}%", bighookHP / 20), new Vector2(960f, 150f), Vector2.One / 2f, Vector2.One, Color.White, 1f, Color.Black);

                // One dash per 100 HP, again 20 px apart (i / 10 * 2), which makes the full bar 20
                // dashes wide.
                for (int i = 0; i < bighookHP; i++)
                {
                    if (i % 100 == 0 && !(i > 2000))
                    {
                        ActiveFont.DrawOutline("-", new Vector2(960 + i / 10 * 2 - 192, 175f), Vector2.One / 2f, Vector2.One, madelineTheColor, 1f, Color.Black);
                    }
                }
            }

            if (level.Session.GetFlag("bugbot"))
            {
                BossName = "Bugbot Beta Build";

                if (level.Session.GetFlag("exboss"))
                {
                    BossName = "Bugbot Alpha Build";
                }

                if (level.Session.GetFlag("redShield") && level.Session.GetFlag("blueShield"))
                {
                    // Float division shows fractional percentages. Double brackets and purple mark
                    // both shields; single brackets in red or blue mark one.
                    ActiveFont.DrawOutline(string.Format("[[{0}]]%", bugbotHP / 25f), new Vector2(960f, 150f), Vector2.One / 2f, Vector2.One, Color.MediumPurple, 1f, Color.White);
                } else if (level.Session.GetFlag("redShield") || level.Session.GetFlag("blueShield"))
                {
                    if (level.Session.GetFlag("redShield"))
                    {
                        ActiveFont.DrawOutline(string.Format("[{0}]%", bugbotHP / 25f), new Vector2(960f, 150f), Vector2.One / 2f, Vector2.One, madelineTheColor, 1f, Color.White);
                    } else
                    {
                        ActiveFont.DrawOutline(string.Format("[{0}]%", bugbotHP / 25f), new Vector2(960f, 150f), Vector2.One / 2f, Vector2.One, Color.CornflowerBlue, 1f, Color.White);
                    }
                }else
                {
                    ActiveFont.DrawOutline(string.Format("{0}%", bugbotHP / 25f), new Vector2(960f, 150f), Vector2.One / 2f, Vector2.One, Color.White, 1f, Color.Black);
                }

                // One dash per 125 HP, 25 px apart (i / 10 * 2 at i = 125). A full bar is 20
                // dashes from x = 720 to 1195.
                for (int i = 0; i < bugbotHP; i++)
                {
                    if (i % 125 == 0 && !(i > 2500))
                    {
                        ActiveFont.DrawOutline("-", new Vector2(960 + i / 10 * 2 - 240, 175f), Vector2.One / 2f, Vector2.One, madelineTheColor, 1f, Color.Black);
                    }
                }

            }



            // Drawn every frame whether or not a boss is active.
            ActiveFont.DrawOutline(BossName ?? "", new Vector2(960f, 100f), Vector2.One / 2f, Vector2.One, Color.White, 1f, Color.Black);
            
            base.Render();
        }

        /// <summary>
        /// The hue cycles with distance from the origin plus scene time. YoYo folds each 280-unit
        /// cycle into 0→1→0, so the hue sweeps between 0.4 and 0.8; for example, cyclePosition 0.5
        /// gives a hue of 0.8.
        /// </summary>
        private Color GetHue(Vector2 position)
		{
			float cycleLength = 280f;
			float cyclePosition = ((position.Length() + Scene.TimeActive * 50f) % cycleLength / cycleLength);
			return Calc.HsvToColor(0.4f + Calc.YoYo(cyclePosition) * 0.4f, 0.4f, 0.9f);
		}

		public override void Removed(Scene scene)
		{
			base.Removed(scene);
		}
	}
}
