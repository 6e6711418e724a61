// Stand-in for the game's items and their database: item drops and their shared data, attacks,
// area effects and projectiles, damage types and modifiers, the inventory, recipes, the prefab
// scene and traders. Plain data, as the game's prefabs hold it; the host's part fills it in.
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_worldLevel;

        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Legs,
            Trophy, TwoHandedWeapon, Torch, Tool, TwoHandedWeaponLeft
        }

        public class SharedData
        {
            public string m_name = "";
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType = ItemType.Material;
            public int m_toolTier;
            public HitData.DamageTypes m_damages;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
        }
    }
}

public class Attack
{
    public GameObject m_attackProjectile;
    public bool m_consumeItem;
}

public class Aoe : MonoBehaviour
{
    public bool m_hitProps = true;
    public bool m_useAttackSettings = true;
    public int m_toolTier;
    public HitData.DamageTypes m_damage;
}

public class Projectile : MonoBehaviour
{
    public GameObject m_spawnOnHit;
    public List<GameObject> m_randomSpawnOnHit = new List<GameObject>();
}

public class HitData
{
    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak }

    public struct DamageModifiers
    {
        public DamageModifier m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
    }

    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost +
                                         m_lightning + m_poison + m_spirit;
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => items;

    public int CountItems(string name)
    {
        int count = 0;
        foreach (var item in items)
            if (item.m_shared.m_name == name) count += item.m_stack;
        return count;
    }
}

public class Recipe : ScriptableObject
{
    public bool m_enabled = true;
    public ItemDrop m_item;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() { instance = this; }

    public GameObject GetItemPrefab(string name) => m_items.Find(go => go != null && go.name == name);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() { instance = this; }
}

public class Trader : MonoBehaviour
{
    public List<TradeItem> m_items = new List<TradeItem>();

    public class TradeItem
    {
        public ItemDrop m_prefab;
    }
}
