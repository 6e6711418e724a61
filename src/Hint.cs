/*
 * Adds requirement lines to in-game hover text. Extend appends them to an object's own hover text,
 * and Bare builds a tool line for hovered objects that have none. Both paths recompute at most
 * once per Refresh seconds for the same target, or sooner when the target changes or Version is
 * bumped. Between recomputations they return cached strings. Each recomputation clears the shared
 * asks list, fills it through Collect, Owners, ModComponents or Tool, and formats it with
 * Rules.Format and a Look built for the player. Stands keeps a list of item stands for altars, and
 * Catalog caches the weakest usable tool per damage profile and tier.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Requisite
{
    // Lines about what a hovered object requires, appended to its hover text.
    public static class Hint
    {
        /// <summary>
        /// Seconds a result is reused for the same target: hovering at t=10.0 recomputes, and the
        /// next recomputation for that target comes at 10.25 or later.
        /// </summary>
        private const float Refresh = 0.25f;

        // Bumped on a settings change.
        internal static int Version = 0;
        /// <summary>
        /// Both start at -1 so the first call never matches Version and always computes.
        /// </summary>
        private static int hoverVersion = -1, bareVersion = -1;

        /// <summary>
        /// Hover cache: lastHover is compared by reference, suffix holds the formatted lines, and
        /// lastIn/lastOut memoise the last input text and its extended form.
        /// </summary>
        private static object lastHover;
        private static float nextHover;
        private static string suffix;
        private static string lastIn, lastOut;

        /// <summary>
        /// asks is shared by the hover and bare paths; each path clears it before filling, so they
        /// never mix.
        /// </summary>
        private static GameObject lastBare;
        private static float nextBare;
        private static string bareText = "";
        private static readonly List<Ask> asks = new List<Ask>();

        // Reused component buckets.
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        /// <summary>
        /// Deduplicates components reached through a switch's callbacks within one Owners call.
        /// </summary>
        private static readonly HashSet<object> owners = new HashSet<object>();
        private static readonly List<ItemStand> stands = new List<ItemStand>();
        private static readonly List<bool> filled = new List<bool>();
        /// <summary>
        /// Per-type answers of IsModType, so the assembly walk runs once per type.
        /// </summary>
        private static readonly Dictionary<Type, bool> modTypes = new Dictionary<Type, bool>();

        // Types already logged.
        private static readonly HashSet<Type> logged = new HashSet<Type>();

        // A non-game assembly means another mod's.
        private static readonly Assembly game = typeof(Player).Assembly;
        /// <summary>
        /// One Look instance, reconfigured by every Look call rather than recreated.
        /// </summary>
        private static readonly Rules.Look look = new Rules.Look();

        /// <summary>
        /// Returns text unchanged when it is empty, when the plugin is disabled, when there are no
        /// lines, or when anything throws. On a throw, suffix is cleared and the hover text shows
        /// without additions until the next recomputation.
        /// </summary>
        public static string Extend(Hoverable hoverable, string text)
        {
            if (string.IsNullOrEmpty(text) || !Plugin.Enabled.Value) return text;
            try
            {
                float now = Time.unscaledTime;
                // Recomputes on a new hoverable, an elapsed refresh, or a settings change.
                if (hoverable != lastHover || now >= nextHover || hoverVersion != Version)
                {
                    lastHover = hoverable;
                    nextHover = now + Refresh;
                    hoverVersion = Version;
                    string fresh = Lines(hoverable as Component);
                    // lastIn is reset only when the lines changed, which forces lastOut to be
                    // rebuilt; otherwise the cached concatenation stays valid.
                    if (fresh != suffix) { suffix = fresh; lastIn = null; }
                }
                if (string.IsNullOrEmpty(suffix)) return text;
                // For example, text "Door" with suffix "Needs key" gives "Door\nNeeds key", and
                // the same string object is returned while the text stays "Door".
                if (lastIn == null || !string.Equals(text, lastIn, StringComparison.Ordinal))
                {
                    lastIn = text;
                    lastOut = text + "\n" + suffix;
                }
                return lastOut;
            }
            catch (Exception e) { Failed(e); suffix = null; return text; }
        }

        // The tool line for a hovered object that has no hover text of its own.
        public static string Bare(Player player)
        {
            // Returns an empty string, never null, in every no-line case.
            if (!Plugin.Enabled.Value || Plugin.Tools.Value == ToolHint.Off) return "";
            try
            {
                // No tool line while the text viewer is open.
                if (TextViewer.instance != null && TextViewer.instance.IsVisible()) return "";
                var go = player != null ? player.GetHoverObject() : null;
                // Forgetting lastBare makes a later hover of the same object recompute at once
                // instead of waiting out the refresh.
                if (go == null) { lastBare = null; return ""; }
                Words.Ensure();
                float now = Time.unscaledTime;
                if (go != lastBare || now >= nextBare || bareVersion != Version)
                {
                    lastBare = go;
                    nextBare = now + Refresh;
                    bareVersion = Version;
                    asks.Clear();
                    BareTool(go, player);
                    // Format may return null, which is turned into an empty string.
                    bareText = asks.Count > 0 ? (Rules.Format(asks, Look(player)) ?? "") : "";
                }
                return bareText;
            }
            catch (Exception e) { Failed(e); return ""; }
        }

        // A failing source must not break the tooltip; the first few failures are logged.
        private static void Failed(Exception e)
        {
            // The counter rises on every failure, but only the first five (errors 0 to 4) are
            // logged.
            if (errors++ < 5) Plugin.Warn("hover lines: " + e);
        }
        private static int errors;

        /// <summary>
        /// Returns null when there is no component or local player, or when no rule produced an
        /// ask. Built-in rules run first, then other mods' components when enabled.
        /// </summary>
        private static string Lines(Component c)
        {
            var player = Player.m_localPlayer;
            if (c == null || player == null) return null;
            Words.Ensure();
            asks.Clear();
            Collect(c, player);
            if (Plugin.OtherMods.Value) ModComponents(c);
            return asks.Count > 0 ? Rules.Format(asks, Look(player)) : null;
        }

        private static void Add(Ask ask) { if (ask != null) asks.Add(ask); }

        /// <summary>
        /// Picks the first matching component type in a fixed order, and each branch returns, so a
        /// component gets at most one built-in rule. Every branch is gated by its own setting.
        /// </summary>
        private static void Collect(Component c, Player player)
        {
            var altar = c as OfferingBowl;
            if (altar != null)
            {
                if (!Plugin.Altars.Value) return;
                // Stands.Near fills the reused stands and filled lists in parallel: filled[i]
                // tells whether stands[i] holds an item.
                if (altar.m_useItemStands)
                {
                    Stands.Near(altar, stands, filled);
                    Add(Rules.OfferingStands(altar, stands, filled));
                }
                else Add(Rules.Offering(altar));
                return;
            }
            var stand = c as ItemStand;
            if (stand != null)
            {
                if (!Plugin.Stands.Value) return;
                Add(Rules.Stand(stand, stand.HaveAttachment()));
                return;
            }
            var door = c as Door;
            if (door != null) { if (Plugin.Doors.Value) Add(Rules.Key(door, Closed(door))); return; }
            var turret = c as Turret;
            if (turret != null)
            {
                if (!Plugin.FuelAndAmmo.Value) return;
                int ammo = turret.GetAmmo();
                // The ammo name is looked up only when the turret holds ammo; otherwise null is
                // passed.
                Add(Rules.Ammo(turret, ammo, ammo > 0 ? SharedName(turret.GetAmmoType()) : null));
                return;
            }
            var sw = c as Switch;
            // A switch has no rule of its own; lines come from the components its callbacks lead
            // to.
            if (sw != null) { Owners(sw); return; }
            var character = c as Character;
            if (character != null)
            {
                if (!Plugin.Saddles.Value) return;
                // The Tameable is looked up on the character's own GameObject, and a character
                // without one gets no line.
                var tame = character.GetComponent<Tameable>();
                if (tame != null) Add(Rules.Saddle(tame, tame.IsTamed(), tame.HaveSaddle()));
                return;
            }
            var rock = c as MineRock;
            if (rock != null) { Tool(rock.m_minToolTier, rock.m_damageModifiers, player); return; }
            var rock5 = c as MineRock5;
            if (rock5 != null) Tool(rock5.m_minToolTier, rock5.m_damageModifiers, player);
        }

        /// <summary>
        /// True only with a valid network view whose stored state is 0 (also the default when the
        /// value is unset). A missing or invalid view counts as not closed.
        /// </summary>
        private static bool Closed(Door door)
        {
            return door.m_nview != null && door.m_nview.IsValid() &&
                   door.m_nview.GetZDO().GetInt(ZDOVars.s_state, 0) == 0;
        }

        /// <summary>
        /// Resolves a prefab name through ObjectDB to its ItemDrop. Returns null for an empty name
        /// or a missing database; a missing prefab passes null on to Rules.NameOf.
        /// </summary>
        private static string SharedName(string prefab)
        {
            if (string.IsNullOrEmpty(prefab) || ObjectDB.instance == null) return null;
            var go = ObjectDB.instance.GetItemPrefab(prefab);
            return Rules.NameOf(go != null ? go.GetComponent<ItemDrop>() : null);
        }

        // A switch's hover and use callbacks lead to the components that own it.
        private static void Owners(Switch button)
        {
            owners.Clear();
            Visit(button.m_onHover);
            Visit(button.m_onUse);
        }

        /// <summary>
        /// Walks every delegate of a multicast callback. Only component targets count, and
        /// owners.Add skips a component already seen, for example one bound to both hover and use.
        /// Shield generators get a fuel line; other targets count only when they are mod types and
        /// OtherMods is on.
        /// </summary>
        private static void Visit(Delegate callback)
        {
            if (callback == null) return;
            foreach (var d in callback.GetInvocationList())
            {
                var target = d.Target as Component;
                if (target == null || !owners.Add(target)) continue;
                var sg = target as ShieldGenerator;
                if (sg != null) { if (Plugin.FuelAndAmmo.Value) Add(Rules.Fuel(sg, sg.GetFuel())); }
                else if (Plugin.OtherMods.Value && IsModType(target.GetType())) AddMod(target);
            }
        }

        // The hovered component and its hoverable or interactable siblings, when they come from other mods.
        private static void ModComponents(Component c)
        {
            // The hovered component is checked whatever its interfaces. Siblings count only if
            // they are Hoverable or Interactable, and skipping b == c avoids adding it twice.
            if (IsModType(c.GetType())) AddMod(c);
            c.GetComponents(behaviours);
            foreach (var b in behaviours)
            {
                if (b == null || b == c) continue;
                if (!(b is Hoverable) && !(b is Interactable)) continue;
                if (IsModType(b.GetType())) AddMod(b);
            }
            // Clearing drops the component references until the next call.
            behaviours.Clear();
        }

        /// <summary>
        /// With debug logging on, each type's plan is logged once, then all asks read from the
        /// component's fields are appended.
        /// </summary>
        private static void AddMod(object component)
        {
            var type = component.GetType();
            if (Plugin.DebugLog.Value && logged.Add(type))
                Plugin.Log("mod object " + type.FullName + " (" + type.Assembly.GetName().Name + "): " +
                           string.Join(", ", Rules.PlanText(type)));
            foreach (var ask in Rules.ModFields(component)) asks.Add(ask);
        }

        // A mod's component: no ancestor in the game's assembly, and not itself from a game, Unity or system assembly.
        private static bool IsModType(Type type)
        {
            // Walks the type and its base types. Any ancestor in the game assembly makes it false,
            // and the name prefixes are tested on the type itself only. A mod class deriving from
            // MonoBehaviour passes, because its UnityEngine base is not name-checked. A class
            // deriving from a game type fails.
            if (modTypes.TryGetValue(type, out bool answer)) return answer;
            answer = true;
            for (Type t = type; t != null; t = t.BaseType)
            {
                var a = t.Assembly;
                if (a == game) { answer = false; break; }
                // Guards against a null assembly name before the prefix tests.
                var name = a.GetName().Name ?? "";
                if (t == type && ((name.StartsWith("assembly_", StringComparison.Ordinal) || name.StartsWith("Unity", StringComparison.Ordinal)) ||
                    name == "mscorlib" || name.StartsWith("System", StringComparison.Ordinal)))
                { answer = false; break; }
            }
            // This mod's own types are not read.
            if (answer && type.Assembly == typeof(Hint).Assembly) answer = false;
            // Both true and false answers are cached.
            modTypes[type] = answer;
            return answer;
        }

        // Objects that need a tool tier: trees, logs, rocks and destructibles.
        private static void BareTool(GameObject go, Player player)
        {
            // Searches up the parents and takes the first match in this order; logs and
            // destructibles supply m_damages where the others supply m_damageModifiers.
            var tree = go.GetComponentInParent<TreeBase>();
            if (tree != null) { Tool(tree.m_minToolTier, tree.m_damageModifiers, player); return; }
            var log = go.GetComponentInParent<TreeLog>();
            if (log != null) { Tool(log.m_minToolTier, log.m_damages, player); return; }
            var rock = go.GetComponentInParent<MineRock>();
            if (rock != null) { Tool(rock.m_minToolTier, rock.m_damageModifiers, player); return; }
            var rock5 = go.GetComponentInParent<MineRock5>();
            if (rock5 != null) { Tool(rock5.m_minToolTier, rock5.m_damageModifiers, player); return; }
            var d = go.GetComponentInParent<Destructible>();
            if (d != null) Tool(d.m_minToolTier, d.m_damages, player);
        }

        /// <summary>
        /// Skips objects with tier 0 or below. No line appears when no obtainable item can break
        /// the object. Otherwise the best owned tool is chosen, honouring the locked-tools global
        /// key and the world level, and the last argument tells whether the setting is Always.
        /// </summary>
        private static void Tool(int minTier, HitData.DamageModifiers mods, Player player)
        {
            if (Plugin.Tools.Value == ToolHint.Off || minTier <= 0) return;
            var weakest = Catalog.Weakest(mods, minTier, out var usedUp);
            if (weakest == null) return;
            bool lockedTools = ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.WorldLevelLockedTools);
            var owned = Rules.BestTool(player.GetInventory(), mods, minTier, Catalog.HitsOf, lockedTools,
                                       Game.m_worldLevel, out var usedOwned);
            Add(Rules.Tool(minTier, weakest, usedUp, owned, usedOwned, Plugin.Tools.Value == ToolHint.Always));
        }

        /// <summary>
        /// Rebinds the delegates on each call so they capture the current player's inventory. Have
        /// is null when ShowHave is off or there is no inventory. Word keys are localized with a
        /// "$" prefix, with or without arguments.
        /// </summary>
        private static Rules.Look Look(Player player)
        {
            var inventory = player.GetInventory();
            look.Word = (key, words) => words == null || words.Length == 0
                                            ? Localization.instance.Localize("$" + key)
                                            : Localization.instance.Localize("$" + key, words);
            look.Item = name => Localization.instance.Localize(name);
            look.Icon = Icons.Tag;
            look.Have = Plugin.ShowHave.Value && inventory != null
                            ? name => inventory.CountItems(name)
                            : null;
            look.MaxItems = Plugin.MaxItems.Value;
            return look;
        }
    }

    // The game keeps no item stand index.
    // A dead object is dropped by swap-remove.
    internal static class Stands
    {
        /// <summary>
        /// Registry filled through Add. Destroyed stands are removed lazily, only while Near scans.
        /// </summary>
        private static readonly List<ItemStand> all = new List<ItemStand>();

        internal static void Add(ItemStand stand) { if (stand != null) all.Add(stand); }

        internal static void Near(OfferingBowl bowl, List<ItemStand> stands, List<bool> filled)
        {
            stands.Clear();
            filled.Clear();
            var at = bowl.transform.position;
            float range = bowl.m_itemstandMaxRange;
            string prefix = bowl.m_itemStandPrefix ?? "";
            // Scanning backwards keeps swap-remove correct: the element moved into slot i was
            // already checked. For example, with [A,B,null,D], D is checked at i=3; at i=2 the
            // null becomes D and the list is [A,B,D]; then i=1. Order is not preserved.
            for (int i = all.Count - 1; i >= 0; i--)
            {
                var stand = all[i];
                if (stand == null) { all[i] = all[all.Count - 1]; all.RemoveAt(all.Count - 1); continue; }
                // Inactive stands stay registered but are not reported.
                if (!stand.gameObject.activeInHierarchy) continue;
                if (Vector3.Distance(at, stand.transform.position) > range) continue;
                if (!Utils.CustomStartsWith(stand.gameObject.name, prefix)) continue;
                stands.Add(stand);
                filled.Add(stand.HaveAttachment());
            }
        }
    }

    // The weakest obtainable item that can break an object, cached per damage profile and tier.
    // Rescanned when the item database changes.
    internal static class Catalog
    {
        /// <summary>
        /// -1 forces a Load on the first call.
        /// </summary>
        private static int loadedItems = -1;
        private static ObjectDB db;

        /// <summary>
        /// Keyed by Key; a miss (null weapon) is cached too, so an unbreakable profile is not
        /// rescanned.
        /// </summary>
        private static readonly Dictionary<string, (ItemDrop weapon, bool usedUp)> weakest =
            new Dictionary<string, (ItemDrop, bool)>();

        private static readonly List<ItemDrop> items = new List<ItemDrop>();

        internal static ItemDrop Weakest(HitData.DamageModifiers mods, int tier, out bool usedUp)
        {
            usedUp = false;
            var current = ObjectDB.instance;
            if (current == null) return null;
            // Reloads when ObjectDB is a different instance or its item count changed, which also
            // empties the cache.
            if (current != db || current.m_items.Count != loadedItems) Load(current);

            // Objects with the same tier and modifiers share one cached answer.
            string key = Key(mods, tier);
            if (!weakest.TryGetValue(key, out var answer))
            {
                // Only items whose name is in obtainable are candidates; the hit function includes
                // projectile area effects.
                answer.weapon = Rules.Weakest(items, mods, tier, d => HitsOf(d.m_itemData),
                                              d => obtainable.Contains(Rules.NameOf(d)), out answer.usedUp);
                weakest[key] = answer;
                Plugin.Debug($"tool for tier {tier} ({key}): " +
                             (answer.weapon != null ? answer.weapon.m_itemData.m_shared.m_name +
                              (answer.usedUp ? ", used up" : "") : "nothing the player can get"));
            }
            usedUp = answer.usedUp;
            return answer.weapon;
        }

        private static string Key(HitData.DamageModifiers m, int tier)
        {
            // Example: tier 2 gives "2:" followed by the ten modifiers as integers, in this fixed
            // order.
            return $"{tier}:{(int)m.m_blunt},{(int)m.m_slash},{(int)m.m_pierce},{(int)m.m_chop},{(int)m.m_pickaxe}," +
                   $"{(int)m.m_fire},{(int)m.m_frost},{(int)m.m_lightning},{(int)m.m_poison},{(int)m.m_spirit}";
        }

        /// <summary>
        /// blasts caches the area effects per projectile prefab; found and seen are scratch sets
        /// for one Walk.
        /// </summary>
        private static readonly Dictionary<GameObject, Aoe[]> blasts = new Dictionary<GameObject, Aoe[]>();
        private static readonly List<Aoe> found = new List<Aoe>();
        private static readonly HashSet<GameObject> seen = new HashSet<GameObject>();

        // The hits an item deals: its own and those of its projectiles' area effects.
        internal static List<Hit> HitsOf(ItemDrop.ItemData item)
        {
            // Returns a new list on every call; it is empty for a null item or shared data.
            var hits = new List<Hit>();
            var s = item?.m_shared;
            if (s == null) return hits;

            // Primary and secondary attack projectiles; OwnHit is told whether either exists.
            var own = s.m_attack?.m_attackProjectile;
            var alt = s.m_secondaryAttack?.m_attackProjectile;

            // The AoE of a thrown weapon is on the projectile.
            Rules.OwnHit(s, own != null || alt != null, hits);
            foreach (var aoe in BlastsOf(own)) Rules.AoeHit(aoe, s, hits);
            foreach (var aoe in BlastsOf(alt)) Rules.AoeHit(aoe, s, hits);
            return hits;
        }

        // Once per projectile: this runs per item per refresh.
        private static Aoe[] BlastsOf(GameObject projectile)
        {
            // No projectile yields a shared empty array; otherwise the walk runs once per
            // projectile and its result is stored.
            if (projectile == null) return Array.Empty<Aoe>();
            if (blasts.TryGetValue(projectile, out var cached)) return cached;
            found.Clear();
            seen.Clear();
            Walk(projectile, 0);
            cached = found.ToArray();
            blasts[projectile] = cached;
            return cached;
        }

        private static void Walk(GameObject go, int depth)
        {
            // The seen set stops cycles and the depth limit caps chains at four levels (0 to 3).
            // Inactive children are included.
            if (go == null || depth > 3 || !seen.Add(go)) return;
            foreach (var aoe in go.GetComponentsInChildren<Aoe>(true))
                if (aoe != null && !found.Contains(aoe)) found.Add(aoe);
            foreach (var projectile in go.GetComponentsInChildren<Projectile>(true))
            {
                if (projectile == null) continue;
                Walk(projectile.m_spawnOnHit, depth + 1);
                if (projectile.m_randomSpawnOnHit != null)
                    foreach (var r in projectile.m_randomSpawnOnHit) Walk(r, depth + 1);
            }
        }

        /// <summary>
        /// Rebuilds items and obtainable: items of enabled recipes plus whatever trader prefabs
        /// list. Trader items are added only when ZNetScene exists.
        /// </summary>
        private static void Load(ObjectDB current)
        {
            db = current;
            loadedItems = current.m_items.Count;
            weakest.Clear();
            items.Clear();
            obtainable.Clear();
            foreach (var go in current.m_items)
            {
                var d = go != null ? go.GetComponent<ItemDrop>() : null;
                if (d != null) items.Add(d);
            }
            foreach (var rec in current.m_recipes)
            {
                string name = rec != null && rec.m_enabled ? Rules.NameOf(rec.m_item) : null;
                if (name != null) obtainable.Add(name);
            }
            // Traders sell some weapons: they are reachable without a recipe.
            var scene = ZNetScene.instance;
            if (scene != null)
                foreach (var go in scene.m_prefabs)
                {
                    var trader = go != null ? go.GetComponent<Trader>() : null;
                    if (trader == null || trader.m_items == null) continue;
                    foreach (var t in trader.m_items)
                    {
                        string name = t != null ? Rules.NameOf(t.m_prefab) : null;
                        if (name != null) obtainable.Add(name);
                    }
                }
        }

        private static readonly HashSet<string> obtainable = new HashSet<string>();
    }
}
