// The host's part, and no more. As the mod loader, it adds the plug-in to a GameObject, whose
// Awake then binds the settings and patches the game. As the game, it makes a few items with
// recipes, a player with an inventory, the Hud, and one object of each kind that Requisite reads,
// and hovers them one frame at a time. The tests reuse it.
using System.Collections.Generic;
using UnityEngine;

public sealed class World
{
    public readonly Player Player;
    public readonly Hud Hud;
    public readonly Dictionary<string, ItemDrop> Items = new Dictionary<string, ItemDrop>();
    // What the example hovers, in order.
    public readonly List<GameObject> Hovered = new List<GameObject>();
    /// <summary>
    /// These six names serve twice: as Trophy items, and as the Sacrificial stone's supported
    /// items.
    /// </summary>
    private static readonly string[] Trophies = { "Eikthyr trophy", "Elder trophy", "Bonemass trophy", "Moder trophy", "Yagluth trophy", "Queen trophy" };
    /// <summary>
    /// Each field holds the object that gets hovered. For Generator and Tree that is a child
    /// object, not the object with the game component.
    /// </summary>
    public readonly GameObject Altar, StandAltar, Stand, Door, Turret, Generator, Lox, Rock, Tree, Shrine;

    public World()
    {
        // This is added first, so its Awake runs before ObjectDB, ZNetScene and the Hud exist.
        new GameObject("BepInEx_Manager").AddComponent<Requisite.Plugin>();

        // The Awake of ObjectDB and of ZNetScene sets their static instance as soon as each is
        // added.
        var db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        new GameObject("ZNetScene").AddComponent<ZNetScene>();
        Hud = new GameObject("Hud").AddComponent<Hud>();
        // Hover reads its result back from this text field.
        Hud.m_hoverName = Hud.gameObject.AddComponent<TMPro.TMP_Text>();

        // Materials and trophies have tier 0 and no damage, so they get no recipe below.
        foreach (string name in new[] { "Deer trophy", "Dragon egg", "Swamp key", "Wood bolt", "Bone bolt", "Iron bolt",
                                        "Bone fragments", "Lox saddle", "Black core" })
            Item(name, ItemDrop.ItemData.ItemType.Material, 0, default);
        foreach (string name in Trophies)
            Item(name, ItemDrop.ItemData.ItemType.Trophy, 0, default);
        // Pickaxes run from tier 1 to 3. The axes are one-handed weapons that deal chop damage.
        Item("Antler pickaxe", ItemDrop.ItemData.ItemType.Tool, 1, new HitData.DamageTypes { m_pickaxe = 20 });
        Item("Bronze pickaxe", ItemDrop.ItemData.ItemType.Tool, 2, new HitData.DamageTypes { m_pickaxe = 30 });
        Item("Iron pickaxe", ItemDrop.ItemData.ItemType.Tool, 3, new HitData.DamageTypes { m_pickaxe = 40 });
        Item("Stone axe", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1, new HitData.DamageTypes { m_chop = 20 });
        Item("Bronze axe", ItemDrop.ItemData.ItemType.OneHandedWeapon, 2, new HitData.DamageTypes { m_chop = 30 });
        // Every item is registered, but only the five tools with tier > 0 get a Recipe.
        foreach (var item in Items.Values)
        {
            db.m_items.Add(item.gameObject);
            if (item.m_itemData.m_shared.m_toolTier > 0) db.m_recipes.Add(new Recipe { m_item = item });
        }

        Player = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer = Player;
        // The player starts with one Deer trophy against the altar's two, and one Bonemass trophy.
        // The Antler pickaxe and Stone axe are both tier 1, below the tier 2 rock and tree.
        foreach (string name in new[] { "Deer trophy", "Bonemass trophy", "Antler pickaxe", "Stone axe" }) Give(name, 1);

        // Pieces are spaced 100 apart along x. The egg stands at x = 103 to 105 lie 3 to 5 from
        // the Ancient altar, within its range of 10. The Sacrificial stone at x = 200 is 100 away.
        var bowl = Piece<OfferingBowl>("Mystical altar", 0);
        bowl.m_bossItem = Items["Deer trophy"];
        bowl.m_bossItems = 2;
        Altar = bowl.gameObject;

        var standBowl = Piece<OfferingBowl>("Ancient altar", 100);
        standBowl.m_useItemStands = true;
        standBowl.m_itemStandPrefix = "itemstand";
        standBowl.m_itemstandMaxRange = 10;
        StandAltar = standBowl.gameObject;
        // The egg stands are kept out of Hovered, and their names begin with the altar's prefix.
        // Only stand 0 gets an egg, so 1 of 3 stands is filled.
        for (int i = 0; i < 3; i++)
        {
            var egg = Piece<ItemStand>("itemstand_egg" + i, 103 + i, false);
            egg.m_supportedItems.Add(Items["Dragon egg"]);
            if (i == 0) egg.UseItem(Items["Dragon egg"].m_itemData);
        }

        var stand = Piece<ItemStand>("Sacrificial stone", 200);
        foreach (string name in Trophies)
            stand.m_supportedItems.Add(Items[name]);
        // Queen trophy is both supported and unsupported. ItemStand.UseItem checks the unsupported
        // list first, so it refuses Queen trophy.
        stand.m_unsupportedItems.Add(Items["Queen trophy"]);
        Stand = stand.gameObject;

        // This is built by hand because ZNetView must exist before Door is added. Door's Awake
        // runs inside AddComponent and looks the ZNetView up there.
        var door = new GameObject("Crypt door");
        door.AddComponent<ZNetView>();
        door.AddComponent<Door>().m_keyItem = Items["Swamp key"];
        Door = Listed(door);

        var turret = Piece<Turret>("Ballista", 300);
        foreach (string name in new[] { "Wood bolt", "Bone bolt", "Iron bolt" })
            turret.m_allowedAmmo.Add(new Turret.AmmoType { m_ammo = Items[name] });
        Turret = turret.gameObject;

        // The order matters: the child gets its parent and its Switch before ShieldGenerator is
        // added. The generator's Awake wires only the switches it finds below it at that moment.
        var generator = new GameObject("Shield generator");
        Generator = Listed(new GameObject("Add fuel"));
        Generator.transform.parent = generator.transform;
        Generator.AddComponent<Switch>();
        generator.AddComponent<ShieldGenerator>().m_fuelItems.Add(Items["Bone fragments"]);

        Lox = Listed(new GameObject("Lox"));
        Lox.AddComponent<Character>();
        var tame = Lox.AddComponent<Tameable>();
        tame.m_saddle = new GameObject("Saddle");
        tame.m_saddleItem = Items["Lox saddle"];
        // The Lox is tamed and has a saddle object, so UseItem will take the Lox saddle item.
        tame.Tame();

        // Minimum tier 2 and pickaxe-only damage: the Bronze pickaxe (tier 2) is the weakest tool
        // that meets it.
        var rock = Piece<MineRock>("Copper deposit", 400);
        rock.m_minToolTier = 2;
        rock.m_damageModifiers = Open(pickaxe: true);
        Rock = rock.gameObject;

        // TreeBase sits on the unlisted parent. The hovered trunk carries no component at all.
        var tree = new GameObject("Birch").AddComponent<TreeBase>();
        tree.m_minToolTier = 2;
        tree.m_damageModifiers = Open(pickaxe: false);
        Tree = Listed(new GameObject("Birch trunk"));
        Tree.transform.parent = tree.transform;

        var shrine = Piece<RuneShrine>("Rune shrine", 500);
        shrine.m_runeItem = Items["Black core"];
        shrine.m_runeAmount = 3;
        Shrine = shrine.gameObject;
    }

