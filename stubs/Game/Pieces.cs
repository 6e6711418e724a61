// Stand-in for the game's world objects: what the player hovers (altars, item stands, doors,
// turrets, switches, shield generators, rocks, trees, characters) and the network state a door
// reads. Each hovers with its object's name; what the game keeps in its network objects is kept
// here in plain fields, changed by the player's use of an item as in the game.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
}

public interface Interactable { }

public class Character : MonoBehaviour, Hoverable
{
    public virtual string GetHoverText() => gameObject.name;
}

public class Player : Character
{
    public static Player m_localPlayer;
    // What the player's crosshair is on; the game finds it by a ray, the host sets it.
    public GameObject m_hovering;
    private readonly Inventory m_inventory = new Inventory();

    public GameObject GetHoverObject() => m_hovering;
    public Inventory GetInventory() => m_inventory;
}

public class Tameable : MonoBehaviour
{
    public UnityEngine.Object m_saddle;
    public ItemDrop m_saddleItem;
    private bool tamed, saddled;

    public void Tame() { tamed = true; }
    public bool IsTamed() => tamed;
    public bool HaveSaddle() => saddled;

    public bool UseItem(ItemDrop.ItemData item)
    {
        if (!tamed || saddled || m_saddle == null || m_saddleItem == null ||
            item.m_shared.m_name != m_saddleItem.m_itemData.m_shared.m_name) return false;
        return saddled = true;
    }
}

public class OfferingBowl : MonoBehaviour, Hoverable, Interactable
{
    public bool m_useItemStands;
    public ItemDrop m_bossItem;
    public int m_bossItems = 1;
    public float m_itemstandMaxRange = 20f;
    public string m_itemStandPrefix = "";

    public string GetHoverText() => gameObject.name;
}

public class ItemStand : MonoBehaviour, Hoverable, Interactable
{
    public List<ItemDrop> m_supportedItems = new List<ItemDrop>();
    public List<ItemDrop> m_unsupportedItems = new List<ItemDrop>();
    private string attached;

    // The game sets a stand up here; Requisite patches it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { attached = null; }

    public string GetHoverText() => gameObject.name;
    public bool HaveAttachment() => attached != null;

    public bool UseItem(ItemDrop.ItemData item)
    {
        string name = item.m_shared.m_name;
        if (attached != null || m_unsupportedItems.Exists(d => d.m_itemData.m_shared.m_name == name) ||
            m_supportedItems.Count > 0 && !m_supportedItems.Exists(d => d.m_itemData.m_shared.m_name == name)) return false;
        attached = name;
        return true;
    }
}

public class ZDO
{
    private readonly Dictionary<int, int> ints = new Dictionary<int, int>();

    public int GetInt(int hash, int defaultValue = 0) => ints.TryGetValue(hash, out int value) ? value : defaultValue;
    public void Set(int hash, int value) { ints[hash] = value; }
}

public static class ZDOVars
{
    /// <summary>
    /// string.GetHashCode varies between runs on .NET Core, while the game hashes the name with a
    /// stable hash. Every use here reads this one field, so keys still match within a run.
    /// </summary>
    public static readonly int s_state = "state".GetHashCode();
}

public class ZNetView : MonoBehaviour
{
    private readonly ZDO zdo = new ZDO();

    /// <summary>
    /// This is always true here, as the ZDO is made with the view and never dropped. In the game it
    /// turns false once the view has no ZDO.
    /// </summary>
    public bool IsValid() => zdo != null;
    public ZDO GetZDO() => zdo;
}

public class Door : MonoBehaviour, Hoverable, Interactable
{
    public ZNetView m_nview;
    public ItemDrop m_keyItem;

    private void Awake() { m_nview = GetComponent<ZNetView>(); }

    public string GetHoverText() => gameObject.name;
}

public class Turret : MonoBehaviour, Hoverable, Interactable
{
    public bool m_targetEnemies = true;
    public int m_maxAmmo = 40;
    public List<AmmoType> m_allowedAmmo = new List<AmmoType>();
    private int ammo;
    private string ammoType = "";

    public class AmmoType
    {
        public ItemDrop m_ammo;
    }

    public string GetHoverText() => gameObject.name;
    public int GetAmmo() => ammo;
    // The loaded ammo's prefab name.
    public string GetAmmoType() => ammoType;

    public bool UseItem(ItemDrop.ItemData item)
    {
        var type = m_allowedAmmo.Find(a => a.m_ammo.m_itemData.m_shared.m_name == item.m_shared.m_name);
        if (type == null || ammo >= m_maxAmmo || ammo > 0 && ammoType != type.m_ammo.gameObject.name) return false;
        ammoType = type.m_ammo.gameObject.name;
        ammo++;
        return true;
    }
}

public class Switch : MonoBehaviour, Hoverable, Interactable
{
    public Func<string> m_onHover;
    public Func<bool> m_onUse;

    public string GetHoverText() => m_onHover != null ? m_onHover() : gameObject.name;
}

public class ShieldGenerator : MonoBehaviour
{
    public float m_maxFuel = 10f;
    public List<ItemDrop> m_fuelItems = new List<ItemDrop>();
    private float fuel;

    // The fuel switches below it report to it.
    private void Awake()
    {
        foreach (var button in gameObject.GetComponentsInChildren<Switch>(true))
        {
            button.m_onHover = OnHoverAddFuel;
            button.m_onUse = OnAddFuel;
        }
    }

    public float GetFuel() => fuel;

    private string OnHoverAddFuel() => $"{gameObject.name} ({fuel}/{m_maxFuel})";

    private bool OnAddFuel()
    {
        if (fuel > m_maxFuel - 1) return false;
        fuel++;
        return true;
    }
}

public class MineRock : MonoBehaviour, Hoverable
{
    public int m_minToolTier;
    public HitData.DamageModifiers m_damageModifiers;

    public string GetHoverText() => gameObject.name;
}

public class MineRock5 : MonoBehaviour, Hoverable
{
    public int m_minToolTier;
    public HitData.DamageModifiers m_damageModifiers;

    public string GetHoverText() => gameObject.name;
}

public class TreeBase : MonoBehaviour
{
    public int m_minToolTier;
    public HitData.DamageModifiers m_damageModifiers;
}

public class TreeLog : MonoBehaviour
{
    public int m_minToolTier;
    public HitData.DamageModifiers m_damages;
}

public class Destructible : MonoBehaviour
{
    public int m_minToolTier;
    public HitData.DamageModifiers m_damages;
}
