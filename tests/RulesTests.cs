/*
 * Tests for Requisite's Rules and Catalog: each builds Unity components in memory, calls one rule
 * and compares the result as text or by reference. Items renders an Ask as a single string. Tool
 * tests feed made-up Hit lists through a lookup delegate instead of real weapon data. The last
 * test runs Format with a Look whose word lookup throws on any key that Words.Texts lacks.
 */
using System.Collections.Generic;
using System.Linq;
using Requisite;
using UnityEngine;
using Xunit;

// The rules the jobs rest on, one path each.
public class RulesTests
{
    /// <summary>
    /// Builds a loose ItemDrop whose shared data has the given name, tool tier and type. Tier
    /// defaults to 0 and type to Material.
    /// </summary>
    private static ItemDrop Item(string name, int tier = 0, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material)
    {
        var drop = new GameObject(name).AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = name;
        drop.m_itemData.m_shared.m_toolTier = tier;
        drop.m_itemData.m_shared.m_itemType = type;
        return drop;
    }

    private static T Make<T>() where T : Component, new() => new GameObject().AddComponent<T>();

    /// <summary>
    /// Renders an Ask as comma-joined "Name×Amount" pairs, or null for a null Ask, so one assertion
    /// checks both the order and the amounts.
    /// </summary>
    private static string Items(Ask ask) => ask == null ? null : string.Join(",", ask.Items.Select(n => n.Name + "×" + n.Amount));

    [Fact]
    public void Offering_AsksForAtLeastOne_AndNothingWhenItUsesStands()
    {
        var bowl = Make<OfferingBowl>();
        bowl.m_bossItem = Item("Trophy");
        // A count of 0 still yields Trophy×1, so the rule asks for at least one.
        bowl.m_bossItems = 0;
        Assert.Equal("Trophy×1", Items(Rules.Offering(bowl)));
        bowl.m_useItemStands = true;
        Assert.Null(Rules.Offering(bowl));
    }

    [Fact]
    public void OfferingStands_GroupsEmptyStands_CountsFilled_AndSkipsUnnamed()
    {
        var bowl = Make<OfferingBowl>();
        bowl.m_useItemStands = true;
        ItemStand Stand(params ItemDrop[] takes) { var s = Make<ItemStand>(); s.m_supportedItems.AddRange(takes); return s; }
        ItemDrop egg = Item("Egg"), core = Item("Core"), nameless = Item("");
        // Stand 2 is filled and counts as placed. The two empty egg stands merge into Egg×2, and
        // the unnamed item is dropped. The last stand has no flag and only an unnamed item, so it
        // adds to Total but to no need: Placed 1 of Total 4.
        var stands = new List<ItemStand> { Stand(nameless, egg), Stand(egg), Stand(core), Stand(nameless) };
        var ask = Rules.OfferingStands(bowl, stands, new List<bool> { false, false, true });
        Assert.Equal("Egg×2", Items(ask));
        Assert.Equal((1, 4), (ask.Placed, ask.Total));
        Assert.Null(Rules.OfferingStands(bowl, stands, new List<bool> { true, true, true, true }));
    }

    [Fact]
    public void Stand_ListsSupportedOnce_LeavesOutUnsupported_AndNothingWhenFilled()
    {
        var stand = Make<ItemStand>();
        ItemDrop a = Item("A"), b = Item("B");
        // A and a second object named A give one line. C is left out even though the unsupported
        // entry is a different object, so matching is not by reference.
        stand.m_supportedItems.AddRange(new[] { a, b, Item("A"), Item("C") });
        stand.m_unsupportedItems.Add(Item("C"));
        Assert.Equal("A×1,B×1", Items(Rules.Stand(stand, false)));
        Assert.Null(Rules.Stand(stand, true));
    }

    [Fact]
    public void Key_OnlyWhileClosed()
    {
        var door = Make<Door>();
        door.m_keyItem = Item("Key");
        // The need is given only while the second argument is true.
        Assert.Equal("Key×1", Items(Rules.Key(door, true)));
        Assert.Null(Rules.Key(door, false));
    }

