// Stand-in for the game's own classes: only the members the plug-in calls, and the data an example
// or a test needs to lay out a world. The text window prints what it shows instead of drawing it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public float m_baseHP;
    public float m_baseStamina;
    /// <summary>Where the player stands.</summary>
    public Heightmap.Biome m_biome;
    public readonly List<Food> m_foods = new List<Food>();
    public readonly HashSet<string> m_knownRecipes = new HashSet<string>();
    private readonly Inventory m_inventory = new Inventory();

    /// <summary>The player placed in the world is the one at this machine.</summary>
    private void Awake() => m_localPlayer = this;

    public Heightmap.Biome GetCurrentBiome() => m_biome;
    public Inventory GetInventory() => m_inventory;
    public List<Food> GetFoods() => m_foods;
    public bool IsRecipeKnown(string name) => m_knownRecipes.Contains(name);

    public class Food
    {
        public string m_name;
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;

        /// <summary>Another helping goes down once less than half of the food's time is left.</summary>
        public bool CanEatAgain() => m_time < m_item.m_shared.m_foodBurnTime / 2f;
    }
}

public class PlayerProfile
{
    public long m_playerID;
    public long GetPlayerID() => m_playerID;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    /// <summary>How fast food burns; zero stops it.</summary>
    public static float m_foodRate = 1f;
    public PlayerProfile m_playerProfile = new PlayerProfile();

    private void Awake() => instance = this;

    public PlayerProfile GetPlayerProfile() => m_playerProfile;
}

public class Localization
{
    public static Localization instance;
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public void AddWord(string key, string text) => m_words[key] = text;

    /// <summary>A $token becomes its word; one with no translation comes back in brackets.</summary>
    public string Localize(string text)
    {
        if (!text.StartsWith("$")) return text;
        var key = text.Substring(1);
        return m_words.TryGetValue(key, out var word) ? word : "[" + key + "]";
    }
}

public class Heightmap
{
    public enum Biome { None, Meadows, BlackForest, Swamp, Ocean, Mountain, Plains, Mistlands, AshLands, DeepNorth }
}

public static class Utils
{
    /// <summary>The prefab's name, without the "(Clone)" that a placed copy carries.</summary>
    public static string GetPrefabName(string name)
    {
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();
    public List<ItemDrop.ItemData> GetAllItems() => m_items;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public GameObject m_dropPrefab;

        public enum ItemType { Material, Consumable }

        public class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(p => p != null && p.name == name);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() => instance = this;
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public bool m_requireOnlyOneIngredient;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;

        /// <summary>The stand-in has no upgrades: every quality level takes m_amount.</summary>
        public int GetAmount(int qualityLevel) => m_amount;
    }
}

public class CookingStation : MonoBehaviour
{
    public string m_name;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name;
    /// <summary>The level its upgrades have brought it to.</summary>
    public int m_level = 1;

    /// <summary>The nearest placed station of that name within range, or null.</summary>
    public static CraftingStation FindClosestStationInRange(string name, Vector3 point, float range)
        => UnityEngine.Object.FindObjectsByType<CraftingStation>(FindObjectsSortMode.None)
            .Where(s => s.m_name == name && Vector3.Distance(s.transform.position, point) <= range)
            .OrderBy(s => Vector3.Distance(s.transform.position, point))
            .FirstOrDefault();

    public int GetLevel(bool checkExtensions = true) => m_level;
}

public class Container : MonoBehaviour
{
    public enum PrivacySetting { Private, Group, Public }

    public bool m_checkGuardStone = true;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    /// <summary>The player who built it.</summary>
    public long m_creator;
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;

    /// <summary>A private chest opens for the one who built it alone.</summary>
    private bool CheckAccess(long playerID) => m_privacy != PrivacySetting.Private || playerID == m_creator;
}

public class TombStone : MonoBehaviour { }

/// <summary>A ward.</summary>
public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10f;
    /// <summary>The players it lets in, its owner among them.</summary>
    public readonly List<long> m_permitted = new List<long>();

    /// <summary>False when the point lies under a ward that does not permit the local player.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long me = Game.instance != null ? Game.instance.GetPlayerProfile().GetPlayerID() : 0L;
        return UnityEngine.Object.FindObjectsByType<PrivateArea>(FindObjectsSortMode.None)
            .All(w => Vector3.Distance(w.transform.position, point) > w.m_radius + radius || w.m_permitted.Contains(me));
    }
}

/// <summary>The game's text window. It keeps what it shows, and prints it without the markup.</summary>
public class TextViewer : MonoBehaviour
{
    public enum Style { Rune, Intro, Raven }

    public static TextViewer instance;
    private bool m_visible;

    public string Topic { get; private set; }
    public string Text { get; private set; }

    private void Awake() => instance = this;

    public void ShowText(Style style, string topic, string text, bool autoHide)
    {
        Topic = topic;
        Text = text;
        m_visible = true;
        Console.WriteLine(topic + "\n" + Regex.Replace(text, "<[^>]+>", "") + "\n");
    }

    public bool IsVisible() => m_visible;

    public void Hide() => m_visible = false;
}
