using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace OdinsPantry
{
    /// <summary>
    /// Everything edible you have access to. Inventory, then any chests you
    /// are allowed to open. Cooking stations are checked against the game's
    /// own recipe list: if they won't make it, neither does this.
    /// </summary>
    internal static class Pantry
    {
        /// <summary>What a cooking station turns one thing into, read from the prefabs
        /// rather than guessed at, so every food of its kind is reached with no list to
        /// keep up to date.</summary>
        private sealed class Conversion
        {
            public string FromKey;
            public ItemDrop.ItemData To;
            public string Station;
        }

        private static readonly List<Conversion> Conversions = new List<Conversion>();
        private static readonly HashSet<string> MadeFoods = new HashSet<string>();
        private static ZNetScene _scannedScene;
        private static ObjectDB _scannedDb;

        // Counts per ingredient, summed over every place we are allowed to look.
        private static readonly Dictionary<string, int> Counts = new Dictionary<string, int>();
        // One item per ingredient, so we know what a name is and where it is from.
        private static readonly Dictionary<string, ItemDrop.ItemData> Samples = new Dictionary<string, ItemDrop.ItemData>();
        private static readonly List<Container> Chests = new List<Container>();

        /// <summary>Container.CheckAccess, when it is reachable. It is private with an
        /// overload, so it is found by its argument list rather than named directly.</summary>
        private static Func<Container, long, bool> _checkAccess;
        private static bool _checkAccessLooked;
        private static float _nextChestScan;

        internal static bool IsFood(ItemDrop.ItemData.SharedData s)
            => s != null && (s.m_food > 0f || s.m_foodStamina > 0f || s.m_foodEitr > 0f);

        /// <summary>The whole answer. Rates nothing by how full you are, only by
        /// what is there to have.</summary>
        internal static PantryResult Compute(bool rescanChests)
        {
            var player = Player.m_localPlayer;
            // Null means there is no local player or item database yet, such as in the menu.
            // FlavorText.Pick accepts that null.
            if (player == null || ObjectDB.instance == null) return null;
            // Must run before any Info call, because Forage is read from MadeFoods.
            ScanWorldData();

            var r = new PantryResult { Biome = player.GetCurrentBiome(), BaseHealth = player.m_baseHP, BaseStamina = player.m_baseStamina };
            r.BiomeName = BiomeName(r.Biome);

            // Counts and Samples are shared static state, rebuilt from nothing on every call.
            // Check reads Counts later in this same call.
            Counts.Clear();
            Samples.Clear();

            AddInventory(player.GetInventory());

            // The chest list is cached for three seconds, but the contents of those chests are
            // re-read on every call. A forced rescan also pushes the next timed one back.
            if (rescanChests || Time.time >= _nextChestScan)
            {
                _nextChestScan = Time.time + 3f; // chests do not move, and this is too slow to do every frame
                FindChests(player);
            }
            // Chests destroyed since the scan compare equal to null in Unity and are skipped.
            foreach (var c in Chests)
                if (c != null) AddInventory(c.GetInventory());
            r.ChestsSearched = Chests.Count;

            // What you are being fed now.
            var inBelly = new Dictionary<string, BellyFood>();
            // A food rate of zero means food never burns, which gives infinite seconds left rather
            // than a divide by zero.
            float rate = Game.m_foodRate;
            foreach (var f in player.GetFoods())
            {
                if (f?.m_item == null) continue;
                var b = new BellyFood
                {
                    Food = Info(f.m_item, f.m_name),
                    SecondsLeft = rate > 0f ? f.m_time / rate : float.PositiveInfinity,
                    Health = f.m_health, Stamina = f.m_stamina, Eitr = f.m_eitr,
                    CanTopUp = f.CanEatAgain(),
                };
                r.Belly.Add(b);
                // Keyed by the shared name, the same key Counts and Samples use. This lets the eat
                // list look up the belly state for an item.
                inBelly[b.Food.Key] = b;
            }

            var pref = Plugin.Preference.Value;
            foreach (var kv in Samples)
            {
                var item = kv.Value;
                // Samples hold every item seen, not only foods, because Check needs the counts of
                // non-food ingredients too.
                if (!IsFood(item.m_shared)) continue;
                var food = Info(item, null);
                r.Eat.Add(new EatOption
                {
                    Food = food,
                    Count = Counts[kv.Key],
                    StillEaten = inBelly.TryGetValue(kv.Key, out var b) && !b.CanTopUp,
                });
            }
            // Best score first. The sort is not stable, so the order of equal scores is not fixed.
            r.Eat.Sort((a, b) => b.Food.Score(pref).CompareTo(a.Food.Score(pref)));

            // Cooking, from the game's own recipe list rather than guessing.
            var seen = new HashSet<string>();
            // A food is marked seen only after a recipe for it passes Check. A later recipe for
            // the same food still gets tried when an earlier one was two or more short.
            foreach (var recipe in ObjectDB.instance.m_recipes)
            {
                if (recipe == null || !recipe.m_enabled || recipe.m_item == null) continue;
                var data = recipe.m_item.m_itemData;
                if (!IsFood(data?.m_shared) || seen.Contains(data.m_shared.m_name)) continue;
                // With the setting on, recipes the player has not learned are left out entirely,
                // including the one-short list.
                if (Plugin.OnlyKnownRecipes.Value && !player.IsRecipeKnown(data.m_shared.m_name)) continue;

                var opt = Check(recipe, player);
                if (opt == null) continue;
                seen.Add(data.m_shared.m_name);
                (opt.MissingName == null ? r.Cook : r.OneShort).Add(opt);
            }

            // Conversions that are not recipes, read from the cooking stations' prefabs.
            foreach (var c in Conversions)
            {
                string name = c.To.m_shared.m_name;
                if (seen.Contains(name)) continue;
                // A station conversion turns one input into one output, so one batch is possible
                // for each input held. Foods already covered by a recipe are not listed twice.
                if (!Counts.TryGetValue(c.FromKey, out var have) || have <= 0) continue;
                seen.Add(name);
                r.Cook.Add(new CookOption { Food = Info(c.To, null), Batches = have, Station = c.Station });
            }

            r.Cook.Sort((a, b) => b.Food.Score(pref).CompareTo(a.Food.Score(pref)));
            r.OneShort.Sort((a, b) => b.Food.Score(pref).CompareTo(a.Food.Score(pref)));

            // Three different things rather than one thing three times.
            var picks = new Dictionary<string, Pick>();
            // Eating beats cooking for the same food: a cookable entry is added only if that food
            // is not already in hand.
            foreach (var o in r.Eat) picks[o.Food.Key] = new Pick { Food = o.Food };
            foreach (var o in r.Cook) if (!picks.ContainsKey(o.Food.Key)) picks[o.Food.Key] = new Pick { Food = o.Food, NeedsCooking = true };

            var order = new List<Pick>(picks.Values);
            order.Sort((a, b) =>
            {
                int c = b.Food.Score(pref).CompareTo(a.Food.Score(pref));
                // Sorting by score first and burn time second makes the three picks deterministic
                // whenever two foods score alike.
                return c != 0 ? c : b.Food.BurnTime.CompareTo(a.Food.BurnTime); // a tie goes to the one that lasts longer
            });

            // Fewer than three candidates gives fewer picks. The Pick totals are the stats of
            // eating exactly these picks together.
            for (int i = 0; i < order.Count && i < 3; i++)
            {
                var p = order[i];
                p.InBelly = inBelly.ContainsKey(p.Food.Key);
                r.Picks.Add(p);
                r.PickHealth += p.Food.Health;
                r.PickStamina += p.Food.Stamina;
                r.PickEitr += p.Food.Eitr;
            }

            return r;
        }

        /// <summary>Can this recipe be made with what is around, and how many times over?</summary>
        private static CookOption Check(Recipe recipe, Player player)
        {
            // Batches starts at int.MaxValue so the first ingredient held sets it. At least one
            // ingredient is always needed, so MaxValue never survives to the result.
            var opt = new CookOption { Food = Info(recipe.m_item.m_itemData, recipe.m_item.name), PerBatch = Math.Max(1, recipe.m_amount), Batches = int.MaxValue };

            int needed = 0, missing = 0;
            bool anyHad = false;
            foreach (var req in recipe.m_resources)
            {
                if (req?.m_resItem == null) continue;
                // The amount for one craft. Needing 3 and holding 7 allows 7 / 3 = 2 batches.
                int amt = req.GetAmount(1);
                if (amt <= 0) continue;
                needed++;
                string name = req.m_resItem.m_itemData.m_shared.m_name;
                Counts.TryGetValue(name, out var have);
                if (have >= amt)
                {
                    anyHad = true;
                    opt.Batches = Math.Min(opt.Batches, have / amt);
                }
                else
                {
                    missing++;
                    opt.MissingName = Localize(name);
                    // Only the last shortfall is kept, which is enough because more than one
                    // shortfall drops the recipe.
                    opt.MissingAmount = amt - have;
                }
            }
            if (needed == 0) return null;

            // A recipe that wants only one of its ingredients is satisfied by any one of them.
            if (recipe.m_requireOnlyOneIngredient && anyHad)
            {
                // Here Batches already reflects only the ingredients held, so it stays meaningful.
                missing = 0; opt.MissingName = null;
            }

            // A one-ingredient-only recipe where nothing is held still counts every ingredient as
            // missing, so it is usually dropped here.
            if (missing > 1) return null;   // two short is not one away
            // One short means none can be made now. The option then goes to OneShort instead of
            // Cook.
            if (missing == 1) opt.Batches = 0;
            if (recipe.m_craftingStation != null)
            {
                opt.Station = Localize(recipe.m_craftingStation.m_name);
                opt.StationLevel = Math.Max(1, recipe.m_minStationLevel);
                // Stations are searched over at least 20 units even when the chest radius is
                // smaller or zero.
                float radius = Math.Max(Plugin.SearchRadius.Value, 20f);
                var st = CraftingStation.FindClosestStationInRange(recipe.m_craftingStation.m_name, player.transform.position, radius);
                // The station must exist and reach the level the recipe requires. Without a
                // required station, StationNearby keeps its default of true.
                opt.StationNearby = st != null && st.GetLevel(true) >= opt.StationLevel;
            }
            return opt;
        }

        private static void AddInventory(Inventory inv)
        {
            if (inv == null) return;
            foreach (var item in inv.GetAllItems())
            {
                // Items with no shared name are skipped, so one bad slot cannot stop the count.
                var name = item?.m_shared?.m_name; if (string.IsNullOrEmpty(name)) continue;
                Counts.TryGetValue(name, out var c);
                Counts[name] = c + item.m_stack;
                // The first stack seen stands for its name. Inventory is added before chests, so
                // the player's own item comes first.
                if (!Samples.ContainsKey(name)) Samples[name] = item;
            }
        }

        private static void FindChests(Player player)
        {
            Chests.Clear();
            float r = Plugin.SearchRadius.Value;
            // A radius of zero or less searches no chests, and the cleared list stays empty.
            if (r <= 0f) return;

            var pos = player.transform.position;
            // Without a game instance the ID is 0.
            long me = Game.instance != null ? Game.instance.GetPlayerProfile().GetPlayerID() : 0;
            foreach (var c in UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None))
            {
                if (c == null || c.GetInventory() == null) continue;
                // Graves are containers too, but they are left out.
                if (c.GetComponent<TombStone>() != null) continue;
                // Skips a container that shares the player's own inventory, so it is not counted
                // twice.
                if (c.GetInventory() == player.GetInventory()) continue;
                if (Vector3.Distance(pos, c.transform.position) > r) continue;
                if (!CanOpen(c, me)) continue;
                Chests.Add(c);
            }
        }

        /// <summary>Whether a chest will open for this player: the ward check, then the
        /// container's own private CheckAccess. That one is found by its argument list
        /// because there are two and MethodDelegate would not have known which.</summary>
        private static bool CanOpen(Container c, long me)
        {
            // If any access check throws, only public containers are treated as openable.
            try
            {
                if (c.m_checkGuardStone && !PrivateArea.CheckAccess(c.transform.position, 0f, false, false)) return false;
                // The method lookup happens once per session, even if it fails. A missing method
                // leaves every chest that passes the ward check treated as openable.
                if (!_checkAccessLooked)
                {
                    _checkAccessLooked = true;
                    var m = AccessTools.Method(typeof(Container), "CheckAccess", new[] { typeof(long) });
                    if (m != null) _checkAccess = AccessTools.MethodDelegate<Func<Container, long, bool>>(m);
                }
                return _checkAccess == null || _checkAccess(c, me);
            }
            catch (Exception) { return c.m_privacy == Container.PrivacySetting.Public; }
        }

        /// <summary>Everything cookable or convertible, worked out once from the game's
        /// own data rather than from a list that has to be kept up to date.
        /// Two things the recipe list does not know about: cooking stations, which is
        /// where most of a modded game's foods are made, and which of the game's own
        /// foods the game does not make at all and so has to be forageable.</summary>
        private static void ScanWorldData()
        {
            // Rescans whenever the scene or item database object changes, so each new world load
            // gets fresh data.
            if (ZNetScene.instance == _scannedScene && ObjectDB.instance == _scannedDb) return;
            _scannedScene = ZNetScene.instance; _scannedDb = ObjectDB.instance;
            Conversions.Clear();
            MadeFoods.Clear();

            foreach (var recipe in ObjectDB.instance.m_recipes)
                if (recipe?.m_item != null && IsFood(recipe.m_item.m_itemData?.m_shared))
                    MadeFoods.Add(recipe.m_item.m_itemData.m_shared.m_name);

            // With no scene yet, only recipe foods are known. The stored references still change
            // once a scene appears, so a later call rescans.
            if (ZNetScene.instance == null) return;
            var seen = new HashSet<string>();
            foreach (var prefab in ZNetScene.instance.m_prefabs)
            {
                var station = prefab != null ? prefab.GetComponent<CookingStation>() : null;
                if (station == null || station.m_conversion == null) continue;
                foreach (var conv in station.m_conversion)
                {
                    var to = conv?.m_to?.m_itemData;
                    var from = conv?.m_from?.m_itemData;
                    if (to == null || from == null || !IsFood(to.m_shared)) continue;
                    MadeFoods.Add(to.m_shared.m_name);
                    // The same input and output pair on several stations is listed once, under the
                    // first station found.
                    if (!seen.Add(from.m_shared.m_name + ">" + to.m_shared.m_name)) continue;
                    Conversions.Add(new Conversion { FromKey = from.m_shared.m_name, To = to, Station = Localize(station.m_name) });
                }
            }
            Plugin.Log.LogDebug($"Found {Conversions.Count} cooking station conversions and {MadeFoods.Count} made foods.");
        }

        private static FoodInfo Info(ItemDrop.ItemData item, string prefab)
        {
            var s = item.m_shared;
            return new FoodInfo
            {
                Key = s.m_name,
                Prefab = prefab ?? (item.m_dropPrefab != null ? item.m_dropPrefab.name : s.m_name),
                Name = Localize(s.m_name),
                Health = s.m_food,
                Stamina = s.m_foodStamina,
                Eitr = s.m_foodEitr,
                BurnTime = s.m_foodBurnTime,
                // Anything no recipe or cooking station makes counts as foraged.
                Forage = !MadeFoods.Contains(s.m_name),
            };
        }

        internal static string Localize(string token)
            => Localization.instance != null ? Localization.instance.Localize(token) : token;

        private static string BiomeName(Heightmap.Biome biome)
        {
            if (biome == Heightmap.Biome.None) return "the wilds";
            var key = "$biome_" + biome.ToString().ToLowerInvariant();
            var text = Localize(key);
            // A result starting with "[" is taken as an untranslated key, so the enum name is
            // shown instead.
            return text.StartsWith("[") ? biome.ToString() : text;
        }
    }
}
