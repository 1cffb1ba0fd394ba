/*
 * A rolling, falling solid barrel that bounces the player on contact and breaks apart. Update
 * spins the sprite, picks an animation from health, moves by speed with a fixed per-frame gravity,
 * and hands off to Break when health reaches zero or to BreakImpless on touching water. Both break
 * paths count Update frames in the shared timer and remove the barrel after ten, but only Break
 * adds a Swabbie at its position first.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.ZombossHelper.Code;

[Tracked(false)]
[CustomEntity("ZombossHelper/barrel")]
public class Barrel : Solid
{
    public Sprite sprite = GFX.SpriteBank.Create("barrel");
    private PlayerCollider playerCollider;
    private int timer = 0;
    /// <summary>
    /// Health 4 and 3 show the normal animation, and 2 and 1 the degrade one. Zero or below leads
    /// Update into Break.
    /// </summary>
    public int health = 4;
    private Vector2 speed = Vector2.Zero;
    private Vector2 initialSpeed = Vector2.Zero;
    /// <summary>
    /// Keeps the impact sound to a single play, because Break runs on every frame until the barrel
    /// is removed.
    /// </summary>
    private bool broken = false;

    public Barrel(Vector2 initialVelocity, Vector2 position) : base(position, 32, 32, false)
    {
        sprite = GFX.SpriteBank.Create("barrel");
        speed = initialVelocity;
        initialSpeed = speed;
        Position = position;
        Add(sprite);
        sprite.Visible = true;
        // Replaces the 32x32 box from the base constructor with a 24x32 box centred on Position.
        // The player collider is slightly larger, so contact registers just outside the solid
        // body.
        Collider = new Hitbox(24, 32, -12, -16);
        playerCollider = new PlayerCollider(OnPlayer, new Hitbox(34, 30, -17, -15), null);
        Add(playerCollider);
    }

    public override void Awake(Scene scene)
    {
        base.Awake(base.Scene);
    }

    public override void Update()
    {
        Level level = Scene as Level;
        Player player = Engine.Scene.Tracker.GetEntity<Player>();
        sprite.Rotation += 0.1f;

        // Negative health is clamped to 0 so the switch reaches Break. The value BreakImpless
        // assigns is the exception: it matches no case, so the water path never spawns a Swabbie.
        if (health <= 0 && health != -9388) {health = 0;}

        switch (health)
        {
            case 0:
                Break();
                Remove(playerCollider);
            break;
            case 1:
                sprite.Play("degrade", false);
            break;
            case 2:
                sprite.Play("degrade", false);
            break;
            case 3:
                sprite.Play("normal", false);
            break;
            case 4:
                sprite.Play("normal", false);
            break;
        }

        // Speed is scaled by 16 per second. At 60 frames per second, an X speed of 4 moves about
        // 1.07 pixels a frame.
        if (MoveHCollideSolids(speed.X * Engine.DeltaTime * 16, true))
        {
        }
        if(MoveVCollideSolids(speed.Y * Engine.DeltaTime * 16, true))
        {
            speed.Y = 0;
        }

        // Gravity is added per frame rather than per second, so the fall speed grows by 7.2 each
        // second at 60 frames per second.
        speed.Y += 0.12f;
        
        if (CollideCheck<Water>())
        {
            BreakImpless();
        }

        base.Update();
    }

    public void Break()
    {
        if (!broken)
        {
            Audio.Play("event:/game/03_resort/fallblock_wood_impact");
            broken = true;
        }
        speed = Vector2.Zero;
        Collider = new Hitbox(0, 0, 0, 0);
        playerCollider = new PlayerCollider(OnPlayer, new Hitbox(0, 0, 0, 0), null);
        Remove(playerCollider);
        sprite.Play("break", false);
        // The timer counts calls, one per Update, so removal comes on the tenth call after health
        // reached zero.
        timer++;

        if (timer >= 10)
        {
            Swabbie s = new Swabbie(Position);
            Scene.Add(s);
            RemoveSelf();
        }
    }

    public void BreakImpless()
    {
        health = -9388;
        speed = Vector2.Zero;
        Collider = new Hitbox(0, 0, 0, 0);
        playerCollider = new PlayerCollider(OnPlayer, new Hitbox(0, 0, 0, 0), null);
        Remove(playerCollider);
        sprite.Play("break", false);
        timer++;

        if (timer >= 10)
        {
            RemoveSelf();
        }
    }

    private void OnPlayer(Player player)
    {
        // A broken barrel no longer bounces the player.
        if (health <= 0) { return; }
        Level level = Scene as Level;
        player.PointBounce(Center);
        // The hit flags are written only while ouchie is clear, so repeated contact does not set
        // them again while ouchie stays set.
        if (!level.Session.GetFlag("ouchie") && player != null)
        {
            level.Session.SetFlag("ouchie", true);
            level.Session.SetFlag("barrelHit", true);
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

    public override void Render()
    {
        base.Render();
    }

    public override void Removed(Scene scene)
    {
        base.Removed(scene);
    }
}
