// Stand-in for Everest, Celeste's mod loader, and for the FMOD type the game's audio returns: not
// the real ones. It loads a mod from its folder as Everest does: everest.yaml's DLL, the module and
// its settings, the [CustomEntity] ids, Graphics/Sprites.xml; and lists the Mod Options.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste.Mod
{
    public abstract class EverestModule
    {
        public EverestModuleSettings _Settings;

        public virtual Type SettingsType => null;

        public abstract void Load();

        public abstract void Unload();
    }

    public class EverestModuleSettings
    {
    }

    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error
    }

    public static class Logger
    {
        public static void Log(LogLevel level, string tag, string message)
        {
            Console.Error.WriteLine($"({level}) [{tag}] {message}");
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingNameAttribute : Attribute
    {
        public string Name;

        public SettingNameAttribute(string name)
        {
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingSubTextAttribute : Attribute
    {
        public string Description;

        public SettingSubTextAttribute(string description)
        {
            Description = description;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingInGameAttribute : Attribute
    {
        public bool InGame;

        public SettingInGameAttribute(bool inGame)
        {
            InGame = inGame;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultButtonBindingAttribute : Attribute
    {
        public Buttons Button;
        public Keys Key;

        public DefaultButtonBindingAttribute(Buttons button, Keys key)
        {
            Button = button;
            Key = key;
        }
    }

    /// <summary>
    /// Pressed checks only the keys through MInput; Everest's ButtonBinding also answers to the
    /// gamepad buttons it holds.
    /// </summary>
    public class ButtonBinding
    {
        public List<Keys> Keys = new List<Keys>();
        public List<Buttons> Buttons = new List<Buttons>();

        public ButtonBinding(Buttons button, Keys key)
        {
            Buttons.Add(button);
            Keys.Add(key);
        }

        // One of its keys went down this frame.
        public bool Pressed => Keys.Exists(MInput.Pressed);
    }

    public static class Everest
    {
        public static readonly Dictionary<string, Type> CustomEntities = new Dictionary<string, Type>();

        public static EverestModule LoadMod(string folder)
        {
            string dll = File.ReadLines(Path.Combine(folder, "everest.yaml")).Select(line => line.Trim()).First(line => line.StartsWith("DLL:")).Substring(4).Trim(' ', '"', '\'');
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, dll));
            GFX.SpriteBank.Load(Path.Combine(folder, "Graphics", "Sprites.xml"));
            foreach (Type type in assembly.GetTypes())
            {
                foreach (string id in type.GetCustomAttributes<CustomEntityAttribute>().SelectMany(attribute => attribute.IDs))
                {
                    CustomEntities[id] = type;
                }
            }
            EverestModule module = (EverestModule)Activator.CreateInstance(assembly.GetTypes().First(type => type.IsSubclassOf(typeof(EverestModule))));
            if (module.SettingsType != null)
            {
                // Settings always start from their defaults here; Everest also loads a module's
                // saved settings when there are any.
                module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
                foreach (PropertyInfo property in module.SettingsType.GetProperties())
                {
                    DefaultButtonBindingAttribute binding = property.GetCustomAttribute<DefaultButtonBindingAttribute>();
                    if (binding != null && property.PropertyType == typeof(ButtonBinding))
                    {
                        property.SetValue(module._Settings, new ButtonBinding(binding.Button, binding.Key));
                    }
                }
            }
            module.Load();
            return module;
        }

        // A registered entity, through its (EntityData, Vector2) or else its (Vector2) constructor.
        public static Entity CreateEntity(EntityData data, Vector2 offset)
        {
            if (!CustomEntities.TryGetValue(data.Name, out Type type))
            {
                throw new ArgumentException("No entity registered as " + data.Name);
            }
            // Only these two constructor shapes are tried; Everest's custom entity loading also
            // accepts other shapes, such as ones taking the Level and LevelData, and a named
            // static generator method.
            if (type.GetConstructor(new[] { typeof(EntityData), typeof(Vector2) }) != null)
            {
                return (Entity)Activator.CreateInstance(type, data, offset);
            }
            return (Entity)Activator.CreateInstance(type, data.Position + offset);
        }
    }
}

namespace Celeste.Mod.Entities
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CustomEntityAttribute : Attribute
    {
        public string[] IDs;

        public CustomEntityAttribute(params string[] ids)
        {
            // Each id is stored as written; Everest also reads an id of the form "name = Method"
            // as naming a generator method, which this stub does not split.
            IDs = ids;
        }
    }
}

namespace Celeste.Mod.UI
{
    // Everest's Mod Options menu: a line for each setting of a module, as the menu shows it.
    public static class OuiModOptions
    {
        public static IEnumerable<string> List(EverestModule module)
        {
            foreach (PropertyInfo property in module.SettingsType?.GetProperties() ?? new PropertyInfo[0])
            {
                object value = property.GetValue(module._Settings);
                string shown = value is ButtonBinding binding ? string.Join(", ", binding.Keys.Select(key => key.ToString()).Concat(binding.Buttons.Select(button => button.ToString()))) : value?.ToString();
                string name = property.GetCustomAttribute<SettingNameAttribute>()?.Name ?? property.Name;
                string inGame = property.GetCustomAttribute<SettingInGameAttribute>()?.InGame == false ? "" : " (in-game)";
                yield return $"{name}: [{shown}]{inGame} - {property.GetCustomAttribute<SettingSubTextAttribute>()?.Description}";
            }
        }
    }
}

namespace FMOD.Studio
{
    public class EventInstance
    {
    }
}