    [Fact]
    public void Fuel_StillAsksAtOneUnitBelowFull_NotAbove()
    {
        var generator = Make<ShieldGenerator>();
        generator.m_fuelItems.Add(Item("Bones"));
        // 9 still asks and 9.5 does not, so the cut-off lies between them for the generator's
        // default fuel settings.
        Assert.Equal("Bones×1", Items(Rules.Fuel(generator, 9f)));
        Assert.Null(Rules.Fuel(generator, 9.5f));
    }

    [Fact]
    public void Ammo_LoadedTakesItsKind_UnknownKindTakesAny_FullOrIdleTakesNothing()
    {
        var turret = Make<Turret>();
        turret.m_maxAmmo = 10;
        foreach (string name in new[] { "Wood", "Bone" }) turret.m_allowedAmmo.Add(new Turret.AmmoType { m_ammo = Item(name) });
        // With 3 of 10 loaded, a known kind asks only for itself and a kind outside the allowed
        // list asks for nothing. A null kind lists every allowed ammo. Being full, or not
        // targeting enemies, asks for nothing.
        Assert.Equal("Bone×1", Items(Rules.Ammo(turret, 3, "Bone")));
        Assert.Null(Rules.Ammo(turret, 3, "Stone"));
        Assert.Equal("Wood×1,Bone×1", Items(Rules.Ammo(turret, 3, null)));
        Assert.Null(Rules.Ammo(turret, 10, null));
        turret.m_targetEnemies = false;
        Assert.Null(Rules.Ammo(turret, 0, null));
    }

    [Fact]
    public void Saddle_OnlyTamedUnsaddled_WithALiveSaddle()
    {
        var tame = Make<Tameable>();
        tame.m_saddleItem = Item("Saddle");
        tame.m_saddle = new GameObject();
        // Only the true, false pair asks for the saddle. The last assertion expects nothing once
        // the saddle object is destroyed.
        Assert.Equal("Saddle×1", Items(Rules.Saddle(tame, true, false)));
        Assert.Null(Rules.Saddle(tame, false, false));
        Assert.Null(Rules.Saddle(tame, true, true));
        Object.Destroy(tame.m_saddle);
        Assert.Null(Rules.Saddle(tame, true, false));
    }

    [Fact]
    public void Tool_SilentWhileTheBestWorks_UnlessAlways()
    {
        ItemDrop pick = Item("Pick");
        // best shares pick's shared data, so its name reads as Pick.
        var best = new ItemDrop.ItemData { m_shared = pick.m_itemData.m_shared };
        // While the best tool works, the ask appears only when the last flag is set. A required
        // tier of 0 never asks.
        Assert.Null(Rules.Tool(2, pick, false, best, true, false));
        Ask ask = Rules.Tool(2, pick, false, best, true, true);
        Assert.Equal((Kind.Tool, 2, true, "Pick"), (ask.Kind, ask.Tier, ask.HasTool, ask.Best));
        Assert.Null(Rules.Tool(0, pick, false, null, false, true));
    }

    /// <summary>
    /// Fire damage counts for nothing against these modifiers, so fire-only strikes act as misses
    /// in the tool tests.
    /// </summary>
    private static readonly HitData.DamageModifiers FireImmune = new HitData.DamageModifiers { m_fire = HitData.DamageModifier.Immune };
    private static Hit Strike(int tier, float pickaxe, float fire = 0, bool usedUp = false) =>
        new Hit { Tier = tier, Damage = new HitData.DamageTypes { m_pickaxe = pickaxe, m_fire = fire }, UsedUp = usedUp };

