using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Requisite
{
    /// What an object asks for -- separated from how it asks it to be shown,
    /// so a standalone build works too and nothing here knows about the host's menu.
    internal static class Rules
    {
        /// No carpet of asks on one object. Three lines is what a tooltip can hold.
        private const int MaxAsksPerObject = 3;

        /// Unity destroyed objects still answer to C#'s null test; a stale one throws.
        internal static bool Live(UnityEngine.Object o)
        {
            // `is null` skips Unity's overloaded equality, so only a real null stops here. A
            // destroyed object gets past it, and Alive then reports it dead.
            return !(o is null) && Alive(o);
        }

        /// Unity's own liveness test, replaceable where no engine runs.
        internal static Func<UnityEngine.Object, bool> Alive = o => o;

        internal static string NameOf(ItemDrop item)
        {
            if (!Live(item)) return null;
            string n = item.m_itemData?.m_shared?.m_name;
            // An empty name counts as none, so such items drop out of every ask.
            return string.IsNullOrEmpty(n) ? null : n;
        }

        private static Ask One(Kind kind, ItemDrop item, int amount)
        {
            string name = NameOf(item);
            // An amount of zero or less gives no ask rather than a ×0 line.
            if (name == null || amount <= 0) return null;
            return new Ask { Kind = kind,
                             Items = { new Need { Item = item, Name = name, Amount = amount } } };
        }

        private static Ask AnyOf(Kind kind, IEnumerable items, int amount, IEnumerable except = null)
        {
            if (items == null || amount <= 0) return null;
            HashSet<string> excluded = null;
            if (except != null)
                foreach (object o in except)
                {
                    string n = NameOf(o as ItemDrop);
                    // The excluded set is made only once a named item is found to exclude.
                    if (n != null) (excluded ?? (excluded = new HashSet<string>())).Add(n);
                }
            Ask ask = new Ask { Kind = kind };
            HashSet<string> seen = new HashSet<string>();
            foreach (object o in items)
            {
                ItemDrop item = o as ItemDrop;
                string name = NameOf(item);
                if (name == null || (excluded != null && excluded.Contains(name))) continue;
                // Duplicates are judged by name, not by reference: the first item with a given
                // name keeps its place.
                if (seen.Add(name)) ask.Items.Add(new Need { Item = item, Name = name, Amount = amount });
            }
            return ask.Items.Count > 0 ? ask : null;
        }

        // ---------------------------------------------------------------- world

        /// A bowl without item stands asks for its boss item, as many as it wants.
        internal static Ask Offering(OfferingBowl bowl)
        {
            if (bowl is null || bowl.m_useItemStands) return null;
            // A bowl whose count is zero or negative still asks for one: m_bossItems 0 gives ×1.
            return One(Kind.Offering, bowl.m_bossItem, Math.Max(1, bowl.m_bossItems));
        }

        /// A bowl armed with item stands asks for what its empty stands accept,
        /// one per stand, and counts the stands already filled.
        internal static Ask OfferingStands(OfferingBowl bowl, IList<ItemStand> stands,
                                            IList<bool> filled)
        {
            if (bowl is null || !bowl.m_useItemStands || stands == null || stands.Count == 0) return null;
            int total = stands.Count;
            Ask ask = new Ask { Kind = Kind.Offering, Total = total, Placed = 0 };
            Dictionary<string, Need> owed = new Dictionary<string, Need>();
            for (int i = 0; i < total; i++)
            {
                // filled runs parallel to stands. A null or shorter list counts the missing
                // entries as empty.
                bool fed = filled != null && i < filled.Count && filled[i];
                if (fed) { ask.Placed++; continue; }
                // An empty stand asks for one of the first item it accepts.
                ItemDrop pick = FirstNamed(stands[i]?.m_supportedItems);
                string name = NameOf(pick);
                // An empty stand with no nameable item adds nothing to Items, so an ask can carry
                // only the stands count.
                if (name == null) continue;
                // Stands wanting the same first item share one line: three empty stands taking the
                // same item give one Need with Amount 3.
                if (owed.TryGetValue(name, out Need got)) got.Amount++;
                else { got = new Need { Item = pick, Name = name, Amount = 1 }; owed.Add(name, got); ask.Items.Add(got); }
            }
            // Every stand filled: the bowl asks for nothing more.
            return ask.Placed >= ask.Total ? null : ask;
        }

        /// The first item a stand admits that has a name: a stand accepting nothing
        /// nameable must not erase the others from the ask.
        private static ItemDrop FirstNamed(List<ItemDrop> items)
        {
            if (items != null) foreach (ItemDrop item in items)
                if (NameOf(item) != null) return item;
            return null;
        }

        internal static Ask Stand(ItemStand stand, bool filled)
        {
            if (stand is null || filled || stand.m_supportedItems == null ||
                stand.m_supportedItems.Count == 0) return null;
            return AnyOf(Kind.Stand, stand.m_supportedItems, 1, stand.m_unsupportedItems);
        }

        /// A closed door names the one key it will take.
        internal static Ask Key(Door door, bool closed)
        {
            // && binds tighter than ?:, so this reads (door present and closed) ? ask : null.
            return !(door is null) && closed ? One(Kind.Key, door.m_keyItem, 1) : null;
        }

        /// Fuel above max - 1 takes nothing: a unit from full is the last asking.
        internal static Ask Fuel(ShieldGenerator generator, float fuel)
        {
            // With m_maxFuel 10, fuel 9 still asks (9 is not above 9), while 9.5 does not.
            if (generator is null || fuel > generator.m_maxFuel - 1) return null;
            return AnyOf(Kind.Fuel, generator.m_fuelItems, 1);
        }

        /// Only what this turret would actually take: while it is loaded, that is
        /// only what is already in the breech -- a turret does not mix its ammo.
        internal static Ask Ammo(Turret turret, int ammo, string loadedName)
        {
            if (turret is null || !turret.m_targetEnemies ||
                ammo >= turret.m_maxAmmo || turret.m_allowedAmmo == null) return null;
            List<ItemDrop> wanted = new List<ItemDrop>();
            // An empty turret, or one whose loaded ammo is unknown, takes any allowed ammo. A
            // loaded one takes only ammo of the same name, and if none matches there is no ask.
            foreach (Turret.AmmoType a in turret.m_allowedAmmo)
                if (ammo <= 0 || loadedName == null ||
                    NameOf(a.m_ammo) == loadedName) wanted.Add(a.m_ammo);
            return AnyOf(Kind.Ammo, wanted, 1);
        }

        /// A tamed animal that can wear a saddle, but has none on, asks for one.
        internal static Ask Saddle(Tameable tameable, bool tamed, bool haveSaddle)
        {
            // The saddle object itself must be live, as well as the animal being tamed and
            // unsaddled.
            return (tameable is null || !tamed || haveSaddle || !Live(tameable.m_saddle))
                ? null : One(Kind.Saddle, tameable.m_saddleItem, 1);
        }

        // ---------------------------------------------------------------- tools

        /// Total damage this instrument does to a body: Damage is added on top of
        /// each typed share, negative values yield nothing.
        ///
        /// An immune or ignoring modifier yields nothing of that type.
        internal static float Taken(HitData.DamageModifiers mods, HitData.DamageTypes d)
        {
            // The plain m_damage share is added whatever the modifiers say. Typed shares count
            // only when positive and neither immune nor ignored: blunt 10 against immune blunt,
            // plus slash 5, gives 5.
            return Math.Max(0f, d.m_damage)
                + Typed(d.m_blunt, mods.m_blunt) + Typed(d.m_slash, mods.m_slash)
                + Typed(d.m_pierce, mods.m_pierce) + Typed(d.m_chop, mods.m_chop)
                + Typed(d.m_pickaxe, mods.m_pickaxe) + Typed(d.m_fire, mods.m_fire)
                + Typed(d.m_frost, mods.m_frost) + Typed(d.m_lightning, mods.m_lightning)
                + Typed(d.m_poison, mods.m_poison) + Typed(d.m_spirit, mods.m_spirit);
        }

        private static float Typed(float damage, HitData.DamageModifier m)
        {
            // Resistance and weakness leave the value unscaled. Callers only ask whether anything
            // gets through and what fraction of the total that is.
            return damage <= 0f || m == HitData.DamageModifier.Immune
                || m == HitData.DamageModifier.Ignore ? 0f : damage;
        }

        /// Only items a character comes to hold and swing: weapons, tools and torches.
        /// Armor, trophies and ammo add no strike, and counting them would credit
        /// stray values to whatever is in the pack.
        private static bool IsHeld(ItemDrop.ItemData.ItemType type)
        {
            return type == ItemDrop.ItemData.ItemType.OneHandedWeapon
                || type == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
                || type == ItemDrop.ItemData.ItemType.Tool
                || type == ItemDrop.ItemData.ItemType.Torch;
        }

        private static bool UsedUp(ItemDrop.ItemData.SharedData s)
        {
            return s?.m_attack != null && s.m_attack.m_consumeItem;
        }

        /// The held instrument's own strike -- counted only when it can strike at all:
        /// holding it, firing it, or an attack that consumes the item.
        internal static void OwnHit(ItemDrop.ItemData.SharedData s, bool fires,
                                     List<Hit> hits)
        {
            if (s == null) return;
            if (IsHeld(s.m_itemType) || fires || UsedUp(s))
                hits.Add(new Hit { Tier = s.m_toolTier, Damage = s.m_damages,
                                    UsedUp = UsedUp(s) });
        }

        /// A placed instrument's blast: the item's own strike when the area attack
        /// uses the attack settings, otherwise the area's own tier and damage.
        internal static void AoeHit(Aoe aoe, ItemDrop.ItemData.SharedData s, List<Hit> hits)
        {
            // An area that does not hit props gives no strike here.
            if (aoe is null || !aoe.m_hitProps || s == null) return;
            if (aoe.m_useAttackSettings)
                hits.Add(new Hit { Tier = s.m_toolTier, Damage = s.m_damages,
                                    UsedUp = UsedUp(s) });
            else
                hits.Add(new Hit { Tier = aoe.m_toolTier, Damage = aoe.m_damage,
                                    UsedUp = UsedUp(s) });
        }

        /// <summary>
        /// Tier and damage must come from the same hit. A high-tier hit that does nothing here,
        /// plus a low-tier hit that does something, does not break it.
        /// </summary>
        internal static bool Breaks(IList<Hit> hits, HitData.DamageModifiers mods, int minTier)
        {
            if (hits == null) return false;
            foreach (Hit h in hits)
                if (h.Tier >= minTier && Taken(mods, h.Damage) > 0f) return true;
            return false;
        }

        /// The best tier this metered strike can still work on, or -1.
        private static int TierOn(IList<Hit> hits, HitData.DamageModifiers mods)
        {
            // -1 means no hit gets through. Unlike in Breaks, minTier plays no part.
            int tier = -1;
            if (hits != null)
                foreach (Hit h in hits)
                    if (Taken(mods, h.Damage) > 0f && h.Tier > tier) tier = h.Tier;
            return tier;
        }

        /// Which of the pack's instruments breaks this demand -- the first that works,
        /// otherwise the one reaching the highest tier, so the ask is phrased in
        /// items and tiers.
        ///
        /// Pure: items and strikes are handed in, so the host's inventory,
        /// labels and tier words stay its business.
        internal static ItemDrop.ItemData BestTool(Inventory inventory,
                                                    HitData.DamageModifiers mods, int minTier,
                                                    Func<ItemDrop.ItemData, List<Hit>> hitsOf,
                                                    bool lockedTools, int worldLevel,
                                                    out bool works)
        {
            works = false;
            if (inventory == null || hitsOf == null) return null;
            ItemDrop.ItemData best = null;
            int bestTier = -1;
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                // With lockedTools, items made at a lower world level than the current one are
                // left out.
                if (item?.m_shared == null || (lockedTools && item.m_worldLevel < worldLevel)) continue;
                List<Hit> hits = hitsOf(item);
                // Inventory order decides: the first item that breaks it is returned at once, even
                // if a later one is weaker.
                if (Breaks(hits, mods, minTier)) { works = true; return item; }
                int tier = TierOn(hits, mods);
                // Strictly greater, so on equal tiers the earlier item stays. An item where
                // nothing gets through has tier -1 and never replaces the null start.
                if (tier > bestTier) { best = item; bestTier = tier; }
            }
            return best;
        }

        /// The weakest of what could break this: lowest tier that still yields
        /// anything, a consuming strike losing to one that costs nothing, ties by
        /// share of its damage taken, then by name.
        /// Unobtainable ones are excluded when asked: the ask must not promise an
        /// item the game will never hand out.
        internal static ItemDrop Weakest(IEnumerable<ItemDrop> items,
                                          HitData.DamageModifiers mods, int minTier,
                                          Func<ItemDrop, List<Hit>> hitsOf,
                                          Func<ItemDrop, bool> obtainable, out bool usedUp)
        {
            usedUp = false;
            if (items == null || hitsOf == null) return null;
            ItemDrop best = null;
            bool bestUsedUp = false;
            int bestTier = 0;
            float bestShare = 0f;
            foreach (ItemDrop item in items)
            {
                string name = NameOf(item);
                if (name == null || (obtainable != null && !obtainable(item))) continue;
                List<Hit> hits = hitsOf(item);
                if (hits == null) continue;
                // int.MaxValue marks an item none of whose hits reaches minTier with damage taken;
                // such items are skipped below.
                int tier = int.MaxValue;
                float share = 0f;
                bool consumes = false;
                foreach (Hit h in hits)
                {
                    float taken = Taken(mods, h.Damage);
                    if (h.Tier < minTier || taken <= 0f) continue;
                    // Within one item, keep the lowest qualifying tier, and at the same tier the
                    // hit with the larger share. Share is damage taken over total damage, with the
                    // total floored at 1: 20 taken of 40 is 0.5, and 0.5 taken of 0.5 is 0.5, not
                    // 1.
                    if (h.Tier > tier || (h.Tier == tier && taken / Math.Max(1f, h.Damage.GetTotalDamage()) <= share))
                        continue;
                    tier = h.Tier;
                    share = taken / Math.Max(1f, h.Damage.GetTotalDamage());
                    consumes = h.UsedUp;
                }
                if (tier == int.MaxValue) continue;
                // Cost outranks tier: a strike that costs nothing always beats one that consumes
                // the item, whatever their tiers. Between equals, the lower tier wins, then the
                // larger share (within 0.0001), then the ordinally smaller name.
                bool takeIt = best == null
                    || (consumes == bestUsedUp && (tier < bestTier || tier == bestTier
                        && (share > bestShare + 0.0001f || (Math.Abs(share - bestShare) <= 0.0001f
                            && string.CompareOrdinal(name, NameOf(best)) < 0))))
                    || (!consumes && bestUsedUp);
                if (takeIt) { best = item; bestUsedUp = consumes; bestTier = tier; bestShare = share; }
            }
            usedUp = bestUsedUp;
            return best;
        }

        internal static Ask Tool(int minTier, ItemDrop sample, bool usedUp,
                                  ItemDrop.ItemData best, bool bestWorks, bool always)
        {
            string name = NameOf(sample);
            // A tier of zero or less asks for nothing.
            if (minTier <= 0 || name == null) return null;
            // The player already carries something that works: say nothing unless asked to.
            if (bestWorks && !always) return null;
            return new Ask { Kind = Kind.Tool, Tier = minTier, UsedUp = usedUp,
                             HasTool = best != null, Best = best?.m_shared?.m_name,
                             Items = { new Need { Item = sample, Name = name, Amount = 1 } } };
        }

        // ---------------------------------------------------------------- field

        /// The fields of one compiled component, judged by type and name. No list of
        /// known components: what a component takes is *read* from the names of its
        /// item fields and the counts beside them.
        internal static List<Ask> ModFields(object component)
        {
            var asks = new List<Ask>();
            if (component == null) return asks;
            foreach (Plan plan in PlanOf(component.GetType()))
            {
                // The cap counts asks made, not fields tried, so fields that yield nothing do not
                // use up a slot.
                if (asks.Count >= MaxAsksPerObject) break;
                object value;
                // A field whose read throws is skipped, and the other fields still count.
                try { value = plan.Field.GetValue(component); }
                catch { continue; }
                int amount = 1;
                if (plan.Amount != null)
                    try { amount = Math.Max(1, Convert.ToInt32(plan.Amount.GetValue(component))); }
                    catch { amount = 1; }
                Ask ask = plan.List ? AnyOf(Kind.Mod, value as IEnumerable, amount)
                                     : One(Kind.Mod, value as ItemDrop, amount);
                if (ask != null) { ask.Source = plan.Source; asks.Add(ask); }
            }
            return asks;
        }

        /// One line per field a type would read, in words -- the plan the gate runs,
        /// in the shape a dump log wants.
        internal static IReadOnlyList<string> PlanText(Type type)
        {
            var text = new List<string>();
            foreach (Plan p in PlanOf(type))
                text.Add(p.Field.Name + (p.List ? "[]" : "")
                         + (p.Amount != null ? " x " + p.Amount.Name : ""));
            return text;
        }

        /// What one type reads, worked out once and then simply read: the
        /// classification is paid for when a type is first seen, not on every frame.
        private sealed class Plan
        {
            public FieldInfo Field;
            public bool List;
            public FieldInfo Amount;
            public string Source;
        }

        private static readonly Dictionary<Type, Plan[]> plans = new Dictionary<Type, Plan[]>();

        /// Every field a type declares, walking up through its bases until the
        /// engine's own types. The item fields are then judged by their names.
        private static Plan[] PlanOf(Type type)
        {
            // Plans are cached per exact runtime type and never evicted; a subclass gets its own
            // entry.
            if (plans.TryGetValue(type, out Plan[] made)) return made;

            var items = new List<FieldInfo>();       // whoever types it, it is an item
            var numbers = new List<FieldInfo>();     // a count is how many, named or not
            // DeclaredOnly, together with the walk up the bases, lists each field once. The walk
            // stops at object or at the first engine type.
            for (Type t = type; t != null && t != typeof(object) && !IsEngine(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.Instance))
                    if (ItemField(f.FieldType, out _)) items.Add(f);
                    else if (IsInteger(f.FieldType)) numbers.Add(f);

            // A type whose own name says it takes something (an altar, a door, a
            // turret) makes every item field not named as a product a demand.
            // Otherwise only the fields that *say* they take something are.
            bool typeTakes = HasAny(Words(type.Name), Objects);
            var plan = new List<Plan>();
            foreach (FieldInfo item in items)
            {
                List<string> words = Words(FieldName(item));
                // Given words veto first, even on a type whose name claims it takes things.
                // m_dropKey splits to ["drop","key"] and is skipped.
                if (HasAny(words, Given)) continue;
                if (!HasAny(words, TakenWords) && !typeTakes) continue;
                ItemField(item.FieldType, out bool list);
                plan.Add(new Plan { Field = item, List = list,
                                    Source = type.Name + "." + item.Name });
            }

            // A count is read only with a promise: named after its item, or as the
            // lone count of a component that promises one item. Never by position.
            foreach (Plan pl in plan)
                pl.Amount = AmountFor(pl.Field, numbers, plan.Count == 1);

            // An empty plan is cached too, so a type that takes nothing is not scanned again.
            return plans[type] = plan.ToArray();
        }

        /// A number that counts the item beside it: the item's own stem followed by
        /// amount/count/quantity/cost.
        ///
        /// On a component that promises one item, the lone count is its cost even
        /// where its name does not say so -- and only there: with two items in it
        /// a stray count is somebody's unrelated setting.
        private static FieldInfo AmountFor(FieldInfo item, List<FieldInfo> numbers, bool single)
        {
            // m_fuelItem gives the stem ["fuel"], so m_fuelAmount (["fuel","amount"]) is its named
            // count. A field called just m_item has an empty stem and can only get a promised
            // count.
            var stem = new List<string>();                    // the item's own name
            foreach (string w in Words(FieldName(item)))
                if (w != "item" && w != "items" && w != "prefab" && w != "prefabs" && w != "drop")
                    stem.Add(w);

            FieldInfo named = null, promised = null;          // first match wins
            int promises = 0;
            foreach (FieldInfo cand in numbers)
            {
                List<string> w = Words(FieldName(cand));
                // A ceiling, a level or a time names something else; what *is* an
                // amount says so.
                if (HasAny(w, NotAmounts) || !HasAny(w, Amounts)) continue;
                // The first named count wins. Every other admitted count is tallied as a promise,
                // and promised keeps the last of them.
                if (stem.Count > 0 && StartsWithAll(w, stem)) named = named ?? cand;
                else { promised = cand; promises++; }
            }
            // A promised count is used only when the plan holds one item and exactly one unnamed
            // count was admitted.
            return named ?? (single && promises == 1 ? promised : null);
        }

        private static bool StartsWithAll(List<string> words, List<string> stem)
        {
            if (words.Count < stem.Count) return false;
            for (int i = 0; i < stem.Count; i++) if (words[i] != stem[i]) return false;
            return true;
        }

        /// Words for a field that only *gives* or holds an item, never takes one.
        private static readonly string[] Given = { "drop", "result", "reward", "output", "product", "spawn", "loot", "return", "give",
            "gift", "prize", "yield", "craft", "create", "produce", "made", "make", "visual", "display", "show", "icon",
            "current", "last", "prev", "attached", "placed", "stored", "held", "hold", "equip", "loaded", "inside",
            "contain", "unarmed", "default", "fallback", "debug", "test", "fake", "ghost", "preview" };

        /// What a mod promises to *take* -- by what it is called, not what it is.
        private static readonly string[] TakenWords = { "key", "fuel", "ammo", "boss", "summon", "offer",
            "sacrific", "tribute", "require", "need", "cost", "pay", "price", "fee", "toll", "bait", "feed",
            "food", "consum", "input", "ingredient", "accept", "allow", "support", "insert", "socket", "charge",
            "activat", "use", "trophy", "lock", "unlock", "open", "token", "ticket" };

        /// What makes a *type name* a claim that the component takes something.
        /// Unlike TakenWords this is for the type, not for its fields.
        private static readonly string[] Objects = { "altar", "offer", "summon", "shrine", "sacrific", "tribute",
            "lock", "door", "gate", "portal", "pedestal", "bowl", "brazier", "turret", "generator", "totem",
            "ritual", "obelisk", "seal" };

        /// Numbers that count things -- `m_foodAmount`, `amount`.
        private static readonly string[] Amounts = { "count", "amount", "num", "number", "quantity", "cost", "required",
            "needed", "need", "stack", "items", "price" };

        /// Bounds and clocks wear the counters' clothes and must not replace them --
        /// `m_maxCharges`, `m_foodLimit`.
        private static readonly string[] NotAmounts = { "max", "min", "level", "tier", "time", "delay", "range",
            "radius", "health", "damage", "index", "current", "placed", "have", "left", "stage", "state", "cooldown",
            "chance", "percent", "distance", "offset", "id", "hash", "version", "layer", "mask", "quality",
            "variant", "seed", "spawn", "drop", "reward", "result" };

        /// A short stem must be the whole word (or its plural); a longer stem is only
        /// a *prefix*. A substring test would match "use" inside "fuseTimer".
        private static bool HasAny(List<string> words, string[] stems)
        {
            foreach (string w in words)
                foreach (string s in stems)
                    if (s.Length <= 3 ? w == s || w == s + "s" : w.StartsWith(s, StringComparison.Ordinal)) return true;
            return false;
        }

        private static bool ItemField(Type type, out bool list)
        {
            list = false;
            if (typeof(ItemDrop).IsAssignableFrom(type)) return true;
            if (type.IsArray && typeof(ItemDrop).IsAssignableFrom(type.GetElementType())) { list = true; return true; }
            // Any single-argument generic enumerable of ItemDrop counts as a list, so List and
            // HashSet do. A Dictionary, with two arguments, does not.
            if (type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type))
            {
                Type[] args = type.GetGenericArguments();
                if (args.Length == 1 && typeof(ItemDrop).IsAssignableFrom(args[0])) { list = true; return true; }
            }
            return false;
        }

        private static bool IsInteger(Type t)
        {
            return t == typeof(int) || t == typeof(short) || t == typeof(byte) || t == typeof(long)
                || t == typeof(uint) || t == typeof(ushort);
        }

        /// Ours to read means game or mod: Unity's and the runtime's own base
        /// classes carry fields that say nothing about what a component takes.
        private static bool IsEngine(Type t)
        {
            string asm = t.Assembly.GetName().Name ?? "";
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)
                || asm == "mscorlib" || asm == "netstandard"
                || asm.StartsWith("UnityEngine", StringComparison.Ordinal);
        }

        private static string FieldName(FieldInfo f)
        {
            string n = f.Name;
            // An auto-property's backing field "<Fuel>k__BackingField" is read as "Fuel". The
            // length and position checks leave a name like "<>" unchanged.
            if (n.Length > 2 && n[0] == '<')                 // auto-property backing field
            {
                int end = n.IndexOf('>');
                if (end > 1) n = n.Substring(1, end - 1);
            }
            return n;
        }

        /// `m_middleSerpentMark` is `["middle","serpent","mark"]`. An acronym run keeps its
        /// letters together (`HDFootwear` is `["hd","footwear"]`).
        internal static List<string> Words(string name)
        {
            var words = new List<string>();
            if (string.IsNullOrEmpty(name)) return words;
            // Without this, "m_fuel" would yield a lone word "m" before "fuel". Only the
            // lower-case prefixes are stripped.
            if (name.StartsWith("m_", StringComparison.Ordinal) || name.StartsWith("s_", StringComparison.Ordinal))
                name = name.Substring(2);

            var sb = new StringBuilder();
            void Flush() { if (sb.Length > 0) { words.Add(sb.ToString().ToLowerInvariant()); sb.Length = 0; } }
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                // Digits, underscores and other non-letters end the word and are dropped:
                // "fuel2Amount" gives ["fuel","amount"].
                if (!char.IsLetter(c)) { Flush(); continue; }

                // An upper-case letter starts a new word after a lower-case one, and
                // ends an acronym run when a lower-case letter follows it.
                if (char.IsUpper(c) && sb.Length > 0
                    && (!char.IsUpper(name[i - 1])                       // camelCase edge
                        || (i + 1 < name.Length && char.IsLower(name[i + 1])))) // "HD" + "Footwear"
                    Flush();
                sb.Append(c);
            }
            Flush();
            return words;
        }

        // ------------------------------------------------------------- phrasing

        /// Everything the host supplies to phrase the ask: wording, names, icons and
        /// a "what you have".
        internal sealed class Look
        {
            public Func<string, string[], string> Word;
            public Func<string, string> Item;
            public Func<ItemDrop, string> Icon;
            public Func<string, int> Have = null;
            public int MaxItems = 4;
        }

        /// One line per ask, joined with a newline. The pile-on cap lives in MaxAsksPerObject.
        internal static string Format(IList<Ask> asks, Look look)
        {
            if (asks == null || asks.Count == 0 || look == null) return null;
            var sb = new StringBuilder();
            foreach (Ask ask in asks)
            {
                if (ask == null) continue;
                if (sb.Length > 0) sb.Append('\n');

                if (ask.Kind == Kind.Tool) { ToolLine(sb, ask, look); continue; }

                string head = look.Word(ask.Kind == Kind.Saddle ? "requisite_ride" : "requisite_need", null);
                if (ask.Items.Count == 1)
                {
                    sb.Append(head).Append(' ');
                    ItemText(sb, ask.Items[0], look);
                }
                else if (ask.Items.Count > 1)
                {
                    sb.Append(look.Word(ask.Kind == Kind.Saddle ? "requisite_ride_any" : "requisite_need_any", null));
                    // Items you already carry come first, so truncating the list
                    // does not hide exactly those.
                    var shown = new List<Need>(ask.Items);
                    if (look.Have != null)
                    {
                        var held = new List<Need>();
                        var rest = new List<Need>();
                        // A stable split: held items first, then the rest, each group keeping its
                        // order.
                        foreach (Need n in shown) (look.Have(n.Name) > 0 ? held : rest).Add(n);
                        shown = held;
                        shown.AddRange(rest);
                    }
                    // A MaxItems below 1 still shows one item. Six items with MaxItems 4 show four
                    // and "... and 2 more".
                    int listed = Math.Min(shown.Count, Math.Max(1, look.MaxItems));
                    for (int i = 0; i < listed; i++) { sb.Append('\n'); ItemText(sb, shown[i], look); }
                    if (shown.Count > listed)
                        sb.Append('\n').Append(look.Word("requisite_more", new[] { (shown.Count - listed).ToString() }));
                }

                // Total is set only for asks from stands. With no items to list, the stands count
                // sits alone on its line.
                if (ask.Total > 0)
                {
                    if (ask.Items.Count > 0) sb.Append('\n');
                    sb.Append(look.Word("requisite_stands", new[] {
                        ask.Placed.ToString(), ask.Total.ToString() }));
                }
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }

        private static void ItemText(StringBuilder sb, Need need, Look look)
        {
            sb.Append(look.Icon != null ? look.Icon(need.Item) : "")
              .Append(look.Item(need.Name)).Append(" ×").Append(need.Amount);
            if (look.Have != null)
                sb.Append(" (").Append(look.Word("requisite_have", new[] { look.Have(need.Name).ToString() })).Append(')');
        }

        private static void ToolLine(StringBuilder sb, Ask ask, Look look)
        {
            if (ask.Items.Count == 0) return;
            Need need = ask.Items[0];
            string icon = look.Icon != null ? look.Icon(need.Item) : "";
            // A consumed strike is phrased without a tier or "or better".
            if (ask.UsedUp)
            {
                sb.Append(look.Word("requisite_mined", null)).Append(' ')
                  .Append(icon).Append(look.Item(need.Name));
                if (look.Have != null)
                    sb.Append(" (").Append(look.Word("requisite_have", new[] { look.Have(need.Name).ToString() })).Append(')');
                return;
            }
            sb.Append(look.Word("requisite_tool", null)).Append(' ')
              .Append(icon).Append(look.Item(need.Name)).Append(' ').Append(look.Word("requisite_or_better", null));
            sb.Append(" (");
            // Best is the raw m_name from BestTool and goes through the same item lookup as the
            // others.
            sb.Append(ask.HasTool && ask.Best != null
                ? look.Word("requisite_yours", new[] { look.Item(ask.Best) })
                : look.Word("requisite_none", null));
            sb.Append(')');
        }
    }
}
