/*
 * Spawns a Barrel at its own position with the map-set speed every cooldown seconds, counted in
 * frames, and only while a player exists.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.ZombossHelper.Code;

[Tracked(false)]
[CustomEntity("ZombossHelper/barrelthrower")]
public class BarrelThrower : Entity
{
    public float xSpd = 4f;
    public float ySpd = 4f;
    public float cooldown = 0f;
    private float timer = 0f;

    public BarrelThrower(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        // Map data replaces the field defaults of 4, and falls back to 0 when a value is absent.
        xSpd = data.Float("xSpeed", 0f);
        ySpd = data.Float("ySpeed", 0f);
        cooldown = data.Float("cooldown", 0f);

        Collider = new Hitbox(32, 32, -16, -16);
        // Starting the frame count at the threshold makes the first barrel appear on the first
        // Update with a player present.
        timer = cooldown * 60;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(base.Scene);
    }

    public override void Update()
    {
        Level level = Scene as Level;
        Player player = Engine.Scene.Tracker.GetEntity<Player>();

        if (player == null) { return; }

        timer ++;
        // Cooldown is converted at 60 frames per second. A cooldown of 2 gives one barrel every
        // 120 Updates, and a cooldown of 0 gives one every Update.
        if (timer >= cooldown * 60)
        {
            Barrel b = new Barrel(new Vector2(xSpd, ySpd), Position);
            Scene.Add(b);
            timer = 0;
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
