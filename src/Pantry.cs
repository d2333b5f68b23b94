/*
 * Builds a snapshot of the local player's food for display: what is edible in the bag and in
 * nearby openable containers, which food recipes and cooking-station conversions could run now or
 * are one ingredient short, and the three foods that best fit the chosen preference. Compute
 * drives the work. It first calls ScanWorldData, which rebuilds the cached conversions, made-food
 * names and token index only when the scene, the ObjectDB or their counts have changed. It then
 * fills the shared Counts and Samples dictionaries, which Check and the conversion pass read.
 * Every food's values go through LiveShared, so stacks, recipes and conversions all use one name
 * token as their key.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace OdinsPantry
{
    /// <summary>One food as it is on the shared data. Kept apart from the MonoBehaviours.</summary>
    internal sealed class FoodInfo
    {
        public string Key;
        public string Prefab;
        public string Name;
        public float Health;
        public float Stamina;
        public float Eitr;
        public float BurnTime;
        public bool Forage;

        /// <summary>
        /// Counts the preferred stat in full and the other two at 0.3. For example, Health
        /// preference with 20 hp, 10 st and 0 eitr gives 20 + 0.3 × 10 = 23. Any other preference
        /// value adds all three at equal weight.
        /// </summary>
        public float Score(FoodPreference pref)
        {
            switch (pref)
            {
                case FoodPreference.Health: return Health + 0.3f * (Stamina + Eitr);
                case FoodPreference.Stamina: return Stamina + 0.3f * (Health + Eitr);
                case FoodPreference.Eitr: return Eitr + 0.3f * (Health + Stamina);
                default: return Health + Stamina + Eitr;
            }
        }
    }

    /// <summary>
    /// A food currently eaten. Its stat values come from the player's own food entry, not from
    /// FoodInfo.
    /// </summary>
    internal sealed class BellyFood
    {
        public FoodInfo Food;
        /// <summary>
        /// Real seconds until the food runs out: the entry's remaining time divided by
        /// Game.m_foodRate, or infinity when the rate is zero or below.
        /// </summary>
        public float SecondsLeft;
        public float Health;
        public float Stamina;
        public float Eitr;
        public bool CanTopUp;
    }

    internal sealed class EatOption
    {
        public FoodInfo Food;
        public int Count;
        /// <summary>Already in the belly and not yet ready to be eaten again.</summary>
        public bool StillEaten;
    }

    internal sealed class CookOption
    {
        public FoodInfo Food;
        /// <summary>
        /// Items one craft yields, never below 1. The readout multiplies this by Batches, and
        /// conversions leave it at 1.
        /// </summary>
        public int PerBatch = 1;
        /// <summary>How many of these can be made with what is to hand.</summary>
        public int Batches;
        public string Station;
        /// <summary>
        /// These defaults mean no station requirement. Check overwrites them only when the recipe
        /// names a crafting station.
        /// </summary>
        public int StationLevel = 1;
        public bool StationNearby = true;
        /// <summary>The one missing ingredient, if there is exactly one.</summary>
        public string MissingName;
        /// <summary>
        /// How many more of MissingName one batch would need.
        /// </summary>
        public int MissingAmount;
    }

    internal sealed class Pick
    {
        public FoodInfo Food;
        /// <summary>
        /// Set only for picks that come from the Cook list and not the Eat list.
        /// </summary>
        public bool NeedsCooking;
        public bool InBelly;
    }

    internal sealed class PantryResult
    {
        public Heightmap.Biome Biome;
        public string BiomeName;
        /// <summary>
        /// Size of the cached chest list at the time Compute ran.
        /// </summary>
        public int ChestsSearched;

        /// <summary>
        /// Belly follows the player's food order. Eat, Cook and OneShort are sorted by Score,
        /// highest first. Picks holds at most three.
        /// </summary>
        public readonly List<BellyFood> Belly = new List<BellyFood>();
        public readonly List<EatOption> Eat = new List<EatOption>();
        public readonly List<CookOption> Cook = new List<CookOption>();
        public readonly List<CookOption> OneShort = new List<CookOption>();
        public readonly List<Pick> Picks = new List<Pick>();

        /// <summary>
        /// Copied so the readout can add the belly food on top and show the maximum.
        /// </summary>
        public float BaseHealth;
        public float BaseStamina;
        /// <summary>
        /// Sums of the stats over Picks.
        /// </summary>
        public float PickHealth;
        public float PickStamina;
        public float PickEitr;
    }

    /// <summary>
    /// Counts what you can eat now, what you could cook now, and which three foods would serve you best.
    ///
    /// Other mods may change an item's shared data at runtime. What a food gives is therefore read from the live
    /// item prefab in ObjectDB (ObjectDB.GetItemPrefab), falling back to the first item registered under the same
    /// name token, and only then to the item's own data.
    /// </summary>
    internal static class Pantry
    {
        /// <summary>
        /// One cooking-station conversion. FromKey is the input's resolved name token, which is
        /// matched against Counts.
        /// </summary>
        private sealed class Conversion
        {
            public string FromKey;
            public ItemDrop.ItemData To;
            public string ToPrefab;
            public string Station;
        }

        /// <summary>
        /// The instances the cached data was built from. ScanWorldData rebuilds when either one
        /// differs.
        /// </summary>
        private static ZNetScene _scannedScene;
        private static ObjectDB _scannedDb;

        // The counts catch a world transition that lands back on the same ObjectDB and scene instances.
        private static int _scannedItems = -1;
        private static int _scannedRecipes = -1;
        private static int _scannedPrefabs = -1;

        /// <summary>
        /// One entry per distinct pair of input key and output name, built by ScanWorldData.
        /// </summary>
        private static readonly List<Conversion> Conversions = new List<Conversion>();
        /// <summary>
        /// Name tokens of foods that some recipe or cooking station produces. Info marks any food
        /// not in this set as Forage.
        /// </summary>
        private static readonly HashSet<string> MadeFoods = new HashSet<string>();
        /// <summary>
        /// The first ObjectDB item's shared data for each name token. LiveShared falls back to it
        /// when the prefab lookup finds nothing.
        /// </summary>
        private static readonly Dictionary<string, ItemDrop.ItemData.SharedData> ByToken = new Dictionary<string, ItemDrop.ItemData.SharedData>();

        // Container.CheckAccess, looked up once by reflection.
        private static Func<Container, long, bool> _checkAccess;
        /// <summary>
        /// Set before the lookup, so a lookup that finds nothing is not retried and _checkAccess
        /// stays null.
        /// </summary>
        private static bool _checkAccessLooked;

        /// <summary>
        /// Stack totals per name token over the bag and the chests. Each Compute call rebuilds it.
        /// </summary>
        private static readonly Dictionary<string, int> Counts = new Dictionary<string, int>();
        /// <summary>
        /// The first item seen for each key. It is the source of the Eat list.
        /// </summary>
        private static readonly Dictionary<string, ItemDrop.ItemData> Samples = new Dictionary<string, ItemDrop.ItemData>();
        private static readonly List<Container> Chests = new List<Container>();
        /// <summary>
        /// The Time.time at which the chest list may next be rebuilt.
        /// </summary>
        private static float _nextChestScan;

        /// <summary>
        /// A consumable counts as food only if it gives more than zero of at least one of health,
        /// stamina or eitr.
        /// </summary>
        internal static bool IsFood(ItemDrop.ItemData.SharedData s)
        {
            return s != null
                && s.m_itemType == ItemDrop.ItemData.ItemType.Consumable
                && (s.m_food > 0f || s.m_foodStamina > 0f || s.m_foodEitr > 0f);
        }

        /// <summary>
        /// Returns null when there is no local player or no ObjectDB. Without rescanChests, the
        /// chest list from the last search is reused until three seconds have passed.
        /// </summary>
        internal static PantryResult Compute(bool rescanChests)
        {
            var player = Player.m_localPlayer;
            if (player == null || ObjectDB.instance == null) return null;

            // Must run before Info and LiveShared are called, because they read MadeFoods and
            // ByToken.
            ScanWorldData();

            var result = new PantryResult
            {
                Biome = player.GetCurrentBiome(),
                BaseHealth = player.m_baseHP,
                BaseStamina = player.m_baseStamina
            };
            result.BiomeName = BiomeName(result.Biome);

            // Cleared first so totals from the previous call are not carried over.
            Counts.Clear();
            Samples.Clear();
            AddInventory(player.GetInventory());

            // Looking for chests happens at most every few seconds, unless the caller asks for it.
            if (rescanChests || Time.time >= _nextChestScan)
            {
                _nextChestScan = Time.time + 3f;
                FindChests(player);
            }
            // Containers destroyed since the last search compare equal to null in Unity and are
            // skipped.
            foreach (var chest in Chests)
                if (chest != null) AddInventory(chest.GetInventory());
            result.ChestsSearched = Chests.Count;

            var eaten = new Dictionary<string, BellyFood>();
            var rate = Game.m_foodRate;
            // Keyed by name token so the Eat and Picks passes can tell whether a food is in the
            // belly. A second entry with the same key replaces the first.
            foreach (var f in player.GetFoods())
            {
                if (f?.m_item == null) continue;
                var b = new BellyFood
                {
                    Food = Info(f.m_item, f.m_name),
                    SecondsLeft = rate > 0f ? f.m_time / rate : float.PositiveInfinity,
                    Health = f.m_health,
                    Stamina = f.m_stamina,
                    Eitr = f.m_eitr,
                    CanTopUp = f.CanEatAgain()
                };
                result.Belly.Add(b);
                eaten[b.Food.Key] = b;
            }

            var pref = Plugin.Preference.Value;
            // Samples holds one item per key, and Counts holds the total over all stacks, so a
            // food spread over the bag and chests is listed once.
            foreach (var pair in Samples)
            {
                var src = pair.Value;
                var s = LiveShared(src, null);
                if (!IsFood(s)) continue;
                result.Eat.Add(new EatOption
                {
                    Food = Info(src, null),
                    Count = Counts[pair.Key],
                    StillEaten = eaten.TryGetValue(pair.Key, out var b) && !b.CanTopUp
                });
            }
            result.Eat.Sort((a, b) => b.Food.Score(pref).CompareTo(a.Food.Score(pref)));

            // Output names already listed. The first enabled recipe for a food wins, and later
            // recipes or conversions for the same food are skipped.
            var cookedOff = new HashSet<string>();

            foreach (var r in ObjectDB.instance.m_recipes)
            {
                if (r == null || !r.m_enabled || r.m_item == null) continue;
                var rd = r.m_item.m_itemData;
                var s = LiveShared(rd, r.m_item.gameObject.name);
                if (!IsFood(s) || cookedOff.Contains(s.m_name)) continue;

                // Recipes are known by the name the recipe's own item carries, or the live one if it has none.
                var recipeName = rd.m_shared != null && !string.IsNullOrEmpty(rd.m_shared.m_name) ? rd.m_shared.m_name : s.m_name;
                if (Plugin.OnlyKnownRecipes.Value && !player.IsRecipeKnown(recipeName)) continue;

                // Check returns null when the recipe has no counted ingredients or lacks two or
                // more of them.
                var opt = Check(r, player);
                if (opt == null) continue;

                // Also added for one-short recipes, so a later recipe or conversion for the same
                // food is not listed even if it could run.
                cookedOff.Add(s.m_name);
                (opt.MissingName == null ? result.Cook : result.OneShort).Add(opt);
            }
            // Conversions run after recipes, so a food that has a recipe entry keeps it. Batches
            // is the input count, one food per input item, and no station distance is checked.
            foreach (var c in Conversions)
            {
                var s = LiveShared(c.To, c.ToPrefab);
                if (!IsFood(s)) continue;
                var outName = s.m_name;
                if (cookedOff.Contains(outName)) continue;
                if (!Counts.TryGetValue(c.FromKey, out var n) || n <= 0) continue;
                cookedOff.Add(outName);
                result.Cook.Add(new CookOption
                {
                    Food = Info(c.To, c.ToPrefab),
                    Batches = n,
                    Station = c.Station
                });
            }
            result.Cook.Sort((a, b) => b.Food.Score(pref).CompareTo(a.Food.Score(pref)));
            result.OneShort.Sort((a, b) => b.Food.Score(pref).CompareTo(a.Food.Score(pref)));

            // One entry per food. A food you can both eat and cook counts once, as ready to eat.
            var seen = new Dictionary<string, Pick>();
            // Eat entries are added first so they win over Cook entries with the same key.
            // OneShort foods are never picked.
            foreach (var e in result.Eat) seen[e.Food.Key] = new Pick { Food = e.Food };
            foreach (var k in result.Cook)
                if (!seen.ContainsKey(k.Food.Key)) seen[k.Food.Key] = new Pick { Food = k.Food, NeedsCooking = true };

            var best = new List<Pick>(seen.Values);
            best.Sort((a, b) =>
            {
                var d = b.Food.Score(pref).CompareTo(a.Food.Score(pref));
                // Equal values, prefer the food that lasts longer.
                return d != 0 ? d : b.Food.BurnTime.CompareTo(a.Food.BurnTime);
            });

            // Takes at most three, matching the three belly lines the readout shows.
            for (int i = 0; i < best.Count && i < 3; i++)
            {
                var p = best[i];
                // A pick may already be eaten. Its stats still count toward the totals.
                p.InBelly = eaten.ContainsKey(p.Food.Key);
                result.Picks.Add(p);
                result.PickHealth += p.Food.Health;
                result.PickStamina += p.Food.Stamina;
                result.PickEitr += p.Food.Eitr;
            }

            return result;
        }

        /// <summary>
        /// Batches is the smallest have/needed over the ingredients. For example, needing 2 meat
        /// and 1 honey with 7 meat and 3 honey gives min(3, 3) = 3. With exactly one shortfall,
        /// Batches becomes 0 and the Missing fields describe it. With more than one shortfall, the
        /// result is null.
        /// </summary>
        private static CookOption Check(Recipe r, Player player)
        {
            var opt = new CookOption
            {
                Food = Info(r.m_item.m_itemData, r.m_item.gameObject.name),
                PerBatch = Math.Max(1, r.m_amount),
                // Lowered by each ingredient in the loop. Starting at zero would leave it at zero.
                Batches = int.MaxValue
            };

            int missing = 0, ingredients = 0;
            bool anyFound = false;

            foreach (var req in r.m_resources)
            {
                if (req?.m_resItem == null) continue;
                // The amount for a level-1 craft. Entries needing zero or less are not counted as
                // ingredients.
                int needed = req.GetAmount(1);
                if (needed <= 0) continue;
                ingredients++;
                var key = NameKey(req.m_resItem.m_itemData, req.m_resItem.gameObject.name);
                Counts.TryGetValue(key, out var have);
                if (have >= needed)
                {
                    anyFound = true;
                    opt.Batches = Math.Min(opt.Batches, have / needed);
                }
                else
                {
                    missing++;
                    // These hold the last shortfall seen. When there are several, the recipe is
                    // dropped below anyway.
                    opt.MissingName = Localize(key);
                    opt.MissingAmount = needed - have;
                }
            }

            // A recipe with no ingredients is not worth listing.
            if (ingredients == 0) return null;

            // requireOnlyOneIngredient: having any one of the ingredients is enough.
            if (r.m_requireOnlyOneIngredient && anyFound)
            {
                // Batches keeps the minimum over the ingredients that were found.
                missing = 0;
                opt.MissingName = null;
            }

            if (missing > 1) return null;
            // Short by one. The name and the amount are what the readout needs.
            if (missing == 1) opt.Batches = 0;

            if (r.m_craftingStation != null)
            {
                opt.Station = Localize(r.m_craftingStation.m_name);
                int lvl = Math.Max(1, r.m_minStationLevel);
                opt.StationLevel = lvl;
                // Stations are searched within at least 20 m, even when the chest radius is
                // smaller or zero.
                float radius = Math.Max(Plugin.SearchRadius.Value, 20f);
                var station = CraftingStation.FindClosestStationInRange(r.m_craftingStation.m_name, player.transform.position, radius);
                // A station in range but below the required level counts as not nearby, so the
                // readout shows "needs".
                opt.StationNearby = station != null && station.GetLevel(true) >= lvl;
            }

            return opt;
        }

        /// <summary>
        /// Adds each stack's size under its resolved name token. Items without a token are ignored.
        /// </summary>
        private static void AddInventory(Inventory inv)
        {
            if (inv == null) return;
            foreach (var item in inv.GetAllItems())
            {
                var key = NameKey(item, null);
                if (string.IsNullOrEmpty(key)) continue;
                Counts.TryGetValue(key, out var have);
                Counts[key] = have + item.m_stack;
                if (!Samples.ContainsKey(key)) Samples[key] = item;
            }
        }

        /// <summary>
        /// Containers within reach. Only chests you could actually open, never tombstones or your own inventory.
        /// </summary>
        private static void FindChests(Player player)
        {
            Chests.Clear();
            float radius = Plugin.SearchRadius.Value;
            // A radius of zero or below leaves Chests empty, so only the bag is counted.
            if (radius <= 0f) return;
            var pos = player.transform.position;
            // Without a Game instance, player id 0 is passed to the access check.
            long me = Game.instance != null ? Game.instance.GetPlayerProfile().GetPlayerID() : 0L;

            // Searches every loaded Container, then filters by the checks below.
            foreach (var c in UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None))
            {
                if (c == null || c.GetInventory() == null) continue;
                if (c.GetComponent<TombStone>() != null) continue;
                if (c.GetInventory() == player.GetInventory()) continue;
                if (Vector3.Distance(pos, c.transform.position) > radius) continue;
                if (!CanOpen(c, me)) continue;

                Chests.Add(c);
            }
        }

        /// <summary>
        /// The same refusals opening a container gives: guard stones and the container's own access check.
        /// If the check fails, only public containers count.
        /// </summary>
        private static bool CanOpen(Container c, long me)
        {
            try
            {
                if (c.m_checkGuardStone && !PrivateArea.CheckAccess(c.transform.position, 0f, false, false))
                    return false;

                // The reflection lookup runs once. If no CheckAccess(long) is found, any container
                // that passes the guard stone check counts.
                if (!_checkAccessLooked)
                {
                    _checkAccessLooked = true;
                    var m = AccessTools.Method(typeof(Container), "CheckAccess", new[] { typeof(long) });
                    if (m != null) _checkAccess = AccessTools.MethodDelegate<Func<Container, long, bool>>(m);
                }
                return _checkAccess == null || _checkAccess(c, me);
            }
            catch (Exception)
            {
                return c.m_privacy == Container.PrivacySetting.Public;
            }
        }

        /// <summary>
        /// Compares the current scene and ObjectDB, and their item, recipe and prefab counts, with
        /// the last scan. It rebuilds ByToken, MadeFoods and Conversions only when something
        /// differs.
        /// </summary>
        private static void ScanWorldData()
        {
            int items = ObjectDB.instance.m_items != null ? ObjectDB.instance.m_items.Count : 0;
            int recipes = ObjectDB.instance.m_recipes != null ? ObjectDB.instance.m_recipes.Count : 0;
            int prefabs = ZNetScene.instance != null && ZNetScene.instance.m_prefabs != null ? ZNetScene.instance.m_prefabs.Count : 0;
            if (ZNetScene.instance == _scannedScene
                && ObjectDB.instance == _scannedDb
                && items == _scannedItems
                && recipes == _scannedRecipes
                && prefabs == _scannedPrefabs)
            {
                return;
            }

            _scannedScene = ZNetScene.instance;
            _scannedDb = ObjectDB.instance;
            _scannedItems = items;
            _scannedRecipes = recipes;
            _scannedPrefabs = prefabs;
            Conversions.Clear();
            MadeFoods.Clear();
            // Must come before the LiveShared calls below, which fall back to ByToken.
            IndexItems();

            foreach (var r in ObjectDB.instance.m_recipes)
            {
                if (r?.m_item == null) continue;
                var s = LiveShared(r.m_item.m_itemData, r.m_item.gameObject.name);
                if (IsFood(s)) MadeFoods.Add(s.m_name);
            }

            // ZNetScene is null outside a loaded world.
            if (ZNetScene.instance == null) return;

            // Keyed as input token, ">", output name.
            var seenPair = new HashSet<string>();
            foreach (var prefab in ZNetScene.instance.m_prefabs)
            {
                var cs = prefab != null ? prefab.GetComponent<CookingStation>() : null;
                if (cs == null || cs.m_conversion == null) continue;

                foreach (var conv in cs.m_conversion)
                {
                    var to = conv?.m_to;
                    var from = conv?.m_from;
                    var toItem = to != null ? to.m_itemData : null;
                    var fromItem = from != null ? from.m_itemData : null;
                    if (toItem == null || fromItem == null) continue;

                    var toPrefab = to.gameObject.name;
                    var fromPrefab = from.gameObject.name;
                    var s = LiveShared(toItem, toPrefab);
                    if (!IsFood(s)) continue;

                    // The same conversion can appear on several stations; each pair is kept once.
                    MadeFoods.Add(s.m_name);
                    var fromKey = NameKey(fromItem, fromPrefab);
                    if (string.IsNullOrEmpty(fromKey)) continue;
                    if (!seenPair.Add(fromKey + ">" + s.m_name)) continue;

                    Conversions.Add(new Conversion { FromKey = fromKey, To = toItem, ToPrefab = toPrefab, Station = Localize(cs.m_name) });
                }
            }

            Plugin.Log.LogDebug($"Found {Conversions.Count} cooking station conversions and {MadeFoods.Count} made foods.");
        }

        /// <summary>
        /// An explicit prefab name takes precedence over the item's drop prefab for the ObjectDB
        /// lookup. Returns null when item is null or no source has shared data.
        /// </summary>
        private static ItemDrop.ItemData.SharedData LiveShared(ItemDrop.ItemData item, string prefab)
        {
            if (item == null) return null;

            var name = PrefabOf(item, prefab);
            var db = ObjectDB.instance;
            if (db != null && !string.IsNullOrEmpty(name))
            {
                var p = db.GetItemPrefab(name);
                var id = p != null ? p.GetComponent<ItemDrop>() : null;
                if (id != null && id.m_itemData != null && id.m_itemData.m_shared != null)
                    return id.m_itemData.m_shared;
            }

            if (item.m_shared != null && ByToken.TryGetValue(item.m_shared.m_name, out var canonical)) return canonical;
            return item.m_shared;
        }

        /// <summary>
        /// Keeps the first item for each token and ignores later duplicates and empty tokens.
        /// </summary>
        private static void IndexItems()
        {
            ByToken.Clear();
            if (ObjectDB.instance == null || ObjectDB.instance.m_items == null) return;
            foreach (var prefab in ObjectDB.instance.m_items)
            {
                var id = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                var shared = id != null && id.m_itemData != null ? id.m_itemData.m_shared : null;
                if (shared == null || string.IsNullOrEmpty(shared.m_name) || ByToken.ContainsKey(shared.m_name)) continue;
                ByToken.Add(shared.m_name, shared);
            }
        }

        /// <summary>
        /// The item's name token as the live data has it, else the item's own.
        /// </summary>
        private static string NameKey(ItemDrop.ItemData item, string prefab)
        {
            var resolved = LiveShared(item, prefab);
            if (resolved != null && !string.IsNullOrEmpty(resolved.m_name)) return resolved.m_name;
            // Null when the item or its shared data is null. AddInventory skips such keys.
            return item?.m_shared?.m_name;
        }

        /// <summary>
        /// Tries the explicit name first, then the drop prefab, both through Utils.GetPrefabName.
        /// Returns null when neither exists.
        /// </summary>
        private static string PrefabOf(ItemDrop.ItemData item, string prefab)
        {
            if (!string.IsNullOrEmpty(prefab)) return Utils.GetPrefabName(prefab);
            if (item != null && item.m_dropPrefab != null) return Utils.GetPrefabName(item.m_dropPrefab.name);
            return null;
        }

        /// <summary>
        /// Needs LiveShared to resolve shared data for the item. Key is the name token, the same
        /// key Counts and the belly lookup use. Prefab falls back to the token.
        /// </summary>
        private static FoodInfo Info(ItemDrop.ItemData item, string prefab)
        {
            var s = LiveShared(item, prefab);
            var p = PrefabOf(item, prefab);
            return new FoodInfo
            {
                Key = s.m_name,
                Prefab = p ?? s.m_name,
                Name = Localize(s.m_name),
                Health = s.m_food,
                Stamina = s.m_foodStamina,
                Eitr = s.m_foodEitr,
                BurnTime = s.m_foodBurnTime,
                Forage = !MadeFoods.Contains(s.m_name)
            };
        }

        /// <summary>
        /// Before Localization exists, the token is returned unchanged.
        /// </summary>
        internal static string Localize(string token)
        {
            if (Localization.instance == null) return token;
            return Localization.instance.Localize(token);
        }

        /// <summary>
        /// The lookup token is built from the lowercased enum name. None becomes "wilds".
        /// </summary>
        private static string BiomeName(Heightmap.Biome biome)
        {
            if (biome == Heightmap.Biome.None) return "wilds";
            // A token without a translation comes back in brackets.
            var loc = Localize("$biome_" + biome.ToString().ToLowerInvariant());
            // Falls back to the enum name.
            return loc.StartsWith("[") ? biome.ToString() : loc;
        }
    }
}