    [Fact]
    public void Weakest_LowestTier_FreeBeforeUsedUp_ThenShare_ThenName_ObtainableOnly()
    {
        var hits = new Dictionary<ItemDrop, List<Hit>>();
        ItemDrop Tool(string name, params Hit[] strikes) { var d = Item(name); hits[d] = strikes.ToList(); return d; }
        // Required tier is 2. Low's tier is too low and Fire's only damage is fire. Bomb reaches
        // tier 2 but is used up, and Secret is filtered out. That leaves the tier-3 tools. Mixed
        // spends half its damage on fire, and Axe beats Bronze only by name.
        var items = new List<ItemDrop> {
            Tool("Low", Strike(1, 10)), Tool("Fire", Strike(5, 0, 30)), Tool("Bomb", Strike(2, 50, usedUp: true)),
            Tool("Iron", Strike(4, 10)), Tool("Mixed", Strike(3, 10, 10)), Tool("Bronze", Strike(3, 10)), Tool("Axe", Strike(3, 10)),
            Tool("Secret", Strike(2, 10)) };
        bool Obtainable(ItemDrop d) => d.m_itemData.m_shared.m_name != "Secret";
        Assert.Equal("Axe", Rules.Weakest(items, FireImmune, 2, d => hits[d], Obtainable, out bool usedUp).m_itemData.m_shared.m_name);
        Assert.False(usedUp);
        // With no filter, the free tier-2 Secret beats every tier-3 tool.
        Assert.Equal("Secret", Rules.Weakest(items, FireImmune, 2, d => hits[d], null, out _).m_itemData.m_shared.m_name);
        // A used-up tool is still returned when nothing else qualifies, and the out flag reports
        // that.
        Assert.Equal("Bomb", Rules.Weakest(items.Skip(2).Take(1), FireImmune, 2, d => hits[d], null, out usedUp).m_itemData.m_shared.m_name);
        Assert.True(usedUp);
    }

    [Fact]
    public void BestTool_FirstThatBreaks_ElseHighestTierThatHits_LockedToolsSkipOldOnes()
    {
        var inventory = new Inventory();
        var hits = new Dictionary<ItemDrop.ItemData, List<Hit>>();
        ItemDrop.ItemData Carry(int worldLevel, params Hit[] strikes)
        {
            var data = new ItemDrop.ItemData { m_worldLevel = worldLevel };
            hits[data] = strikes.ToList();
            inventory.GetAllItems().Add(data);
            return data;
        }
        // The first item's tier-9 strike is fire only, and its real strike is tier 1. The second
        // item is tier 2. At required tier 3, old (tier 5) is the first that breaks.
        Carry(0, Strike(9, 0, 50), Strike(1, 10));
        Carry(0, Strike(2, 10));
        var old = Carry(0, Strike(5, 10));
        var fresh = Carry(1, Strike(4, 10));
        Assert.Same(old, Rules.BestTool(inventory, FireImmune, 3, d => hits[d], false, 1, out bool works));
        Assert.True(works);
        // With locking on and level 1, old's world level 0 excludes it, so fresh is chosen.
        Assert.Same(fresh, Rules.BestTool(inventory, FireImmune, 3, d => hits[d], true, 1, out works));
        // At tier 6 nothing breaks. old is returned as the highest tier that hits, with works
        // false, because the fire-only tier 9 does not count.
        Assert.Same(old, Rules.BestTool(inventory, FireImmune, 6, d => hits[d], false, 1, out works));
        Assert.False(works);
    }

    [Fact]
    public void HitsOf_CountsHeldStrikes_AndProjectileBlasts()
    {
        var armor = Item("Helmet", 5, ItemDrop.ItemData.ItemType.Helmet).m_itemData;
        // Armor yields no hits.
        Assert.Empty(Catalog.HitsOf(armor));
        var bomb = Item("Bomb", 1, ItemDrop.ItemData.ItemType.Material).m_itemData;
        var projectile = new GameObject("bomb_projectile");
        var spawned = new GameObject("bomb_explosion");
        projectile.AddComponent<Projectile>().m_spawnOnHit = spawned;
        var blast = spawned.AddComponent<Aoe>();
        blast.m_useAttackSettings = false;
        blast.m_toolTier = 4;
        bomb.m_shared.m_attack.m_attackProjectile = projectile;
        bomb.m_shared.m_attack.m_consumeItem = true;
        // The held strike uses the item's tier 1. The projectile's spawned Aoe, set not to use
        // attack settings, adds its own tier 4. Both are used up because the attack consumes the
        // item.
        Assert.Equal("1 True,4 True", string.Join(",", Catalog.HitsOf(bomb).Select(h => h.Tier + " " + h.UsedUp)));
    }

    private class RuneGate : MonoBehaviour
    {
        public ItemDrop m_runeItem, m_dropItem;
        public ItemDrop[] m_runes;
        public int m_runeAmount = 2, m_maxRunes = 9;
    }

    private class Chest : MonoBehaviour
    {
        public ItemDrop m_fuelItem, m_lootItem;
        public int m_count = 4;
    }

