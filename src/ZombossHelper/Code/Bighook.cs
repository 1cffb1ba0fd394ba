/*
 * A boss actor that starts fighting once the player talks to it, then alternates between walking
 * after the player and a stomp followed by a running hook charge. Update drives the cycle with
 * attackTimer and attackType and keeps the bighook session flag matched to the fight. When
 * bighookDie is set, it sets win and removes itself. Two player colliders split contact:
 * IdleContact hits during the walk, and HookContact only during the hook animation of the stomp.
 * parrybufferTimer rises while charging, and Render tints the sprite from it, flashing yellow once
 * it passes the parry threshold.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.ZombossHelper.Code;

[Tracked(true)]
[CustomEntity("ZombossHelper/bighook")]
public class Bighook : Actor
{
    private enum Attacks
    {
        walk,
        stomp,
        hook
    }



    public float attackTimer;
    public int attackType;
    public float phase;
    private System.Random rand;
    public Sprite sprite;
    public bool startFight = false;

    public float movetimer;
    private bool negativeX = false;
    private bool negativeY = false;
    private bool lerpRebound = false;
    private float deadTimer;
    private float x;
    private float y;
    private float rotator;
    private bool ready;
    public const float height = -24f;
    public Vector2 velocity;
    private Vector2 speed;

    /// <summary>
    /// Facing starts at the enum default 0. Until the first flip, the walk target is the player's
    /// centre and ReflectBounce gets a zero vector. The first flip sets Right, because 0 is not -1.
    /// </summary>
    public Facings Facing;
    private TalkComponent talk;

    public float cutsceneTimer = 0f;
    private float switchTimer = 0f;
    private float flickerator = 0;
    private bool startRun = false;

    private Vector2 targetPos;
    /// <summary>
    /// Starts at the parry threshold, grows only during the stomp charge, and is reset to 0 when a
    /// stomp ends. Later stomps therefore need about 3.3 seconds of running to reach the threshold
    /// again.
    /// </summary>
    public float parrybufferTimer = minParrySeconds;
    private const float minParrySeconds = 3.3f;
    private const float maxParrySeconds = 3.6f;

    /// <summary>
    /// The idle box matches the body. The hook box is 32 wide and centred on X, reaching 12 pixels
    /// past the body on each side.
    /// </summary>
    private Collider idleContactHitbox = new Hitbox(8, 9, -4, 0);
    private Collider hookHitbox = new Hitbox(32, 9, -16, 0);

    public Bighook(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        sprite = GFX.SpriteBank.Create("bighook");
        Add(sprite);
        Collider = new Hitbox(8, 9, -4, 0);
        Add(new PlayerCollider(IdleContact, idleContactHitbox));
        Add(new PlayerCollider(HookContact, hookHitbox));
        Add(talk = new TalkComponent(new Rectangle(-24, -24, 48, 96), new Vector2(-0.5f, -20f), Interact));
        sprite.Visible = true;
        AllowPushing = false;

    }

    /// <summary>
    /// Talking starts the fight: ready enables the attack cycle and contact hits. The talk prompt
    /// is removed so the fight cannot be triggered again.
    /// </summary>
    private void Interact(Player player)
    {
        Level level = base.Scene as Level;
        ready = true;
        talk.RemoveSelf();
        Audio.SetMusicParam("bighookskip", 1);
        level.Displacement.AddBurst(Position, 1f, 56, 80, 1);
    }

    public override void Awake(Scene scene)
    {
        Logger.Log(LogLevel.Info, "ZombossHelper", "bighook challenges you to a fight!");
        base.Awake(base.Scene);
    }

    public override void Update()
    {
        Level level = Scene as Level;
        Player player = Engine.Scene.Tracker.GetEntity<Player>();

        if (player == null) { return; }

        // FlipX is set while the player is to the right.
        sprite.FlipX = player.X > X;

        if (ready)
        {
            // The modulo test holds on the frame attackTimer crosses a multiple of 0.6 seconds.
            // The walk animation and footstep are therefore refreshed about every 0.6 seconds
            // rather than every frame.
            if (!level.Session.GetFlag("bighookDie") && attackTimer % 0.6 < Engine.DeltaTime)
            {
                if (X != targetPos.X)
                {
                    if (attackType == (int)Attacks.walk) sprite.Play("walk");
                }
                else
                {
                    if (attackType == (int)Attacks.walk) sprite.Play("idle");
                    Audio.Play("event:/char/badeline/footstep", Position, "chaser_count", 0f);
                }
            }

            // The die flag ends the fight on the frame it appears. Setting win also makes Bugbot
            // remove itself.
            if (level.Session.GetFlag("bighookDie"))
            {
                attackType = -12;
                level.Session.SetFlag("win", true);
                RemoveSelf();
            }
            else
            {
                level.Session.SetFlag("bighook", true);
            }

            attackTimer += Engine.DeltaTime;

            if (attackType == (int)Attacks.walk)
            {
                level.Session.SetFlag("parry", false);
                // The target sits 48 pixels on the Facing side of the player, since (int)Facing is
                // 1 for Right and -1 for Left.
                targetPos = player.Center + new Vector2(48 * (int)Facing, 0);
                // Time within 48 pixels of the target builds up across frames and is not reset on
                // leaving. Two seconds in total swap sides, which moves the target to the player's
                // other side.
                if (Vector2.Distance(Position, targetPos) <= 48) { switchTimer += Engine.DeltaTime; }
                if (switchTimer >= 2)
                {
                    if ((int)Facing == -1) { Facing = Facings.Right; } else { Facing = Facings.Left; }

                    Audio.Play("event:/game/06_reflection/feather_state_end");
                    switchTimer = 0;
                }

                sprite.Rotation = 0;
                MoveTowardsX(targetPos.X, 30 * Engine.DeltaTime, null);
                // After 3 seconds of walking the stomp begins. startRun is cleared so the charge
                // waits for frame 5 of the stomp.
                if (attackTimer >= 3)
                {
                    attackType = (int)Attacks.stomp;
                    attackTimer = 0;
                    startRun = false;
                }
            }
            if (attackType == (int)Attacks.stomp)
            {
                targetPos = player.Center + new Vector2(16 * (int)Facing, 0);

                // The handler is reassigned on every stomp Update. Frame 5 of stomp starts the
                // charge, and frame 0 of hook plays the hit sound.
                sprite.OnFrameChange = spr =>
                {
                    if (spr == "stomp" && sprite.CurrentAnimationFrame == 5)
                    {
                        startRun = true;
                        Audio.Play("event:/game/general/wall_break_dirt");
                    }
                    if (spr == "hook" && sprite.CurrentAnimationFrame == 0)
                    {
                        Logger.Log(LogLevel.Info, "ZombossHelper", "HIT!");
                        Audio.Play("event:/game/general/strawberry_flyaway");
                    }
                };
                if (startRun) { MoveTowardsX(targetPos.X, 70 * Engine.DeltaTime, null); 
                    // Charge time feeds the parry window. Starting from 0, about 3.3 seconds of
                    // running are needed to reach the threshold.
                    parrybufferTimer += Engine.DeltaTime;
                    Logger.Log(LogLevel.Info, "ZombossHelper", $"{parrybufferTimer}");
                }
               
                // The exact float comparison holds only on the first stomp Update, when
                // attackTimer has gone from 0 to one DeltaTime, so the stomp animation starts
                // once.
                if (attackTimer == Engine.DeltaTime) { sprite.Play("stomp"); }

                // Reaching the idle animation ends the stomp and resets the parry timer and the
                // attack clock.
                if (sprite.CurrentAnimationID == "idle") { parrybufferTimer = 0; attackType = (int)Attacks.walk; attackTimer = 0; }
            }
        }
        else
        {
            level.Session.SetFlag("bighook", false);
        }

        // While the stun flag is set, the player's speed is zeroed every frame, even before the
        // fight starts.
        if (level.Session.GetFlag("stun") && player != null) { player.Speed = Vector2.Zero; }

        // Logs on the single frame the parry timer first crosses the minimum, assuming a step of
        // one DeltaTime.
        if (parrybufferTimer >= minParrySeconds && parrybufferTimer < minParrySeconds + Engine.DeltaTime) { Logger.Log(LogLevel.Info, "ZombossHelper", "PARRY AVAILABLE!"); }

        base.Update();
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
    }

    public override void Render()
    {
        // g falls from 1 as the parry timer rises toward the maximum. At 1.8 seconds it is 0.5,
        // giving a pink tint, and at 3.6 the sprite is pure red.
        float g = 1 - (parrybufferTimer / maxParrySeconds);
        flickerator += Engine.DeltaTime;
        if (attackType == (int)Attacks.stomp)
        {
            // Past the threshold, one frame every 0.1 seconds is drawn yellow and the flicker
            // clock restarts. The frames in between get the red tint.
            if (flickerator >= 0.1f && parrybufferTimer >= minParrySeconds)
            {
                sprite.Color = Color.Yellow;
                flickerator = 0;
            }
            else
            { sprite.Color = new Color(1, g, g); }
        }
        else { sprite.Color = Color.White; }
        base.Render();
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
    }

    private void IdleContact(Player player) {
        if (!ready) { return; }
        Level level = Scene as Level;
        if (attackType == (int)Attacks.walk) {
            if (!level.Session.GetFlag("ouchie") && player != null)
            {
                level.Session.SetFlag("ouchie", true);
                level.Session.SetFlag("bighookContact", true);
            }
            // A Vector2 built from one value sets both components, so facing Right bounces the
            // player along (1, 1).
            player.ReflectBounce(new Vector2((int)Facing));
        }
    }

    private void HookContact(Player player) {
        Level level = Scene as Level;
        // Hook hits are skipped while parry is set, before the fight, outside the stomp, outside
        // the hook animation, and on hook frame 7.
        if (level.Session.GetFlag("parry")) { return; }
        if (
            !ready) {return;}
        if (attackType != (int)Attacks.stomp) {return;}
        if (sprite.CurrentAnimationID != "hook") { return; }
        if (sprite.CurrentAnimationFrame == 7) { return; }
        if (!level.Session.GetFlag("ouchie") && player != null)
        {
            level.Session.SetFlag("ouchie", true);
            level.Session.SetFlag("bighookHook", true);
            Audio.Play("event:/char/theo/resort_ceilingvent_popoff");
        }
        player.ReflectBounce(new Vector2((int)Facing));
    }
    /// <summary>
    /// Converts degrees to radians, so 180 gives pi.
    /// </summary>
    private double ToRadians(double degrees) {return degrees * (Math.PI / 180);}
    
    #region VISUAL_EVENTS
    /// <summary>
    /// Holds the same frame rules as the handler assigned in Update.
    /// </summary>
    private void HandleFrameChange(string spr) {
         if (spr == "stomp" && sprite.CurrentAnimationFrame == 5)
                    {
                        startRun = true;
                        Audio.Play("event:/game/general/wall_break_dirt");
                    }
                    if (spr == "hook" && sprite.CurrentAnimationFrame == 0)
                    {
                        Logger.Log(LogLevel.Info, "ZombossHelper", "HIT!");
                        Audio.Play("event:/game/general/strawberry_flyaway");
                    }
    }
    #endregion
}