    // One frame: the player looks at the object, time moves on, and the Hud shows the hover text.
    public string Hover(GameObject go, float seconds)
    {
        // The hover target and the clock are set before UpdateCrosshair runs. With seconds = 0,
        // time does not move.
        Player.m_hovering = go;
        Time.unscaledTime += seconds;
        Hud.UpdateCrosshair(Player, 0f);
        return Hud.m_hoverName.text;
    }

    public string Hover(GameObject go) => Hover(go, 1f);

    public void Give(string name, int stack)
    {
        // Each call appends a separate stack that shares the prefab's SharedData object.
        // CountItems sums every stack whose name matches.
        Player.GetInventory().GetAllItems().Add(new ItemDrop.ItemData { m_shared = Items[name].m_itemData.m_shared, m_stack = stack });
    }

    private void Item(string name, ItemDrop.ItemData.ItemType type, int tier, HitData.DamageTypes damages)
    {
        // The object name drops the spaces, so "Bone bolt" becomes "Bonebolt". m_name and the
        // Items key keep the spaces, and Turret.GetAmmoType reports the object name.
        var drop = new GameObject(name.Replace(" ", "")).AddComponent<ItemDrop>();
        var shared = drop.m_itemData.m_shared;
        shared.m_name = name;
        shared.m_itemType = type;
        shared.m_toolTier = tier;
        shared.m_damages = damages;
        // One 64×64 icon that covers the whole texture.
        shared.m_icons = new[] { Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)) };
        // A repeated name would overwrite the earlier entry.
        Items[name] = drop;
    }

    /// <summary>
    /// The name and position are set before AddComponent, so the component's Awake already sees
    /// them.
    /// </summary>
    private T Piece<T>(string name, float x, bool hovered = true) where T : Component, new()
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, 0, 0);
        if (hovered) Listed(go);
        return go.AddComponent<T>();
    }

    private GameObject Listed(GameObject go) { Hovered.Add(go); return go; }

    // Immune to all but pickaxe damage, or to all but chop damage.
    private static HitData.DamageModifiers Open(bool pickaxe)
    {
        var i = HitData.DamageModifier.Immune;
        var n = HitData.DamageModifier.Normal;
        return new HitData.DamageModifiers { m_blunt = i, m_slash = i, m_pierce = i, m_fire = i, m_frost = i, m_lightning = i,
            m_poison = i, m_spirit = i, m_chop = pickaxe ? i : n, m_pickaxe = pickaxe ? n : i };
    }
}

// Another mod's component: Requisite reads its item field and the count beside it by their names.
public sealed class RuneShrine : MonoBehaviour, Hoverable
{
    public ItemDrop m_runeItem;
    public int m_runeAmount;

    /// <summary>
    /// The hover text is only the name, so anything the plug-in adds follows "Rune shrine".
    /// </summary>
    public string GetHoverText() => gameObject.name;
}
