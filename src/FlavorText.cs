/*
 * Chooses one joke line to show alongside a PantryResult from Pantry.Compute. Pick runs a fixed
 * cascade of situations: a null result, an empty belly, nothing to eat or cook, a named food being
 * eaten, an all-foraged belly, health against the biome, a recipe one ingredient short, and the
 * configured preference. Most branches roll their own chance and fall through to the next on a
 * miss. Each line comes from Any, which picks uniformly from one of the read-only arrays. Only
 * that static data and Unity's global random generator are shared, so repeated calls on the same
 * result can give different lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OdinsPantry
{
    /// <summary>The words after the numbers. They are what everyone came about.</summary>
    internal static class FlavorText
    {
        /// <summary>
        /// The fallback pool. It serves a null result, the one-in-five roll at the top of Pick, and
        /// any call where every later roll misses.
        /// </summary>
        private static readonly string[] General = {
            "Three carrots is not a diet, it is a cry for help.",
            "A warrior marches on his stomach. Mostly because his legs have given up.",
            "Eat like the ravens are watching. They are.",
            "Valhalla has an endless feast. You are not in Valhalla yet.",
            "Food is armour you wear on the inside.",
            "Hunger is the only enemy that never misses.",
            "Odin has seen great warriors fall. Most of them had skipped lunch.",
            "A full belly fears no troll. An empty one fears a Greyling.",
            "The cauldron does not judge. Odin does.",
            "Nobody sings about the hero who ran out of stamina halfway up a hill.",
            "Eat, rest, then do something foolish. In that order.",
            "Eat the good stuff. You can't take it with you, and you will die a lot.",
            "If it can be stewed, stew it. If it can't, you aren't trying.",
            "Food in a chest helps nobody. Eat it or give it a name.",
            "Your chests are a museum of good intentions.",
            "Nothing rots here. You have no excuses.",
            "Huginn says you're hungry. Muninn says you were hungry yesterday too.",
            "Sharing is noble. Eating first is wiser.",
            "Odin keeps a pantry too. It is mostly mead.",
            "The best weapon in your inventory is the soup.",
            "Skipping meals doesn't make you faster. Ask the wolves.",
            "Hearty food, heavy blows. Light snacks, light coffins.",
            "You eat like someone who expects to respawn.",
            "The bees worked hard for that honey. Do something with it.",
            "Every boar you meet is a sausage that hasn't been told yet.",
            "Feasting is a skill. You are level one.",
            "An empty slot in your belly is a hole in your shield.",
            "A warm meal and a dry cloak: the two halves of courage.",
            "Some pantries are full of food. Yours is full of potential.",
            "Plan your meals like you plan your raids. Then plan your raids.",
            "Nobody ever lost a fight because they ate too well.",
            "Cook before you need to. Hunger makes poor cooks.",
            "Stew today, glory tomorrow.",
            "Trolls don't snack. That's why they're so angry.",
            "The ravens eat whatever they find. You can do better.",
            "Food fades. So do heroes who forget about it.",
            "Frigg packs Odin a lunch. Nobody packs yours.",
            "Thor once ate an entire ox before a wedding. Aim lower, but not much.",
            "You can't out-swing a bad diet.",
            "A cauldron is a shield you can eat out of.",
            "Odin traded an eye for wisdom. The wisdom was: eat properly.",
            "The serpent eats sailors. Sailors should eat the serpent first.",
            "Rations are for people with a plan. Do you have a plan?",
            "Hunger makes every hill a mountain and every mountain a grave.",
            "Seasoning is optional. Eating is not.",
            "The longhouse fire is for cooking. The sitting is a bonus.",
            "Respect the pot. The pot remembers.",
            "Your inventory is heavy and your belly is light. Fix one of them.",
            "There is no shame in seconds. There is shame in none.",
            "A good meal is the only buff the gods hand out for free.",
            "Greydwarfs eat stones. Be better than a Greydwarf.",
            "Even the dead in Valhalla stop fighting for dinner.",
            "Some say the way to a Viking's heart is through his stomach. Mostly it's an axe.",
            "Tend your hunger like a fire. Feed it before it goes out.",
            "A sharp axe and a full bowl. Nothing else matters before noon.",
        };

        /// <summary>
        /// Used only when the belly has no entries. Every call with an empty belly lands here
        /// unless there is also no food and the NothingInReach roll wins.
        /// </summary>
        private static readonly string[] EmptyBelly = {
            "Empty belly, empty swing. Eat something.",
            "Your stomach is making the noise a troll makes. See to it.",
            "Nothing in you but courage, and courage weighs nothing.",
            "Running on air and spite. Impressive. Stop it.",
            "That's the health of a chicken with ambitions.",
            "Even the Greydwarfs had breakfast.",
            "Odin can hear your stomach from Asgard.",
            "Out into the world on an empty stomach? Bold. Brief, but bold.",
        };

        /// <summary>
        /// Chosen when nothing is edible or fully cookable within reach. Recipes that are one
        /// ingredient short do not count as food here.
        /// </summary>
        private static readonly string[] NothingInReach = {
            "The pantry is bare. Even the mice have moved out.",
            "No food anywhere. Go and punch a boar.",
            "Nothing to eat, nothing to cook. The Meadows are full of berries, you know.",
            "Odin searched every chest. He found a feather and some regret.",
            "Somebody ate everything. Odin suspects you.",
            "Your chests are full of stone and wood. Neither one is dinner.",
            "Not a crumb. The ravens are disappointed in you.",
        };

        /// <summary>
        /// Reached only when every food in the belly has Forage set, meaning no recipe or cooking
        /// station conversion produces it.
        /// </summary>
        private static readonly string[] ForageOnly = {
            "Berries and mushrooms. Are you a warrior or a squirrel?",
            "Foraging is a fine start. A cauldron is a fine finish.",
            "That's a snack, not a meal. The trolls know the difference.",
            "All raw. Fire was invented for a reason.",
            "You've eaten like a deer. Deer get hunted.",
            "Picked straight off the bush. Odin admires your trust in nature.",
        };

        /// <summary>
        /// Needs a belly of exactly three entries whose summed health meets the biome's wanted
        /// value.
        /// </summary>
        private static readonly string[] WellFed = {
            "Three good meals in. Now go and make a mistake worth singing about.",
            "Well fed. Odin approves, briefly.",
            "Belly full, bars full. No more excuses.",
            "That's a proper Viking meal. Go and earn it.",
            "Too well fed to die stupidly. You'll find a way.",
            "Full to the brim. Walk it off on something dangerous.",
        };

        /// <summary>
        /// Each template takes one argument, {0}, which receives p.BiomeName, the localized biome
        /// name or "the wilds".
        /// </summary>
        private static readonly string[] Underfed = {
            "That much health won't last long in the {0}.",
            "The {0} eats people who eat like that.",
            "You're dressed for the {0} but eating for the Meadows.",
            "Odin wouldn't walk into the {0} on that menu, and Odin is a god.",
            "The {0} wants a bigger meal than you've got.",
            "Pack a lunch. The {0} isn't going to feed you. It's going to eat you.",
        };

        /// <summary>
        /// {0} receives the recipe's localized food name and {1} the localized name of the single
        /// missing ingredient. A template that leaves out {1} is still valid, because string.Format
        /// ignores unused arguments.
        /// </summary>
        private static readonly string[] OneShort = {
            "{0} is one {1} away. Go and find one.",
            "So close to {0}. All it wants is {1}.",
            "One {1} short of {0}. Tragic.",
            "Odin can smell the {0} already. It just needs {1}.",
            "You have nearly everything for {0}. Nearly is a sad word.",
        };

        /// <summary>
        /// Looked up with TryGetValue, so a preference with no entry here skips its branch instead
        /// of failing.
        /// </summary>
        private static readonly Dictionary<FoodPreference, string[]> ByPreference = new Dictionary<FoodPreference, string[]>
        {
            { FoodPreference.Health, new[] { "Health first. Good. You'll need it.", "Built to take a hit. Odin likes a sturdy plate." } },
            { FoodPreference.Stamina, new[] { "Built for running away. Respectable.", "All stamina. You'll go far, quickly, possibly screaming." } },
            { FoodPreference.Eitr, new[] { "Mages eat their greens. Then they set things on fire.", "Eitr for supper. Your staff thanks you." } },
        };

        // Lines for specific foods, keyed by prefab name.
        private static readonly Dictionary<string, string[]> ByFood = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Carrot", new[] { "Three carrots is not a diet, it is a cry for help.", "Raw carrot. Good for the eyes. Odin has one left, and it agrees." } },
            { "Raspberry", new[] { "Raspberries. A handful of red hope.", "Raspberries. Lovely. Now eat a meal." } },
            { "Blueberries", new[] { "Blueberries. Purple tongue, weak swing." } },
            { "Cloudberry", new[] { "Cloudberries. Cold, tart and hardly a meal." } },
            { "Mushroom", new[] { "Mushrooms. Hopefully the red ones." } },
            { "MushroomYellow", new[] { "Yellow mushrooms. Bold choice. Odin respects it." } },
            { "Honey", new[] { "Straight honey. The bees are furious and you are sticky." } },
            { "CookedMeat", new[] { "Boar, cooked. Never fails, never thrills." } },
            { "NeckTailGrilled", new[] { "Grilled neck tail. Crunchy. Don't ask which bit." } },
            { "QueensJam", new[] { "Queen's jam. Fit for royalty, eaten by you." } },
            { "CarrotSoup", new[] { "Carrot soup. Your mother would be proud." } },
            { "DeerStew", new[] { "Deer stew. Warm, thick and worth the antlers." } },
            { "Sausages", new[] { "Sausages. Best not to ask what's in them. Entrails. It's entrails." } },
            { "TurnipStew", new[] { "Turnip stew. The swamp tastes better than it smells." } },
            { "BlackSoup", new[] { "Black soup. It is black. It is soup. Odin has no further questions." } },
            { "SerpentStew", new[] { "Serpent stew. You beat the sea, and then you ate it." } },
            { "SerpentMeatCooked", new[] { "Cooked serpent. The sea's revenge will be slow." } },
            { "CookedWolfMeat", new[] { "Wolf meat. The pack would be appalled." } },
            { "WolfJerky", new[] { "Wolf jerky. Chewy enough to count as exercise." } },
            { "WolfMeatSkewer", new[] { "A wolf on a stick. The circle of life, with a stick." } },
            { "OnionSoup", new[] { "Onion soup. Your enemies will smell you coming." } },
            { "Eyescream", new[] { "Eyescream. Odin refuses to comment on the name." } },
            { "FishCooked", new[] { "Cooked fish. Simple, honest, slightly bony." } },
            { "LoxPie", new[] { "Lox pie. A meat pie the size of a shield. Perfect." } },
            { "FishWraps", new[] { "Fish wraps. Fancy. Did you use a napkin?" } },
            { "BloodPudding", new[] { "Blood pudding. Dark, rich and slightly alarming." } },
            { "Bread", new[] { "Bread. You waited for the oven. Patience is a weapon." } },
            { "CookedLoxMeat", new[] { "Lox meat. A whole beast's worth of chewing." } },
            { "CookedChickenMeat", new[] { "Chicken. Every hen is a warning to every rooster." } },
            { "CookedEgg", new[] { "A cooked egg. Small, but it had dreams." } },
            { "MeatPlatter", new[] { "A meat platter. Odin likes a warrior who thinks big." } },
            { "HoneyGlazedChicken", new[] { "Honey glazed chicken. Odin is jealous." } },
            { "MisthareSupreme", new[] { "Misthare supreme. Odin would trade an eye for it. He knows how." } },
            { "Salad", new[] { "A salad. In this world. Brave." } },
            { "MushroomOmelette", new[] { "Mushroom omelette. Breakfast of mages." } },
            { "YggdrasilPorridge", new[] { "Yggdrasil porridge. You're eating the World Tree. Show some respect." } },
            { "SeekerAspic", new[] { "Seeker aspic. Wobbly, glowing and still faintly clicking." } },
            { "MagicallyStuffedShroom", new[] { "A stuffed shroom. It's magic, apparently." } },
            { "CookedBugMeat", new[] { "Cooked bug. Crunchy outside, regret inside." } },
            { "CookedHareMeat", new[] { "Hare. Fast in life, fast in the pan." } },
            { "CookedDeerMeat", new[] { "Venison. The deer never saw it coming. You never let it." } },
            { "Fiddleheadfern", new[] { "Fiddlehead fern. Eating the scenery now?" } },
        };

        /// <param name="p">The result. May be null, which gets a general line.</param>
        internal static string Pick(PantryResult p)
        {
            // One in five gets a general line whatever the situation.
            if (p == null || UnityEngine.Random.value < 0.2f) return Any(General);

            // Eat holds every food item counted in the inventory and the searched chests. Cook
            // holds recipes with nothing missing, plus station conversions whose input is on hand.
            // OneShort is left out on purpose, so being one ingredient short still counts as
            // having no food.
            bool noFood = p.Eat.Count == 0 && p.Cook.Count == 0;

            // With an empty belly, nothing below can apply. The ByFood, forage and health checks
            // all read Belly, so this branch always returns.
            if (p.Belly.Count == 0)
            {
                // Empty belly and nothing to fix it with is the worst of both.
                return noFood && UnityEngine.Random.value < 0.6f ? Any(NothingInReach) : Any(EmptyBelly);
            }
            // The 60% roll repeats the one above for a fed player whose pantry is empty. A miss
            // falls through to the belly-based lines.
            if (noFood && UnityEngine.Random.value < 0.6f) return Any(NothingInReach);

            // Something being eaten right now earns a line about that thing, when
            // there is one.
            var named = p.Belly.Where(b => ByFood.ContainsKey(b.Food.Prefab)).ToList();
            // Each gate draws a fresh Random.value, so chances multiply down the cascade. A belly
            // holding a named food reaches this 45% roll only after the 20% general roll has
            // missed, which gives 0.8 × 0.45 = 36% when food is in reach.
            if (named.Count > 0 && UnityEngine.Random.value < 0.45f)
                return Any(ByFood[named[UnityEngine.Random.Range(0, named.Count)].Food.Prefab]);

            // All() here runs on a belly already known to be non-empty. A belly of raspberries and
            // mushrooms would match, but one cooked meat would not.
            if (p.Belly.All(b => b.Food.Forage) && UnityEngine.Random.value < 0.7f) return Any(ForageOnly);

            // Judge a full belly against what the current biome wants.
            float health = p.Belly.Sum(b => b.Health);
            // Judges health only when a wanted value exists for the current biome. Otherwise both
            // the Underfed and WellFed checks are skipped.
            if (PantryText.TryGetHealthWanted(p.Biome, out float want))
            {
                // Example: with a wanted value of 90, the cutoff is 67.5. A belly summing to 60
                // health can draw an Underfed line, but one summing to 70 cannot.
                if (health < want * 0.75f && UnityEngine.Random.value < 0.6f)
                    return string.Format(Any(Underfed), p.BiomeName);
                // Summed health between 75% and 100% of the wanted value fits neither check. A
                // full three-slot belly at or above the wanted value is the only WellFed case.
                if (p.Belly.Count == 3 && health >= want && UnityEngine.Random.value < 0.6f)
                    return Any(WellFed);
            }

            // OneShort holds recipes with exactly one ingredient missing, because Pantry.Check
            // discards recipes with two or more missing.
            if (p.OneShort.Count > 0 && UnityEngine.Random.value < 0.4f)
            {
                // Integer Random.Range excludes its upper bound, so each index from 0 to Count-1
                // is equally likely.
                var o = p.OneShort[UnityEngine.Random.Range(0, p.OneShort.Count)];
                // MissingName is never null for OneShort entries, since Compute routes only
                // options with a missing name into that list.
                return string.Format(Any(OneShort), o.Food.Name, o.MissingName);
            }

            // The preference is read from config on every call, so a change applies to the next
            // line picked without rebuilding any table.
            if (ByPreference.TryGetValue(Plugin.Preference.Value, out var pref) && UnityEngine.Random.value < 0.25f)
                return Any(pref);

            // A branch that matched but lost its roll ends here too, so General is also the most
            // common line.
            return Any(General);
        }

        /// <summary>
        /// Random.Range(0, Length) gives an index from 0 to Length-1, which makes every line in the
        /// array equally likely to be chosen.
        /// </summary>
        private static string Any(string[] lines) => lines[UnityEngine.Random.Range(0, lines.Length)];
    }
}
