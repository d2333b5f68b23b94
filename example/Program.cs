// Does the loader's part and the game's, with the stand-ins in stubs/: lays out a small world,
// loads the plug-in the way BepInEx does, presses the hotkey for one frame, and the text window
// prints what it shows. Settings are read from BepInEx/config/odinspantry.cfg in this folder.
using System.Reflection;
using BepInEx;
using UnityEngine;

var words = new Localization();
// Made the shared instance before anything translates; Item below adds each item's word to it as
// the world is laid out.
Localization.instance = words;
words.AddWord("biome_blackforest", "Black Forest");
words.AddWord("piece_cauldron", "Cauldron");
words.AddWord("piece_cookingstation", "Cooking station");

var db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
var scene = new GameObject("ZNetScene").AddComponent<ZNetScene>();
new GameObject("Game").AddComponent<Game>().m_playerProfile.m_playerID = 1;
new GameObject("TextViewer").AddComponent<TextViewer>();

// Builds an item prefab, adds it to ObjectDB and registers its word. The token is "$item_" plus
// the lowercased prefab, so "CarrotSoup" gets "$item_carrotsoup", and the word is stored under
// "item_carrotsoup", without the dollar sign. Only an item with health or stamina above zero is a
// consumable; RawMeat, left at zero, is a material.
ItemDrop Item(string prefab, string word, float health = 0, float stamina = 0, float burn = 0)
{
    var drop = Engine.Prefab(prefab).AddComponent<ItemDrop>();
    var s = drop.m_itemData.m_shared;
    s.m_name = "$item_" + prefab.ToLowerInvariant();
    s.m_itemType = health + stamina > 0 ? ItemDrop.ItemData.ItemType.Consumable : ItemDrop.ItemData.ItemType.Material;
    (s.m_food, s.m_foodStamina, s.m_foodBurnTime) = (health, stamina, burn);
    // The drop prefab points back at this object, so a stack made from it can be traced to its
    // prefab.
    drop.m_itemData.m_dropPrefab = drop.gameObject;
    words.AddWord(s.m_name.Substring(1), word);
    db.m_items.Add(drop.gameObject);
    return drop;
}
// The stack shares the prefab's SharedData object rather than holding stats of its own.
ItemDrop.ItemData Stack(ItemDrop item, int count)
    => new ItemDrop.ItemData { m_shared = item.m_itemData.m_shared, m_stack = count, m_dropPrefab = item.gameObject };
void Cook(ItemDrop food, CraftingStation station, int level, params (ItemDrop item, int amount)[] needs)
{
    var recipe = new Recipe { m_item = food, m_craftingStation = station, m_minStationLevel = level,
        m_resources = needs.Select(n => new Piece.Requirement { m_resItem = n.item, m_amount = n.amount }).ToArray() };
    db.m_recipes.Add(recipe);
}

var raspberry = Item("Raspberry", "Raspberries", 7, 20, 600);
var blueberries = Item("Blueberries", "Blueberries", 8, 25, 600);
var carrot = Item("Carrot", "Carrot", 10, 32, 900);
var mushroom = Item("Mushroom", "Mushroom", 15, 15, 900);
var rawMeat = Item("RawMeat", "Boar meat");
var cookedMeat = Item("CookedMeat", "Cooked boar meat", 30, 10, 1200);
var deerMeat = Item("CookedDeerMeat", "Cooked deer meat", 35, 12, 1200);
var carrotSoup = Item("CarrotSoup", "Carrot soup", 15, 45, 1500);
var queensJam = Item("QueensJam", "Queen's jam", 14, 40, 1200);
var deerStew = Item("DeerStew", "Deer stew", 45, 15, 1500);

// This is only the prefab the recipes name; the cauldron within reach is the clone placed further
// down.
var cauldronPrefab = Engine.Prefab("piece_cauldron").AddComponent<CraftingStation>();
cauldronPrefab.m_name = "$piece_cauldron";
Cook(carrotSoup, cauldronPrefab, 1, (mushroom, 1), (carrot, 3));
Cook(queensJam, cauldronPrefab, 2, (raspberry, 8), (blueberries, 6));
Cook(deerStew, cauldronPrefab, 1, (blueberries, 1), (carrot, 1), (deerMeat, 1));

// The grill exists only among ZNetScene's prefabs, where its conversion of boar meat is found;
// none is placed in the world.
var grill = Engine.Prefab("piece_cookingstation").AddComponent<CookingStation>();
grill.m_name = "$piece_cookingstation";
grill.m_conversion.Add(new CookingStation.ItemConversion { m_from = rawMeat, m_to = cookedMeat });
scene.m_prefabs.Add(grill.gameObject);

var cauldron = new GameObject("piece_cauldron(Clone)").AddComponent<CraftingStation>();
cauldron.m_name = "$piece_cauldron";
cauldron.transform.position = new Vector3(3, 0, 0);

var player = new GameObject("Player").AddComponent<Player>();
(player.m_baseHP, player.m_baseStamina, player.m_biome) = (25, 50, Heightmap.Biome.BlackForest);
// m_time is what is left of the burn time: 200 of 600 here, and 1100 of 1200 for the meat.
player.m_foods.Add(new Player.Food { m_name = "Raspberry", m_item = Stack(raspberry, 1), m_time = 200, m_health = 7, m_stamina = 20 });
player.m_foods.Add(new Player.Food { m_name = "CookedMeat", m_item = Stack(cookedMeat, 1), m_time = 1100, m_health = 30, m_stamina = 10 });
player.GetInventory().GetAllItems().AddRange(new[] { Stack(raspberry, 10), Stack(carrot, 5), Stack(rawMeat, 2), Stack(mushroom, 3) });

// This chest is about 5.4 m from the player at the origin (the root of 5² + 2²), so it lies inside
// the default 20 m radius. The chest at 200 m does not, and its soup goes uncounted.
var near = new GameObject("piece_chest_wood(Clone)").AddComponent<Container>();
near.transform.position = new Vector3(5, 0, 2);
near.GetInventory().GetAllItems().AddRange(new[] { Stack(blueberries, 12), Stack(carrot, 4) });
var far = new GameObject("piece_chest_wood(Clone)").AddComponent<Container>();
far.transform.position = new Vector3(200, 0, 0);
far.GetInventory().GetAllItems().Add(Stack(carrotSoup, 5));

// BepInEx finds the plug-in class in its assembly and adds it to a new object.
var plugin = Assembly.Load("OdinsPantry").GetTypes()
    .First(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.GetCustomAttribute<BepInPlugin>() != null);
// Adding the component runs the plug-in's Awake, which binds its settings from the cfg.
new GameObject("BepInEx_Manager").AddComponent(plugin);

// One 0.02 s frame with F7 down; if the cfg names another hotkey, nothing opens.
Engine.Frame(0.02f, KeyCode.F7);
