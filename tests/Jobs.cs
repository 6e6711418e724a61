/*
 * Drives the plug-in end to end, as the example loads it. Loaded builds the World once, on first
 * use, and keeps whatever the load wrote to the console. Each test in Jobs hovers World objects
 * and checks the Hud text that comes back. All tests share that one world, and several of them
 * change it: they give items, fill stands, load ammo, add fuel or change a setting. Some put the
 * change back in a finally block and some leave it in place. With changes one setting, hovers with
 * zero seconds so that Time does not move, and then restores the setting.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Requisite;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The plug-in as the example loads it, once for all tests, with what its load logged.
static class Loaded
{
    public static readonly World World;
    public static readonly string Log;

    /// <summary>
    /// A static constructor runs once, on the first touch of Loaded. The lambda assigns the
    /// captured local, so World and Log are both set before any test reads them.
    /// </summary>
    static Loaded()
    {
        World world = null;
        Log = Console(() => world = new World());
        World = world;
    }

    // What the run writes to the console.
    public static string Console(Action run)
    {
        // The old writer is put back in finally, so output from later code is not captured even if
        // run throws. The plug-in's log goes through Console.WriteLine, which is why it lands in
        // the StringWriter.
        var was = System.Console.Out;
        var log = new StringWriter();
        System.Console.SetOut(log);
        try { run(); }
        finally { System.Console.SetOut(was); }
        return log.ToString();
    }

    // The hover text with one setting changed, in the same frame, then the setting put back.
    public static string With<T>(ConfigEntry<T> entry, T value, GameObject go)
    {
        // Setting Value raises SettingChanged only when the new value differs from the current
        // one. The old value goes back in finally even if Hover throws. Zero seconds keeps
        // Time.unscaledTime where it was.
        T was = entry.Value;
        entry.Value = value;
        try { return World.Hover(go, 0f); }
        finally { entry.Value = was; }
    }
}

// One test for each job the plug-in does, through the game's Hud as the example drives it.
public class Jobs
{
    private static World W => Loaded.World;

    [Fact]
    public void Load_BindsSettingsPatchesAndLogs()
    {
        // The prefix comes from ManualLogSource, which is named after the plug-in's BepInPlugin
        // Name. The line must end with a newline.
        Assert.Contains("[Info   :Requisite] Requisite 0.1.1" + Environment.NewLine, Loaded.Log);
        Assert.True(Hooks.HoverHooked);
        // The order here must match the expected key list below. Stands is bound as ItemStands and
        // Tools as ToolTier, so property names and keys differ.
        ConfigEntryBase[] entries = { Plugin.Enabled, Plugin.ShowHave, Plugin.ShowIcons, Plugin.IconSize, Plugin.MaxItems,
            Plugin.DebugLog, Plugin.Altars, Plugin.Stands, Plugin.Doors, Plugin.FuelAndAmmo, Plugin.Saddles, Plugin.OtherMods, Plugin.Tools };
        Assert.Equal("General.Enabled General.ShowHave General.ShowIcons General.IconSize General.MaxItems General.DebugLog " +
                     "Objects.Altars Objects.ItemStands Objects.Doors Objects.FuelAndAmmo Objects.Saddles Objects.OtherMods Objects.ToolTier",
                     string.Join(" ", entries.Select(e => e.Definition.Section + "." + e.Definition.Key)));
    }

    [Fact]
    public void Altar_AsksForItsBossItems()
    {
        // The altar wants m_bossItems = 2 Deer trophies, and World gives the player one.
        string text = W.Hover(W.Altar);
        Assert.StartsWith("Mystical altar\nRequires: <sprite=", text);
        Assert.EndsWith("> Deer trophy ×2 (you have 1)", text);
    }

    [Fact]
    public void AltarWithStands_AsksForWhatItsEmptyStandsTake()
    {
        string text = W.Hover(W.StandAltar);
        // One of the three egg stands already holds an egg, so 3 - 1 = 2 eggs are asked for.
        // Filling the rest leaves no line at all. The first stand refuses a second egg, and the
        // stands are not emptied afterwards.
        Assert.EndsWith("> Dragon egg ×2 (you have 0)\nOn the stands: 1/3", text);
        foreach (var stand in Resources.FindObjectsOfTypeAll<ItemStand>().Where(s => s.gameObject.name.StartsWith("itemstand_egg")))
            stand.UseItem(W.Items["Dragon egg"].m_itemData);
        Assert.Equal("Ancient altar", W.Hover(W.StandAltar));
    }

    [Fact]
    public void Stand_ListsWhatItTakes_HeldFirst_AtMostMaxItems()
    {
        var lines = W.Hover(W.Stand).Split('\n');
        Assert.Equal(new[] { "Sacrificial stone", "Requires one of:" }, lines.Take(2));
        Assert.EndsWith("Bonemass trophy ×1 (you have 1)", lines[2]);
        Assert.EndsWith("Moder trophy ×1 (you have 0)", lines[5]);
        Assert.Equal("... and 1 more", lines[6]);
        Assert.Equal(7, lines.Length);
    }

    [Fact]
    public void Door_AsksForItsKeyWhileClosed()
    {
        Assert.EndsWith("> Swamp key ×1 (you have 0)", W.Hover(W.Door));
        // A nonzero state in the door's ZDO drops the key line. The state goes back to 0 in
        // finally for the later tests.
        var zdo = W.Door.GetComponent<ZNetView>().GetZDO();
        zdo.Set(ZDOVars.s_state, 1);
        try { Assert.Equal("Crypt door", W.Hover(W.Door)); }
        finally { zdo.Set(ZDOVars.s_state, 0); }
    }

    [Fact]
    public void Turret_TakesAnyAmmoWhenEmpty_OnlyTheLoadedKindWhenLoaded()
    {
        // An empty turret lists all three bolts. After one Bone bolt is loaded, only that kind is
        // asked for. The ammo is never unloaded.
        Assert.Equal(3, W.Hover(W.Turret).Split('\n').Count(l => l.Contains(" bolt ×1")));
        W.Turret.GetComponent<Turret>().UseItem(W.Items["Bone bolt"].m_itemData);
        Assert.Matches("^Ballista\nRequires: <sprite=[^\n]*> Bone bolt ×1 \\(you have 0\\)$", W.Hover(W.Turret));
    }

    [Fact]
    public void ShieldGenerator_AsksForFuelUntilFull()
    {
        Assert.EndsWith("> Bone fragments ×1 (you have 0)", W.Hover(W.Generator));
        var fuelSwitch = W.Generator.GetComponent<Switch>();
        // OnAddFuel accepts while fuel <= 9, so fuel runs from 0 up to 10 and then the loop stops.
        // At 10/10 the hover shows no fuel line.
        while (fuelSwitch.m_onUse()) { }
        Assert.Equal("Shield generator (10/10)", W.Hover(W.Generator));
    }

    [Fact]
    public void TamedAnimal_AsksForItsSaddle()
    {
        Assert.StartsWith("Lox\nTo ride: <sprite=", W.Hover(W.Lox));
        Assert.EndsWith("> Lox saddle ×1 (you have 0)", W.Hover(W.Lox));
    }

    [Fact]
    public void Rock_NamesTheWeakestToolAndYours_AsToolTierSays()
    {
        // The rock needs tier 2, and the player holds only the tier 1 Antler pickaxe. The weakest
        // recipe tool that meets tier 2 is the Bronze pickaxe. Give appends the new stack last, so
        // RemoveAt(Count - 1) takes exactly that stack back out.
        Assert.EndsWith("> Bronze pickaxe or better (yours: Antler pickaxe)", W.Hover(W.Rock));
        var items = W.Player.GetInventory().GetAllItems();
        W.Give("Bronze pickaxe", 1);
        try
        {
            Assert.Equal("Copper deposit", W.Hover(W.Rock));
            Assert.EndsWith("or better (yours: Bronze pickaxe)", Loaded.With(Plugin.Tools, ToolHint.Always, W.Rock));
            Assert.Equal("Copper deposit", Loaded.With(Plugin.Tools, ToolHint.Off, W.Rock));
        }
        finally { items.RemoveAt(items.Count - 1); }
    }

    [Fact]
    public void Tree_WithNoHoverText_GetsTheToolLineAlone()
    {
        // The trunk has no Hoverable, so the tool line is the whole text. The Bronze axe is tier 2
        // against the tree's m_minToolTier 2, and the Stone axe is tier 1.
        Assert.Matches("^Requires a tool: <sprite=\"requisite_icon_\\d+\" index=0> Bronze axe or better \\(yours: Stone axe\\)$", W.Hover(W.Tree));
    }

    [Fact]
    public void ModComponent_ItemFieldsAreRead_AndDebugLogSaysWhich()
    {
        string text = null;
        // The console is captured only while DebugLog is on for this one hover. The log names the
        // mod component, then its item field and count field.
        string log = Loaded.Console(() => text = Loaded.With(Plugin.DebugLog, true, W.Shrine));
        Assert.EndsWith("> Black core ×3 (you have 0)", text);
        Assert.Contains("mod object RuneShrine (Example): m_runeItem x m_runeAmount", log);
    }

    [Fact]
    public void Icons_AreSpriteTags_RemadeWhenIconSizeChanges()
    {
        // The tag is cut out as the text between "Requires: " and "Deer". A changed IconSize must
        // give a tag that differs from it, and ShowIcons off must give no tag at all.
        string tag = W.Hover(W.Altar).Split("Requires: ")[1].Split("Deer")[0];
        Assert.Matches("^<sprite=\"requisite_icon_\\d+\" index=0> $", tag);
        Assert.DoesNotContain(tag, Loaded.With(Plugin.IconSize, 1.5f, W.Altar));
        Assert.EndsWith("\nRequires: Deer trophy ×2 (you have 1)", Loaded.With(Plugin.ShowIcons, false, W.Altar));
    }

    [Fact]
    public void Words_FollowTheSelectedLanguage()
    {
        // English is restored in finally, so later tests and the check below read English words.
        Localization.instance.SetLanguage("Russian");
        try { Assert.Matches("\nНужно: .*Deer trophy ×2 \\(у вас 1\\)$", W.Hover(W.Altar)); }
        finally { Localization.instance.SetLanguage("English"); }
        Assert.Contains("\nRequires: ", W.Hover(W.Altar));
    }

    [Fact]
    public void Settings_TakeEffectAtOnce_AndEachKindsSwitchTurnsItsLinesOff()
    {
        W.Hover(W.Altar);
        // With ShowHave off, the text ends at the amount, without "(you have 1)".
        Assert.EndsWith("Deer trophy ×2", Loaded.With(Plugin.ShowHave, false, W.Altar));
        Assert.Equal("Mystical altar", Loaded.With(Plugin.Enabled, false, W.Altar));
        // Each kind's switch is paired with one object it covers. Switched on, the text has lines
        // after the name. Switched off, only the name is left.
        var switches = new (ConfigEntry<bool>, GameObject)[] { (Plugin.Altars, W.Altar), (Plugin.Stands, W.Stand), (Plugin.Doors, W.Door),
            (Plugin.FuelAndAmmo, W.Turret), (Plugin.Saddles, W.Lox), (Plugin.OtherMods, W.Shrine) };
        foreach (var (entry, go) in switches)
        {
            Assert.StartsWith(go.name + "\n", W.Hover(go));
            Assert.Equal(go.name, Loaded.With(entry, false, go));
        }
    }

    [Fact]
    public void ToolTierStepper_StepsBothWays_AndWraps()
    {
        // The stepper is the CustomDrawer carried in the ConfigurationManagerAttributes tag of the
        // Tools entry. Enabled must carry no tags at all.
        var drawer = Plugin.Tools.Description.Tags.OfType<ConfigurationManagerAttributes>().Single().CustomDrawer;
        Assert.Empty(Plugin.Enabled.Description.Tags);
        // Each pair is an arrow set in GUILayout.pressed before one drawer call, then the value
        // expected after that call. The chain checked is: › to Always, ‹ to WhenTooWeak, ‹ to Off,
        // › to WhenTooWeak.
        foreach (var (button, after) in new[] { ("›", ToolHint.Always), ("‹", ToolHint.WhenTooWeak), ("‹", ToolHint.Off), ("›", ToolHint.WhenTooWeak) })
        {
            GUILayout.pressed = button;
            drawer(Plugin.Tools);
            Assert.Equal(after, Plugin.Tools.Value);
        }
    }
}
