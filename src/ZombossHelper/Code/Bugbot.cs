/*
 * A boss actor that alternates between drifting under the player and an attack animation that
 * drops Missiles from above the level's default spawn point. It also restores red and blue shield
 * session flags on a five-second clock. Its state is kept in session flags: it reads redShield,
 * blueShield, bugbotDie and win, and writes bugbot, the shield flags and the hit flags. A small
 * box just above the body launches the player away and calls down a missile, while the body box
 * bounces the player and records a melee hit.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.ZombossHelper.Code;

[Tracked(false)]
[CustomEntity("ZombossHelper/bugbot")]
public class Bugbot : Actor
{
    private enum Attacks
    {
        walk,
        stomp,
        hook
    }

    public float attackTimer = 0f;
    public int attackType = (int)Attacks.walk;
    public int phase = 0;
    /// <summary>
    /// Copies of the session flags, refreshed at the start of each Update before any use.
    /// </summary>
    public bool redShield;
    public bool blueShield;
    /// <summary>
    /// Flipped after each attack.
    /// </summary>
    private int dir = 1;

    private float stunTimer;
    private System.Random rand = new System.Random();
    public Sprite sprite;
    private SoundSource chargeSfx;

    public const float height = -24f;
    public Vector2 velocity;
    private Vector2 targetPos;

    /// <summary>
    /// Starts at 0, so the first Update already restores a shield.
    /// </summary>
    public float shieldRestoreTimer;

    private TalkComponent talk;

    public float cutsceneTimer = 0f;
    public int health = 0;
    private PlayerCollider playerCollider;

    public Bugbot(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        sprite = GFX.SpriteBank.Create("bugbot");
        Add(sprite);
        Collider = new Hitbox(16, 8, -8, 8);
        playerCollider = new PlayerCollider(OnPlayer, new Hitbox(12,4, -6,-0), null);
        Add(chargeSfx = new SoundSource());
        Add(playerCollider);
        Add(new PlayerCollider(PlayerHurt, new Hitbox(16, 8, -8, 8)));
    }

    public override void Awake(Scene scene)
    {
        Logger.Log(LogLevel.Info, "BUGBOT 15 PRO MAX", "SYSTEM ACTIVATE - BRAINZ FINDING PRIORITIZED");
        base.Awake(base.Scene);
    }

    public override void Update()
    {
        // Set every frame. In Monocle a lower depth draws later, so this draws over nearly every
        // other entity.
        Depth = -1000000;
        Level level = Scene as Level;
        Player player = Engine.Scene.Tracker.GetEntity<Player>();

        // Because win comes from either death flag, ending this fight or Bighook's fight removes
        // this boss.
        if(level.Session.GetFlag("win")) {RemoveSelf();}

        if (player == null) { return; }

        redShield = level.Session.GetFlag("redShield");
        blueShield = level.Session.GetFlag("blueShield");

        attackTimer += Engine.DeltaTime;

        if(level.Session.GetFlag("bugbotDie")) {level.Session.SetFlag("win", true); RemoveSelf();}

        if (attackType == (int)Attacks.walk)
        {
            sprite.Play("idle");

            targetPos = player.Center;

            // Speed is 0.8 times the full distance per second. At 100 pixels away that is 80
            // pixels per second, about 1.3 pixels a frame at 60 frames per second, so it slows as
            // it closes in.
            MoveTowardsX(targetPos.X, Vector2.Distance(Center, targetPos) * 0.8f * Engine.DeltaTime);
            if (attackTimer >= 3)
            {
                attackTimer = 0;
                attackType = (int)Attacks.stomp;
            }
        }

        if (attackType == (int)Attacks.stomp)
        {
            // Play is called every frame, but with restart false the running animation carries on
            // instead of starting over.
            sprite.Play("attack");
            sprite.OnFrameChange = spr =>
                {
                    if (spr == "attack" && sprite.CurrentAnimationFrame >= 1)
                    {
                        // Each frame change from frame 5 on drops a missile 275 pixels above the
                        // spawn point. The horizontal offset runs from -75 to 74, since the upper
                        // bound of Next is exclusive.
                        if(sprite.CurrentAnimationFrame >= 5)
                        {
                            Missile m = new Missile(level.DefaultSpawnPoint + new Vector2(rand.Next(-75, 75), -275));
                            Scene.Add(m);
                        } 

                        // Frame 9 also ends the attack, so frames 5 through 9 each add one
                        // missile.
                        if(sprite.CurrentAnimationFrame >= 9)
                        {
                            dir *= -1;
                            attackTimer = 0;
                            attackType = (int)Attacks.walk;
                        } 
                    }
                };
        }
        shieldRestoreTimer -= Engine.DeltaTime;

        // At most one missing shield returns every 5 seconds: a random one when neither is up,
        // otherwise the missing one.
        if (shieldRestoreTimer <= 0)
        {
            if (!redShield && !blueShield)
            {
                if(rand.Next(2) == 0) {level.Session.SetFlag("redShield", true);}
                else {level.Session.SetFlag("blueShield", true);}
            }
            else if (!redShield) { level.Session.SetFlag("redShield", true); }
            else if (!blueShield) { level.Session.SetFlag("blueShield", true); }

            shieldRestoreTimer = 5;
        }

        level.Session.SetFlag("bugbot", true);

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

    public void UpdateVelocity()
    {
        Level level = Scene as Level;
        Player player = Engine.Scene.Tracker.GetEntity<Player>();
    }

    private void OnPlayer(Player player)
    {
        // A player who has just respawned is ignored, so a respawn does not relaunch them straight
        // away.
        if (player == null || player.JustRespawned) {return;}
        Level level = Scene as Level;
        player.ExplodeLaunch(Center, false);
        level.Session.SetFlag("bugbotHurt", true);
        // Each top hit drops another missile 250 pixels above the spawn point. The sound depends
        // on whether a shield was up at the last Update.
        Missile m = new Missile(level.DefaultSpawnPoint + new Vector2(rand.Next(-75, 75), -250));
        Scene.Add(m);
        if (redShield || blueShield) {Audio.Play("event:/game/05_mirror_temple/seeker_hit_lightwall");}
        else {Audio.Play("event:/game/general/thing_booped");}
        
    }

    private void PlayerHurt(Player player)
    {
        if (player == null) { return; }
        Level level = Scene as Level;
        player.PointBounce(Center);
        // Freezes the game for 0.1 seconds on every body contact, not only the first.
        global::Celeste.Celeste.Freeze(0.1f);
        // The melee flags are written only while ouchie is clear.
        if (!level.Session.GetFlag("ouchie") && player != null)
        {
            level.Session.SetFlag("ouchie", true);
            level.Session.SetFlag("bugbotMelee", true);
            Audio.Play("event:/game/09_core/hotpinball_activate");
        }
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
        return degrees * (Math.PI / 180.0);
    }
}
