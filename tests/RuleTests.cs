/*
 * Checks the rules under the readout: how crafts are counted, which item data is believed, when
 * world data is rebuilt, how foods are scored and ranked, and how times, stats and biome names are
 * shown. Most tests read Pantry.Compute's result directly rather than the text.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static OdinsPantry.Tests.World;

namespace OdinsPantry.Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void Check_CountsWholeCrafts_TakesAnyOneIngredientWhenAsked_AndSkipsARecipeWithNone()
        {
            var w = new World();
            var carrot = w.Item("Carrot");
            var mushroom = w.Item("Mushroom");
            var egg = w.Item("Egg");
            w.Recipe(w.Item("CarrotSoup", 15, 45), (carrot, 2), (mushroom, 1));
            w.Recipe(w.Item("Omelette", 20, 20), (egg, 2), (mushroom, 3)).m_requireOnlyOneIngredient = true;
            w.Recipe(w.Item("Air", 1, 1));
            w.Bag(carrot, 7);
            w.Bag(mushroom, 5);

            // Soup: 7 carrots by 2 and 5 mushrooms by 1 give min(3, 5) = 3. Omelette needs any one
            // ingredient: there are no eggs, but 5 mushrooms by 3 give 1, with nothing missing.
            // Air has no requirements and appears in neither list.
            var result = Pantry.Compute(true);

            Assert.Equal(3, result.Cook.Single(c => c.Food.Prefab == "CarrotSoup").Batches);
            var omelette = result.Cook.Single(c => c.Food.Prefab == "Omelette");
            Assert.Equal(1, omelette.Batches);
            Assert.Null(omelette.MissingName);
            Assert.DoesNotContain(result.Cook.Concat(result.OneShort), c => c.Food.Prefab == "Air");
        }

        [Fact]
        public void LiveData_WinsOverAnItemsOwnStaleData_ByPrefabThenByNameToken()
        {
            var w = new World();
            var first = w.Item("MeadA", 10);
            var second = w.Item("MeadB", 20);
            second.m_itemData.m_shared.m_name = first.m_itemData.m_shared.m_name;
            var stale = new ItemDrop.ItemData.SharedData { m_name = first.m_itemData.m_shared.m_name, m_itemType = ItemDrop.ItemData.ItemType.Consumable, m_food = 1 };

            w.Player.GetInventory().GetAllItems().Add(new ItemDrop.ItemData { m_shared = stale, m_dropPrefab = second.gameObject });
            // The stack carries stale data worth 1 health, but its drop prefab is MeadB, whose 20
            // wins.
            Assert.Equal(20, Pantry.Compute(true).Eat.Single().Food.Health);

            // Without a prefab the shared name token is used, and it leads to MeadA's 10.
            w.Player.GetInventory().GetAllItems()[0].m_dropPrefab = null;
            Assert.Equal(10, Pantry.Compute(true).Eat.Single().Food.Health);
        }

        [Fact]
        public void WorldData_IsRebuiltWhenObjectDBOrTheSceneGrows()
        {
            var w = new World();
            var raw = w.Item("RawMeat");
            var berries = w.Item("Raspberry", 7, 20);
            var cooked = w.Item("CookedMeat", 30, 10);
            w.Bag(raw, 1);
            w.Bag(berries, 1);
            // Nothing makes raspberries yet, so they count as forage; once a recipe makes them,
            // they no longer do.
            Assert.True(Pantry.Compute(true).Eat.Single().Food.Forage);

            w.Recipe(berries, (raw, 5));
            Assert.False(Pantry.Compute(true).Eat.Single().Food.Forage);

            var grill = Engine.Prefab("piece_cookingstation").AddComponent<CookingStation>();
            grill.m_name = "$piece_cookingstation";
            grill.m_conversion.Add(new CookingStation.ItemConversion { m_from = raw, m_to = cooked });
            w.Scene.m_prefabs.Add(grill.gameObject);
            // A grill added to the scene makes its conversion the only cookable food, because the
            // berry recipe needs 5 raw meat and only 1 is held.
            Assert.Equal("CookedMeat", Pantry.Compute(true).Cook.Single().Food.Prefab);
        }

        [Fact]
        public void Score_FollowsThePreference_AndPicksBreakTiesByBurnTime()
        {
            // The chosen stat counts in full and the other two at 0.3. Health gives 50 + 0.3 × 30
            // = 59, Stamina gives 20 + 0.3 × 60 = 38 and Eitr gives 10 + 0.3 × 70 = 31. Balanced
            // is the plain sum, 80.
            var food = new FoodInfo { Health = 50, Stamina = 20, Eitr = 10 };
            Assert.Equal(59f, food.Score(FoodPreference.Health));
            Assert.Equal(38f, food.Score(FoodPreference.Stamina));
            Assert.Equal(31f, food.Score(FoodPreference.Eitr));
            Assert.Equal(80f, food.Score(FoodPreference.Balanced));

            var w = new World();
            // The four stews score alike, so the picks go by longer burn time, and the 100 one is
            // left out of the three.
            foreach (var burn in new[] { 100, 400, 200, 300 }) w.Bag(w.Item("Stew" + burn, 10, 10, 0, burn), 1);
            Assert.Equal(new[] { "Stew400", "Stew300", "Stew200" }, Pantry.Compute(true).Picks.Select(p => p.Food.Prefab));
        }

        [Fact]
        public void TimeLeft_IsTruncatedOverTheFoodRate_AndStatsRoundOrDrop()
        {
            var w = new World();
            // At a food rate of 2, 251.8 left is 125.9 s, cut to 125 s, shown as 2m 05s; 118 gives
            // 59s. Health 29.5 rounds to 30, stamina 0.4 rounds to 0 and is dropped, and eitr 0.6
            // shows as 1.
            Game.m_foodRate = 2f;
            w.Eaten(w.Item("Porridge", 29.5f, 0.4f, 0.6f, 9999), 251.8f);
            w.Eaten(w.Item("Raspberry", 7, 20, 0, 9999), 118);

            var text = Plain(Press());

            Assert.Contains("Porridge  30 hp 1 eitr  2m 05s left", text);
            Assert.Contains("Raspberry  7 hp 20 st  59s left", text);
        }

        [Fact]
        public void Biome_UntranslatedShowsItsEnumName_NoneIsTheWilds_AndFillsTheFlavorLine()
        {
            var w = new World();
            var carrot = w.Item("Carrot", 10, 32);
            var porridge = w.Item("Porridge", 25, 25);
            w.Recipe(porridge, (carrot, 1));
            w.Recipe(w.Item("DeerStew", 45, 15), (carrot, 1), (w.Item("DeerMeat"), 1));
            w.Eaten(porridge, 100);
            w.Bag(carrot, 1);
            w.Player.m_biome = Heightmap.Biome.Mistlands;

            // Each seed's first two rolls, 0.25 and 0.11, pass over the general line and take the next rule.
            Random.InitState(1);
            var text = Plain(Press());
            // Mistlands has no word, so its enum name is shown.
            Assert.Contains("Odin's pick for the Mistlands\n", text);
            Assert.Contains("Odin would want 180 health from food here. That's 145 short.", text);
            Assert.Contains("Mistlands", text.Split('\n')[0]);

            // None is shown as the wilds, and with the same seed the flavour line names DeerStew.
            w.Player.m_biome = Heightmap.Biome.None;
            Random.InitState(1);
            text = Reopen();
            Assert.Contains("Odin's pick for the wilds\n", text);
            Assert.Contains("DeerStew", text.Split('\n')[0]);
        }
    }
}