    private class Pile : MonoBehaviour
    {
        public ItemDrop m_keyItem, m_ammoItem, m_fuelItem, m_baitItem;
    }

    [Fact]
    public void ModFields_ReadsTakenItemsAndTheirCounts_ByName()
    {
        ItemDrop rune = Item("Rune");
        var gate = Make<RuneGate>();
        gate.m_runeItem = gate.m_dropItem = rune;
        gate.m_runes = new[] { Item("Red"), Item("Blue") };
        // Only the rune fields become needs: m_runeItem is paired with m_runeAmount, and the array
        // gives one of each element. m_dropItem and m_maxRunes are not read.
        Assert.Equal(new[] { "m_runeItem x m_runeAmount", "m_runes[]" }, Rules.PlanText(typeof(RuneGate)));
        Assert.Equal(new[] { "Rune×2", "Red×1,Blue×1" }, Rules.ModFields(gate).Select(Items));
        // Source names the declaring type and the field.
        Assert.Equal("RuneGate.m_runeItem", Rules.ModFields(gate)[0].Source);

        var chest = Make<Chest>();
        chest.m_fuelItem = chest.m_lootItem = rune;
        // Only one of the two item fields becomes a need, with m_count giving 4.
        Assert.Equal(new[] { "Rune×4" }, Rules.ModFields(chest).Select(Items));

        var pile = Make<Pile>();
        pile.m_keyItem = pile.m_ammoItem = pile.m_fuelItem = pile.m_baitItem = rune;
        // One of the four item fields is left out.
        Assert.Equal(3, Rules.ModFields(pile).Count);
    }

    [Fact]
    public void Words_SplitsFieldNames()
    {
        // Splitting drops the m_ prefix and digits, lowercases the words, and keeps a capital run
        // such as HD as one word.
        Assert.Equal(new[] { "middle", "serpent", "mark" }, Rules.Words("m_middleSerpentMark"));
        Assert.Equal(new[] { "hd", "footwear" }, Rules.Words("HDFootwear"));
        Assert.Equal(new[] { "fuel", "amount" }, Rules.Words("fuel2Amount"));
    }

    [Fact]
    public void Format_UsesOnlyWordsThatWordsHas()
    {
        // Word looks up the English text and fills $1 and $2, throwing on any key Words.Texts
        // lacks. Have reports 1 only for B, and MaxItems 1 shows one item per list.
        var look = new Rules.Look {
            Word = (key, args) => Requisite.Words.Texts.Single(t => t.key == key).en.Replace("$1", args?[0]).Replace("$2", args?.ElementAtOrDefault(1)),
            Item = name => name, Icon = _ => "", Have = name => name == "B" ? 1 : 0, MaxItems = 1 };
        // Builds an Ask of the given kind with each name needed once.
        Ask Any(Kind kind, params string[] names) { var a = new Ask { Kind = kind }; a.Items.AddRange(names.Select(n => new Need { Name = n, Amount = 1 })); return a; }
        var stands = Any(Kind.Offering);
        stands.Placed = 1; stands.Total = 2;
        var used = Any(Kind.Tool, "Bomb");
        used.UsedUp = true;
        var asks = new List<Ask> { Any(Kind.Stand, "A", "B"), Any(Kind.Saddle, "S"), Any(Kind.Saddle, "S", "T"), stands,
            Any(Kind.Tool, "Pick"), used, new Ask { Kind = Kind.Tool, HasTool = true, Best = "Axe", Items = { new Need { Name = "Pick" } } } };
        // B, which the player has, is listed ahead of A, and the rest collapse into "... and 1
        // more". One saddle reads "To ride:" while two read "To ride, one of:". Placed and Total
        // print as 1/2. A used-up tool reads "Mined with:", and HasTool shows the best tool
        // carried.
        Assert.Equal("Requires one of:\nB ×1 (you have 1)\n... and 1 more\nTo ride: S ×1 (you have 0)\n" +
                     "To ride, one of:\nS ×1 (you have 0)\n... and 1 more\nOn the stands: 1/2\n" +
                     "Requires a tool: Pick or better (you have none)\nMined with: Bomb (you have 0)\n" +
                     "Requires a tool: Pick or better (yours: Axe)", Rules.Format(asks, look));
    }
}
