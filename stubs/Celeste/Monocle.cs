// Stand-in for Monocle, the engine Celeste runs on: not the real engine. Plain code that lets the
// mod's entities run here: frames, scenes, entities, components, hitboxes and sprite animations,
// with no drawing and no sound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Monocle
{
    public static class Engine
    {
        public static Scene Scene;
        public static float FreezeTimer;

        /// <summary>
        /// Fixed at one sixtieth of a second in this stub, whereas Monocle's DeltaTime is the
        /// frame's elapsed time scaled by Engine.TimeRate.
        /// </summary>
        public static float DeltaTime => 1f / 60f;

        // One frame: input, freeze time (no scene update while frozen), scene update, render.
        public static void Update(IEnumerable<Keys> held)
        {
            MInput.Update(held);
            if (FreezeTimer > 0f)
            {
                FreezeTimer = Math.Max(FreezeTimer - DeltaTime, 0f);
            }
            else
            {
                Scene?.Update();
            }
            Scene?.Render();
        }
    }

    public static class MInput
    {
        private static HashSet<Keys> held = new HashSet<Keys>();
        private static HashSet<Keys> previous = new HashSet<Keys>();

        public static void Update(IEnumerable<Keys> keys)
        {
            previous = held;
            held = new HashSet<Keys>(keys);
        }

        public static bool Check(Keys key) => held.Contains(key);

        public static bool Pressed(Keys key) => held.Contains(key) && !previous.Contains(key);
    }

    public static class Calc
    {
        public static float NextFloat(this Random random, float max) => (float)random.NextDouble() * max;

        public static float Approach(float value, float target, float maxMove)
        {
            return value > target ? Math.Max(value - maxMove, target) : Math.Min(value + maxMove, target);
        }

        public static float YoYo(float value) => value <= 0.5f ? value * 2f : 1f - (value - 0.5f) * 2f;

        public static Color HsvToColor(float hue, float s, float v)
        {
            Func<float, float> channel = n =>
            {
                float k = (n + hue * 6f) % 6f;
                return v - v * s * Math.Max(0f, Math.Min(Math.Min(k, 4f - k), 1f));
            };
            return new Color(channel(5f), channel(3f), channel(1f));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackedAttribute : Attribute
    {
        /// <summary>
        /// The inherited argument is ignored and marking a class changes nothing in this stub; see
        /// Tracker.GetEntity.
        /// </summary>
        public TrackedAttribute(bool inherited = false)
        {
        }
    }

    public class Scene
    {
        public readonly EntityList Entities;
        public readonly Tracker Tracker;
        public float TimeActive;

        public Scene()
        {
            Entities = new EntityList(this);
            Tracker = new Tracker(this);
        }

        public void Add(Entity entity) => Entities.Add(entity);

        public virtual void Update()
        {
            TimeActive += Engine.DeltaTime;
            Entities.UpdateLists();
            // Entities update, and below render, in the order they were added, with Depth ignored,
            // unlike Monocle, which keeps its entity list sorted by depth.
            foreach (Entity entity in Entities.ToArray())
            {
                if (entity.Active)
                {
                    entity.Update();
                }
            }
            Entities.UpdateLists();
        }

        public virtual void Render()
        {
            foreach (Entity entity in Entities.ToArray())
            {
                if (entity.Visible)
                {
                    entity.Render();
                }
            }
        }
    }

    // Adds and removes entities between updates: Added for each new one, then Awake; Removed.
    public class EntityList : IEnumerable<Entity>
    {
        private readonly Scene scene;
        private readonly List<Entity> entities = new List<Entity>();
        private readonly List<Entity> toAdd = new List<Entity>();
        private readonly List<Entity> toRemove = new List<Entity>();

        internal EntityList(Scene scene)
        {
            this.scene = scene;
        }

        public void Add(Entity entity)
        {
            if (!toAdd.Contains(entity) && !entities.Contains(entity))
            {
                toAdd.Add(entity);
            }
        }

        public void Remove(Entity entity)
        {
            if (!toRemove.Contains(entity))
            {
                toRemove.Add(entity);
            }
        }

        public void UpdateLists()
        {
            Entity[] added = toAdd.ToArray();
            toAdd.Clear();
            foreach (Entity entity in added)
            {
                entities.Add(entity);
                entity.Added(scene);
            }
            foreach (Entity entity in added)
            {
                entity.Awake(scene);
            }
            Entity[] removed = toRemove.ToArray();
            toRemove.Clear();
            foreach (Entity entity in removed)
            {
                if (entities.Remove(entity))
                {
                    entity.Removed(scene);
                }
            }
        }

        public T FindFirst<T>() where T : Entity => entities.OfType<T>().FirstOrDefault();

        public IEnumerator<Entity> GetEnumerator() => entities.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Tracker
    {
        private readonly Scene scene;

        internal Tracker(Scene scene)
        {
            this.scene = scene;
        }

        /// <summary>
        /// Searches every entity for the first T, so any type works here, unlike Monocle, whose
        /// Tracker only answers for types marked Tracked.
        /// </summary>
        public T GetEntity<T>() where T : Entity => scene.Entities.FindFirst<T>();
    }

    public class Entity
    {
        public Vector2 Position;
        public bool Active = true;
        public bool Visible = true;
        public bool Collidable = true;
        public int Depth;
        public int Tag;
        public Collider Collider;
        private readonly List<Component> components = new List<Component>();

        public Entity(Vector2 position)
        {
            Position = position;
        }

        public Entity()
        {
        }

        public Scene Scene { get; private set; }

        public float X { get => Position.X; set => Position.X = value; }

        public float Y { get => Position.Y; set => Position.Y = value; }

        public Vector2 Center
        {
            get => Position + (Collider?.Center ?? Vector2.Zero);
            set => Position = value - (Collider?.Center ?? Vector2.Zero);
        }

        public virtual void Added(Scene scene)
        {
            Scene = scene;
        }

        public virtual void Awake(Scene scene)
        {
        }

        public virtual void Removed(Scene scene)
        {
            Scene = null;
        }

        /// <summary>
        /// Nothing in this stub calls SceneBegin or SceneEnd, whereas Monocle's scene calls them on
        /// each entity as the scene begins and ends.
        /// </summary>
        public virtual void SceneBegin(Scene scene)
        {
        }

        public virtual void SceneEnd(Scene scene)
        {
        }

        public virtual void Update()
        {
            foreach (Component component in components.ToArray())
            {
                if (component.Active && component.Entity == this)
                {
                    component.Update();
                }
            }
        }

        public virtual void Render()
        {
            foreach (Component component in components.ToArray())
            {
                if (component.Visible)
                {
                    component.Render();
                }
            }
        }

        public void Add(Component component)
        {
            components.Add(component);
            component.Added(this);
        }

        public void Remove(Component component)
        {
            if (components.Remove(component))
            {
                component.Removed(this);
            }
        }

        public void RemoveSelf() => Scene?.Entities.Remove(this);

        public bool CollideCheck<T>() where T : Entity => CollideFirst<T>(Position) != null;

        public bool CollideCheck<T>(Vector2 at) where T : Entity => CollideFirst<T>(at) != null;

        // The first collidable T of the scene that this entity's collider, placed at `at`, overlaps.
        public T CollideFirst<T>(Vector2 at) where T : Entity
        {
            if (Scene == null || Collider == null)
            {
                return null;
            }
            return Scene.Entities.OfType<T>().FirstOrDefault(other => other != this && other.Collidable && Collider.Collides(at, other.Collider, other.Position));
        }
    }

    public class Component
    {
        public bool Active = true;
        public bool Visible = true;

        public Entity Entity { get; private set; }

        public Scene Scene => Entity?.Scene;

        public virtual void Added(Entity entity)
        {
            Entity = entity;
        }

        public virtual void Removed(Entity entity)
        {
            Entity = null;
        }

        public virtual void Update()
        {
        }

        public virtual void Render()
        {
        }

        public void RemoveSelf() => Entity?.Remove(this);
    }

    public class Collider
    {
        public Vector2 Position;
        public float Width;
        public float Height;

        public Vector2 Center => Position + new Vector2(Width, Height) / 2f;

        // Whether this collider at `at` and `other` at `otherAt` overlap (touching edges do not).
        public bool Collides(Vector2 at, Collider other, Vector2 otherAt)
        {
            Vector2 a = at + Position;
            Vector2 b = otherAt + (other?.Position ?? Vector2.Zero);
            return other != null && a.X < b.X + other.Width && b.X < a.X + Width && a.Y < b.Y + other.Height && b.Y < a.Y + Height;
        }
    }

    public class Hitbox : Collider
    {
        public Hitbox(float width, float height, float x = 0f, float y = 0f)
        {
            Width = width;
            Height = height;
            Position = new Vector2(x, y);
        }
    }

    public class Wiggler : Component
    {
        public static Wiggler Create(float duration, float frequency, Action<float> onChange = null, bool start = false, bool removeSelfOnFinish = false)
        {
            // Every argument is ignored and the returned component does nothing, so onChange is
            // never called, unlike Monocle's Wiggler, which calls onChange each frame with its
            // oscillating value while it runs.
            return new Wiggler();
        }
    }

    /// <summary>
    /// Has no textures and draws nothing in this stub, whereas Monocle's Sprite renders its current
    /// frame.
    /// </summary>
    public class Sprite : Component
    {
        internal class Animation
        {
            public float Delay;
            public int Frames;
            public string Goto;
        }

        public Vector2 Position;
        public Vector2 Scale = Vector2.One;
        public float Rotation;
        public Color Color = Color.White;
        public bool FlipX;
        public Action<string> OnFrameChange;
        private readonly Dictionary<string, Animation> animations;
        private Animation current;
        private float timer;

        internal Sprite(Dictionary<string, Animation> animations)
        {
            this.animations = animations;
        }

        public float X { get => Position.X; set => Position.X = value; }

        public float Y { get => Position.Y; set => Position.Y = value; }

        public string CurrentAnimationID { get; private set; } = "";

        public int CurrentAnimationFrame { get; private set; }

        public void Play(string id, bool restart = false)
        {
            if (CurrentAnimationID == id && !restart)
            {
                return;
            }
            if (!animations.TryGetValue(id, out current))
            {
                throw new ArgumentException("No Animation defined for ID: " + id);
            }
            CurrentAnimationID = id;
            CurrentAnimationFrame = 0;
            timer = 0f;
        }

        // Frames advance by the animation's delay; at its end it goes to its goto, or stops on its last frame.
        public override void Update()
        {
            timer += Engine.DeltaTime;
            while (current != null && timer >= current.Delay)
            {
                timer -= current.Delay;
                if (CurrentAnimationFrame + 1 < current.Frames)
                {
                    CurrentAnimationFrame++;
                }
                else if (current.Goto != null)
                {
                    Play(current.Goto, true);
                }
                else
                {
                    current = null;
                    return;
                }
                OnFrameChange?.Invoke(CurrentAnimationID);
            }
        }
    }

    // Sprites.xml: each element a sprite id, its Anim (with an optional goto) and Loop animations.
    public class SpriteBank
    {
        private readonly Dictionary<string, XElement> sprites = new Dictionary<string, XElement>();

        public void Load(string xmlPath)
        {
            foreach (XElement sprite in XDocument.Load(xmlPath).Root.Elements())
            {
                sprites[sprite.Name.LocalName] = sprite;
            }
        }

        public Sprite Create(string id)
        {
            XElement xml = sprites[id];
            // Frame counts come only from the frames attribute, and a goto is played as one plain
            // id, whereas Monocle reads the frames from the atlas (all of them when frames is
            // absent) and a goto may list weighted choices.
            Dictionary<string, Sprite.Animation> animations = xml.Elements().Where(a => a.Name == "Anim" || a.Name == "Loop").ToDictionary(a => (string)a.Attribute("id"), a => new Sprite.Animation
            {
                Delay = float.Parse((string)a.Attribute("delay"), CultureInfo.InvariantCulture),
                Frames = ((string)a.Attribute("frames")).Split(',').Sum(FrameCount),
                Goto = a.Name == "Loop" ? (string)a.Attribute("id") : (string)a.Attribute("goto")
            });
            Sprite sprite = new Sprite(animations);
            if (xml.Attribute("start") != null)
            {
                sprite.Play((string)xml.Attribute("start"));
            }
            return sprite;
        }

        // "3" is one frame, "0-7" eight, "0*8" frame 0 eight times.
        private static int FrameCount(string part)
        {
            string[] ends = part.Split('-', '*');
            return part.Contains('*') ? int.Parse(ends[1]) : part.Contains('-') ? Math.Abs(int.Parse(ends[1]) - int.Parse(ends[0])) + 1 : 1;
        }
    }
}
