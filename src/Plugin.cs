/*
 * Sets up the plugin when BepInEx loads it. Awake binds every setting with an English-and-Russian
 * description, bumps Hint.Version on any setting change, applies the Harmony patches found in this
 * assembly, and logs whether the hover text got patched. Stepper draws a custom control for
 * cycling through the values of an enum setting. The static logging helpers write through the
 * logger that Awake stores, and they do nothing before Awake runs.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Requisite
{
    [BepInPlugin(Guid, "Requisite", Version)]
    public sealed class Plugin: BaseUnityPlugin
    {
        /// <summary>
        /// Also serves as the Harmony instance id in Awake.
        /// </summary>
        public const string Guid = "welvotra.requisite";
        public const string Version = "0.1.1";

        /// <summary>
        /// Set in Awake; until then the helpers at the bottom drop their text through the
        /// null-conditional call.
        /// </summary>
        static ManualLogSource log;

        /// <summary>
        /// These static entries stay null until Awake binds them, so readers must not touch them
        /// earlier.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> ShowHave;
        internal static ConfigEntry<bool> ShowIcons;
        internal static ConfigEntry<bool> Altars;
        internal static ConfigEntry<bool> Stands;
        internal static ConfigEntry<bool> Doors;
        internal static ConfigEntry<bool> FuelAndAmmo;
        internal static ConfigEntry<bool> Saddles;
        internal static ConfigEntry<bool> OtherMods;
        internal static ConfigEntry<bool> DebugLog;
        internal static ConfigEntry<float> IconSize;
        internal static ConfigEntry<int> MaxItems;
        internal static ConfigEntry<ToolHint> Tools;

        void Awake()
        {
            log = Logger;
            // Passed as the tag of the ToolTier entry only, so Stepper draws just that setting.
            var attribs = new ConfigurationManagerAttributes {
               CustomDrawer = Stepper,
            };

            Enabled = Config.Bind("General", "Enabled", true, Describe("Show the items objects take under the hover text.", "Показывать под подсказкой наведения, какой предмет нужен объекту."));
            ShowHave = Config.Bind("General", "ShowHave", true, Describe("Add how many the player has: (you have 1).", "Дописывать, сколько есть у игрока: (у вас 1)."));
            ShowIcons = Config.Bind("General", "ShowIcons", true, Describe("The item's icon before its name.", "Иконка предмета перед названием."));
            // The value is clamped to the range 0.8 to 1.6.
            IconSize = Config.Bind("General", "IconSize", 1.25f, Describe("Icon height, in the height of the text's capital letters.", "Высота иконки в высотах заглавных букв текста.", new AcceptableValueRange<float>(0.8f, 1.6f)));
            MaxItems = Config.Bind("General", "MaxItems", 4, Describe("When an object takes one of several items (ballista ammo, shield generator fuel): how many lines at most; the ones the player has come first.",
                "Когда объекту подходит любой из нескольких предметов (снаряды баллисты, топливо щита): сколько строк самое большее; сначала те, что есть у игрока.",
                new AcceptableValueRange<int>(1, 10)));

            Altars = Config.Bind("Objects", "Altars", true, Describe("Summoning altars: the boss item and how many (Eikthyr: deer trophies), and altars with stands (what is still missing, stands filled).",
                "Алтари призыва: предмет и сколько (Эйктюр: трофеи оленя), и алтари с подставками (чего не хватает, сколько подставок заполнено)."));
            Stands = Config.Bind("Objects", "ItemStands", true, Describe("Empty stands that take only certain items: sacrificial stones (boss trophies), altar stands.",
                "Пустые подставки, которые принимают только определённые предметы: жертвенные камни (трофеи боссов), подставки алтарей."));
            Doors = Config.Bind("Objects", "Doors", true, Describe("Locked doors: the key (crypt key, sealbreaker...).", "Запертые двери: ключ (ключ от склепа, печать...)."));
            FuelAndAmmo = Config.Bind("Objects", "FuelAndAmmo", true, Describe("Shield generator fuel, ballista and turret ammo (with ammo in: only that kind).",
                "Топливо щитового генератора, снаряды баллисты и турелей (если заряжено - только этот вид)."));
            Saddles = Config.Bind("Objects", "Saddles", true, Describe("Tamed animals that can be ridden and have no saddle on: the saddle.",
                "Приручённые звери, на которых можно ездить, без седла: седло."));
            OtherMods = Config.Bind("Objects", "OtherMods", true, Describe("Other mods' objects (custom bosses' altars, locked gates...): the item fields of their components.",
                "Объекты других модов (алтари кастомных боссов, запертые ворота...): поля предметов их компонентов."));
            Tools = Config.Bind("Objects", "ToolTier", ToolHint.WhenTooWeak, Describe("Rocks, ores, trees, stumps: the tool tier they need. WhenTooWeak: only when your best tool cannot break it. Always: always. Off: never.",
                "Камни, руда, деревья, пни: какой уровень инструмента нужен. WhenTooWeak: только когда лучший ваш инструмент его не берёт. Always: всегда. Off: никогда.", null, attribs));
            DebugLog = Config.Bind("General", "DebugLog", false, Describe("More details in the log (which fields of other mods' objects are read).",
                "Подробности в журнал (какие поля объектов других модов читаются)."));

            // Fires for a change to any entry in this config file and increments Hint.Version.
            Config.SettingChanged += (_, __) => { Hint.Version++; };
            // Patches every HarmonyPatch class in the assembly; Hooks.Hover is skipped when its
            // Prepare finds no Hud.UpdateCrosshair.
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
            // HoverHooked checks whether UpdateCrosshair has any Harmony patch info, and a missing
            // hook adds a suffix to the log line.
            Log("Requisite " + Version + (Hooks.HoverHooked ? "" : " - hover text not hooked"));
        }

        // English [NL] Russian, for the reader of the settings file
        static ConfigDescription Describe(string en, string ru, AcceptableValueBase values = null, object tags = null)
            => new ConfigDescription(en + "\n" + ru, values, tags == null ? Array.Empty<object>() : new[] { tags });

        /// <summary>
        /// Built on the first draw from GUI.skin's label style and then reused.
        /// </summary>
        static GUIStyle centred;

        // a stepper for the enums that cycle
        internal static void Stepper(ConfigEntryBase entry)
        {
            // Gets the enum's values in declaration order; Stepper is meant only for settings
            // whose type is an enum.
            var values = Enum.GetValues(entry.SettingType);
            // An enum with no values has nothing to step through, so only the current value is
            // shown.
            if (values.Length == 0) {
                GUILayout.Label(entry.BoxedValue?.ToString() ?? "");
                return;
            }

            // Gives -1 when the current value is not among the enum's values.
            int at = Array.IndexOf(values, entry.BoxedValue);
            centred ??= new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter };
            // Steps back with wrap-around. With 3 values, at 0 gives (0-1+3)%3 = 2, the last
            // value; at -1 is treated as 0 and also lands on the last value.
            if (GUILayout.Button("‹", GUILayout.Width(28))) entry.BoxedValue = values.GetValue((Math.Max(at, 0) - 1 + values.Length) % values.Length);
            GUILayout.Label(entry.BoxedValue?.ToString() ?? "", centred, GUILayout.MinWidth(120), GUILayout.ExpandWidth(true));
            // Steps forward with wrap-around. With 3 values, at 2 gives 0, and at -1 gives the
            // first value.
            if (GUILayout.Button("›", GUILayout.Width(28))) entry.BoxedValue = values.GetValue((at + 1) % values.Length);
        }

        internal static void Log(string text) { log?.LogInfo(text); }
        internal static void Warn(string text) { log?.LogWarning(text); }
        /// <summary>
        /// Writes at info level, and only once DebugLog is bound and switched on.
        /// </summary>
        internal static void Debug(string text) { if (DebugLog != null && DebugLog.Value) log?.LogInfo(text); }

    }

    /// <summary>
    /// Carries just the CustomDrawer field, which the configuration manager UI reads by name from
    /// an entry's tags.
    /// </summary>
    internal sealed class ConfigurationManagerAttributes { public Action<ConfigEntryBase> CustomDrawer; }
}
