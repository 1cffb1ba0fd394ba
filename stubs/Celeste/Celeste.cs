// Stand-in for the game Celeste: not the game. Plain code that lets the mod's entities run here: a
// level with session flags, the game's own entities the mod meets, sound and HUD text that are only
// recorded or dropped. Actor, Solid and Player are in Player.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using Celeste.Mod;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public static class Celeste
    {
        public static void Freeze(float time)
        {
            Engine.FreezeTimer = Math.Max(Engine.FreezeTimer, time);
        }
    }

    public enum Facings
    {
        Right = 1,
        Left = -1
    }

    public enum DashCollisionResults
    {
        NormalCollision,
        Rebound
    }

    public static class Tags
    {
        public const int HUD = 1;
    }

    public class SaveData
    {
        public static SaveData Instance = new SaveData();

        public string Name = "Madeline";
    }

    public class Session
    {
        public HashSet<string> Flags = new HashSet<string>();

        public bool GetFlag(string flag) => Flags.Contains(flag);

        public void SetFlag(string flag, bool setTo = true)
        {
            if (setTo)
            {
                Flags.Add(flag);
            }
            else
            {
                Flags.Remove(flag);
            }
        }
    }

    public class EntityData
    {
        public string Name;
        public Vector2 Position;
        public int Width;
        public int Height;
        public Dictionary<string, object> Values = new Dictionary<string, object>();

        public float Float(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out object value) ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;
        }
    }

    public class DisplacementRenderer
    {
        /// <summary>
        /// The body is empty, so no burst is made; the game adds a distortion burst to the level's
        /// displacement pass.
        /// </summary>
        public void AddBurst(Vector2 position, float duration, float radiusFrom, float radiusTo, float alpha = 1f, Func<float, float> alphaEaser = null, Func<float, float> radiusEaser = null)
        {
        }
    }

    public class BloomRenderer
    {
        public float Strength = 1f;
    }

    public class Level : Scene
    {
        public Session Session = new Session();
        public DisplacementRenderer Displacement = new DisplacementRenderer();
        public BloomRenderer Bloom = new BloomRenderer();
        public Vector2 DefaultSpawnPoint;

        // Builds an entity of the map: one of the game's own, or a mod's registered with Everest.
        public Entity LoadEntity(EntityData data, Vector2 offset)
        {
            Vector2 position = data.Position + offset;
            Entity entity = data.Name switch
            {
                "player" => new Player(position),
                "solid" => new Solid(position, data.Width, data.Height, true),
                "water" => new Water(position, data.Width, data.Height),
                "seeker" => new Seeker(position),
                _ => Everest.CreateEntity(data, offset)
            };
            if (entity is Player)
            {
                DefaultSpawnPoint = position;
            }
            Add(entity);
            return entity;
        }

        public override void Render()
        {
            ActiveFont.Drawn.Clear();
            base.Render();
        }
    }

    public static class GFX
    {
        public static SpriteBank SpriteBank = new SpriteBank();
    }

    public static class Audio
    {
        /// <summary>
        /// Returns null; the game's Audio.Play starts the FMOD event and returns its instance.
        /// </summary>
        public static EventInstance Play(string path) => null;

        public static EventInstance Play(string path, Vector2 position, string param, float value) => null;

        /// <summary>
        /// Does nothing; the game sets the parameter on the playing music.
        /// </summary>
        public static void SetMusicParam(string path, float value)
        {
        }
    }

    public class SoundSource : Component
    {
    }

    // Records each text drawn this frame as the HUD.
    public static class ActiveFont
    {
        public static readonly List<(string Text, Vector2 Position, Color Color, Color StrokeColor)> Drawn = new List<(string, Vector2, Color, Color)>();

        /// <summary>
        /// Only records the text for the test HUD and draws nothing, unlike the game's ActiveFont,
        /// which renders the outlined text.
        /// </summary>
        public static void DrawOutline(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color, float stroke, Color strokeColor)
        {
            Drawn.Add((text, position, color, strokeColor));
        }
    }

    public class WindController : Entity
    {
        public enum Patterns
        {
            None,
            LeftStrong,
            RightStrong,
            RightCrazy,
            Down,
            Up
        }

        public Patterns Pattern;

        public WindController(Patterns pattern)
        {
            Pattern = pattern;
        }

        /// <summary>
        /// Only stores the pattern; the game's WindController also changes the wind it applies to
        /// actors.
        /// </summary>
        public void SetPattern(Patterns pattern)
        {
            Pattern = pattern;
        }
    }

    public class Seeker : Entity
    {
        /// <summary>
        /// Only a hitbox: this Seeker never moves, chases or attacks as the game's does.
        /// </summary>
        public Seeker(Vector2 position) : base(position)
        {
            Collider = new Hitbox(12f, 12f, -6f, -6f);
        }
    }

    public class Water : Entity
    {
        public Water(Vector2 position, float width, float height) : base(position)
        {
            Collider = new Hitbox(width, height);
        }
    }
}
