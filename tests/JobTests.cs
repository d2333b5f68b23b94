/*
 * Drives the plug-in end to end. Each test builds a World, presses the hotkey and checks the plain
 * text of the readout, one test per job. The settings are the static entries on Plugin, so a test
 * that changes one, such as OnlyKnownRecipes or MaxPerList, reopens the readout to see the effect.
 * The expected numbers follow from the items' health and stamina and are worked out beside each
 * test.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static OdinsPantry.Tests.World;

namespace OdinsPantry.Tests
{
    /// <summary>One test a job, through the plug-in as the loader and the game join it.</summary>
    public class JobTests
    {
        [Fact]
        public void Load_BindsEverySetting_AndTheCfgValueIsTheOneUsed()
        {
            // The cfg text moves the hotkey to F8 and the radius to 7, so the chest at 5 still
            // counts.
            var w = new World("[General]\nHotkey = F8\nSearchRadius = 7\n");
            w.Chest(5, Stack(w.Item("Raspberry", 7, 20), 1));

            // Every setting is written back, and the unset ones appear at their defaults in
            // invariant form, such as True, 8 and Balanced.
            var cfg = File.ReadAllText(Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg"));
            foreach (var key in new[] { "ShowFlavor = True", "ShowBelly", "ShowEatNow", "ShowCookNow", "ShowOneShort", "ShowSuggestion", "MaxPerList = 8", "Preference = Balanced", "OnlyKnownRecipes = False" })
                Assert.Contains(key, cfg);
            Assert.Contains("Hotkey = F8", cfg);
            Assert.Contains("SearchRadius = 7", cfg);

            // F7, the default, no longer opens anything once the file names F8.
            Assert.Null(Press(KeyCode.F7));
            Assert.EndsWith("Counting your bag and 1 chest within 7 m.", Plain(Press(KeyCode.F8)));
        }

        [Fact]
        public void Readout_OpensOnTheHotkey_RefreshesWithTheSameRemark_AndHidesOnTheNext()
        {
            var w = new World();
            var raspberry = w.Item("Raspberry", 7, 20);
            w.Bag(raspberry, 3);
            // A fixed seed makes the remark the same on every run.
            Random.InitState(1);

            var first = Press();
            Assert.Equal("Odin's Pantry", TextViewer.instance.Topic);
            Assert.Contains("Raspberry x3", Plain(first));

            w.Bag(raspberry, 2);
            // Half a second is short of the one-second refresh, so the very same string is still
            // shown.
            Engine.Frame(0.5f);
            Assert.Same(first, TextViewer.instance.Text);
            // At 1.1 s the readout is redrawn: the two added raspberries show as x5, and the first
            // line, the remark, is unchanged.
            Engine.Frame(0.6f);
            var again = TextViewer.instance.Text;
            Assert.Contains("Raspberry x5", Plain(again));
            Assert.Equal(first.Split('\n')[0], again.Split('\n')[0]);

            Press();
            Assert.False(TextViewer.instance.IsVisible());
        }

        [Fact]
        public void Belly_ShowsEachFoodWithItsTimeLeft_TheMaxStats_AndEmptySlots()
        {
            var w = new World();
            Game.m_foodRate = 0f;
            w.Eaten(w.Item("Raspberry", 7, 20, 0, 600), 100);
            w.Eaten(w.Item("CookedMeat", 30, 10, 0, 1200), 1100);

            var text = Plain(Press());

            // With a food rate of zero no food runs out. The max of 62 hp and 80 st is the foods'
            // 37 and 30 plus the player's base of 25 and 50. The raspberry, with 100 of 600 left,
            // may be topped up, while the meat, with 1100 of 1200 left, may not. The third slot
            // shows as empty.
            Assert.Contains("In your belly  max 62 hp 80 st\n", text);
            Assert.Contains("Raspberry  7 hp 20 st  never runs out, can top up\n", text);
            Assert.Contains("CookedMeat  30 hp 10 st  never runs out\n(empty)\n\n", text);
        }

        [Fact]
        public void ReadyToEat_SumsTheBagAndTheChestsInReach_BestFirst()
        {
            var w = new World();
            var meat = w.Item("CookedMeat", 30, 10, 0, 1200);
            var raspberry = w.Item("Raspberry", 7, 20);
            var mushroom = w.Item("Mushroom", 15, 15);
            var honey = w.Item("Honey", 8, 35);
            w.Eaten(meat, 1100);
            w.Bag(meat, 2);
            w.Bag(raspberry, 3);
            var mine = w.Chest(5, Stack(raspberry, 2), Stack(mushroom, 1));
            (mine.m_privacy, mine.m_creator) = (Container.PrivacySetting.Private, 1);
            // Every honey is left out: one sits in a tombstone, one lies beyond the 20 m radius,
            // one is inside a ward that permits only ID 2, and one is private to creator 2.
            w.Chest(5, Stack(honey, 1)).gameObject.AddComponent<TombStone>();
            w.Chest(25, Stack(honey, 1));
            w.Chest(8, Stack(honey, 1));
            var ward = new GameObject("guard_stone(Clone)").AddComponent<PrivateArea>();
            (ward.m_radius, ward.transform.position) = (2, new Vector3(8, 0, 0));
            ward.m_permitted.Add(2);
            var theirs = w.Chest(5, Stack(honey, 1));
            (theirs.m_privacy, theirs.m_creator) = (Container.PrivacySetting.Private, 2);

            var text = Plain(Press());

            // Raspberry sums the bag and the chest, 3 + 2. Rows go by the balanced sum, 40, 30 and
            // 27, and the eaten meat is marked.
            Assert.Contains("Ready to eat\nCookedMeat x2  30 hp 10 st  still in you\nMushroom x1  15 hp 15 st\nRaspberry x5  7 hp 20 st\n", text);
            Assert.DoesNotContain("Honey", text);
            Assert.EndsWith("Counting your bag and 1 chest within 20 m.", text);
        }

        [Fact]
        public void ReadyToCook_ListsFullRecipesWithTheirStation_AndStationConversions()
        {
            var w = new World();
            w.Words.AddWord("piece_cauldron", "Cauldron");
            w.Words.AddWord("piece_cookingstation", "Cooking station");
            var carrot = w.Item("Carrot", 10, 32);
            var mushroom = w.Item("Mushroom", 15, 15);
            var honey = w.Item("Honey", 8, 35);
            var raw = w.Item("RawMeat");
            var cooked = w.Item("CookedMeat", 30, 10);
            var cauldron = new GameObject("piece_cauldron(Clone)").AddComponent<CraftingStation>();
            cauldron.m_name = "$piece_cauldron";
            // Each craft gives two soups. Two mushrooms and 7 carrots allow min(2/1, 7/3) = 2
            // crafts, shown as x4.
            var soup = w.Recipe(w.Item("CarrotSoup", 15, 45), (mushroom, 1), (carrot, 3));
            (soup.m_amount, soup.m_craftingStation) = (2, cauldron);
            // Jam is listed with the station level it needs rather than left out.
            var jam = w.Recipe(w.Item("QueensJam", 14, 40), (honey, 1));
            (jam.m_craftingStation, jam.m_minStationLevel) = (cauldron, 2);
            var grill = Engine.Prefab("piece_cookingstation").AddComponent<CookingStation>();
            grill.m_name = "$piece_cookingstation";
            // Three raw meats on the grill's conversion give CookedMeat x3 with no recipe
            // involved.
            grill.m_conversion.Add(new CookingStation.ItemConversion { m_from = raw, m_to = cooked });
            w.Scene.m_prefabs.Add(grill.gameObject);
            w.Bag(mushroom, 2);
            w.Bag(carrot, 7);
            w.Bag(honey, 1);
            w.Bag(raw, 3);

            var text = Plain(Press());

            Assert.Contains("Ready to cook\nCarrotSoup x4  15 hp 45 st  Cauldron\nQueensJam x1  14 hp 40 st  needs Cauldron lv 2\nCookedMeat x3  30 hp 10 st  Cooking station\n", text);

            Plugin.OnlyKnownRecipes.Value = true;
            // Known recipes are keyed by the item's name token. The unlearned jam is dropped,
            // while the grill's conversion still shows.
            w.Player.m_knownRecipes.Add("$item_carrotsoup");
            text = Reopen();
            Assert.Contains("Ready to cook\nCarrotSoup x4", text);
            Assert.DoesNotContain("QueensJam", text);
            Assert.Contains("CookedMeat x3", text);
        }

        [Fact]
        public void OneShort_NamesTheFoodTheAmountAndTheMissingItem_NotTwoShort()
        {
            var w = new World();
            var carrot = w.Item("Carrot", 10, 32);
            // DeerStew has its carrot and lacks only 2 DeerMeat; Sausages lacks both of its items,
            // so it is not one short.
            w.Recipe(w.Item("DeerStew", 45, 15), (carrot, 1), (w.Item("DeerMeat"), 2));
            w.Recipe(w.Item("Sausages", 55, 18), (w.Item("Entrails"), 4), (w.Item("Thistle"), 4));
            w.Bag(carrot, 1);

            var text = Plain(Press());

            Assert.Contains("One ingredient short\nDeerStew  needs 2 DeerMeat\n", text);
            Assert.DoesNotContain("Sausages", text);
        }

        [Fact]
        public void OdinsPick_TheThreeBest_MarkedEatenOrCookFirst_WithTheirTotals()
        {
            var w = new World();
            var meat = w.Item("CookedMeat", 30, 10);
            var carrot = w.Item("Carrot", 10, 32);
            w.Recipe(w.Item("CarrotSoup", 15, 45), (carrot, 3));
            w.Eaten(meat, 500);
            w.Bag(meat, 1);
            w.Bag(carrot, 3);
            w.Bag(w.Item("Raspberry", 7, 20), 1);

            var text = Plain(Press());

            // Three carrots make one CarrotSoup (60 by the balanced sum), the best pick, so it is
            // to be cooked first. Carrot (42) and the eaten meat (40) follow, and raspberry (27)
            // is left out. The totals are 15 + 10 + 30 = 55 hp and 45 + 32 + 10 = 87 st.
            Assert.EndsWith("Odin's pick for the Meadows\nCarrotSoup  15 hp 45 st  cook first\nCarrot  10 hp 32 st\nCookedMeat  30 hp 10 st  eaten\nTogether: 55 hp 87 st\nEnough for the Meadows.", text);
        }

        [Fact]
        public void Flavor_InItalicsWithTheSetting_OfTheSituationsKind()
        {
            new World();
            Random.InitState(1);
            var line = Press().Split('\n')[0];

            // The remarks for having nothing in reach are read from a private field, and the shown
            // line must be one of them, quoted, in italics and in colour.
            var nothing = (string[])typeof(FlavorText).GetField("NothingInReach", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.Contains(nothing, l => line == "<i><color=#B9B3A8>\"" + l + "\"</color></i>");

            Plugin.ShowFlavor.Value = false;
            Assert.StartsWith("In your belly", Reopen());
        }

        [Fact]
        public void Settings_EachShowSettingRemovesItsSection_AndMaxPerListCutsAList()
        {
            var w = new World();
            var carrot = w.Item("Carrot", 10, 32);
            w.Recipe(w.Item("CarrotSoup", 15, 45), (carrot, 1));
            w.Recipe(w.Item("DeerStew", 45, 15), (carrot, 1), (w.Item("DeerMeat"), 1));
            w.Bag(carrot, 1);
            w.Bag(w.Item("Raspberry", 7, 20), 1);
            w.Bag(w.Item("Mushroom", 15, 15), 1);
            Press();

            // Each setting is turned off alone and then back on, so exactly one header is missing
            // each time.
            var sections = new[] { (Plugin.ShowBelly, "In your belly"), (Plugin.ShowEatNow, "Ready to eat"), (Plugin.ShowCookNow, "Ready to cook"), (Plugin.ShowOneShort, "One ingredient short"), (Plugin.ShowSuggestion, "Odin's pick") };
            foreach (var (setting, header) in sections)
            {
                setting.Value = false;
                var text = Reopen();
                Assert.DoesNotContain(header, text);
                Assert.All(sections.Where(s => s.Item2 != header), s => Assert.Contains(s.Item2, text));
                setting.Value = true;
            }

            Plugin.MaxPerList.Value = 1;
            // The count in brackets still covers all three foods, while the list shows only the
            // best, carrot at 42.
            Assert.Contains("Ready to eat  (3)\nCarrot x1  10 hp 32 st\n\n", Reopen());
        }
    }
}
