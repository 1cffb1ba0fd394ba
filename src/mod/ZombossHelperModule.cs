/*
 * Registers the mod with Everest and exposes its settings. The constructor stores the single
 * instance in Instance. Settings casts the module's settings object, of the type named by
 * SettingsType, to ZombossModSettings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Celeste.Mod.ZombossHelper.Code;
using static Celeste.Mod.ZombossHelper.ZombossHelperModule;

namespace Celeste.Mod.ZombossHelper
{
    public class ZombossHelperModule : EverestModule
    {
        public static ZombossHelperModule Instance;

        public ZombossHelperModule()
        {
            Instance = this;

        }

        public override Type SettingsType => typeof(ZombossModSettings);
        /// <summary>
        /// Works only after the constructor has run, since it reads Instance.
        /// </summary>
        public static ZombossModSettings Settings => (ZombossModSettings)Instance._Settings;

        public override void Load()
        {

        }

        public override void Unload()
        {

        }
    }

    /// <summary>
    /// Two buttons that can be rebound in game. Both default to the right shoulder button and the F
    /// key.
    /// </summary>
    public class ZombossModSettings : EverestModuleSettings
    {
        [SettingName("Sword Attack")]
        [SettingSubText("The keybinds for the sword slash in Dead Man's Booty")]
        [DefaultButtonBinding(Buttons.RightShoulder, Keys.F)]
        [SettingInGame(true)]
        public ButtonBinding SwordAttack { get; set; }
        [SettingName("Citron Charge")]
        [SettingSubText("The keybinds for the Citron Charge weapon in Terror From Tomorrow")]
        [DefaultButtonBinding(Buttons.RightShoulder, Keys.F)]
        [SettingInGame(true)]
        public ButtonBinding CitronChargeUp { get; set; }
    }

}
