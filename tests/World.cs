using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The tests share the world, ObjectDB.instance, Player.m_localPlayer and the Plugin's settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OdinsPantry.Tests
{
    /// <summary>
    /// A small world laid out with the stand-ins, and the plug-in loaded into it as BepInEx would.
    /// Every item's word is its prefab name; the local player's ID is 1.
    /// </summary>
    internal sealed class World
    {
        public readonly ObjectDB Db;
        public readonly ZNetScene Scene;
        public readonly Player Player;
        public readonly Localization Words = new Localization();

        public World(string cfg = null)
        {
            Engine.Clear();
            Game.m_foodRate = 1f;
            Localization.instance = Words;
            var path = Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Delete(path);
            if (cfg != null) File.WriteAllText(path, cfg);

            Db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
            Scene = new GameObject("ZNetScene").AddComponent<ZNetScene>();
            new GameObject("Game").AddComponent<Game>().m_playerProfile.m_playerID = 1;
            new GameObject("TextViewer").AddComponent<TextViewer>();
            Player = new GameObject("Player").AddComponent<Player>();
            (Player.m_baseHP, Player.m_baseStamina, Player.m_biome) = (25, 50, Heightmap.Biome.Meadows);
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        /// <summary>An item prefab registered in ObjectDB. Anything with food stats is a consumable.</summary>
        public ItemDrop Item(string prefab, float health = 0, float stamina = 0, float eitr = 0, float burn = 600)
        {
            var drop = Engine.Prefab(prefab).AddComponent<ItemDrop>();
            var s = drop.m_itemData.m_shared;
            s.m_name = "$item_" + prefab.ToLowerInvariant();
            s.m_itemType = health + stamina + eitr > 0 ? ItemDrop.ItemData.ItemType.Consumable : ItemDrop.ItemData.ItemType.Material;
            (s.m_food, s.m_foodStamina, s.m_foodEitr, s.m_foodBurnTime) = (health, stamina, eitr, burn);
            drop.m_itemData.m_dropPrefab = drop.gameObject;
            Words.AddWord(s.m_name.Substring(1), prefab);
            Db.m_items.Add(drop.gameObject);
            return drop;
        }

        public static ItemDrop.ItemData Stack(ItemDrop item, int count)
            => new ItemDrop.ItemData { m_shared = item.m_itemData.m_shared, m_stack = count, m_dropPrefab = item.gameObject };

        public void Bag(ItemDrop item, int count) => Player.GetInventory().GetAllItems().Add(Stack(item, count));

        public void Eaten(ItemDrop item, float time)
        {
            var s = item.m_itemData.m_shared;
            Player.m_foods.Add(new Player.Food { m_name = item.name, m_item = Stack(item, 1), m_time = time, m_health = s.m_food, m_stamina = s.m_foodStamina, m_eitr = s.m_foodEitr });
        }

        public Recipe Recipe(ItemDrop food, params (ItemDrop item, int amount)[] needs)
        {
            var recipe = new Recipe { m_item = food, m_resources = needs.Select(n => new Piece.Requirement { m_resItem = n.item, m_amount = n.amount }).ToArray() };
            Db.m_recipes.Add(recipe);
            return recipe;
        }

        /// <summary>A chest placed at x metres from the player, who stands at the origin.</summary>
        public Container Chest(float x, params ItemDrop.ItemData[] items)
        {
            var chest = new GameObject("piece_chest_wood(Clone)").AddComponent<Container>();
            chest.transform.position = new Vector3(x, 0, 0);
            chest.GetInventory().GetAllItems().AddRange(items);
            return chest;
        }

        /// <summary>The hotkey down for one frame; what the text window then holds.</summary>
        public static string Press(KeyCode key = KeyCode.F7)
        {
            Engine.Frame(0.1f, key);
            return TextViewer.instance.Text;
        }

        /// <summary>The readout shut and opened again, without its markup.</summary>
        public static string Reopen()
        {
            if (TextViewer.instance.IsVisible()) Press();
            return Plain(Press());
        }

        public static string Plain(string text) => Regex.Replace(text, "<[^>]+>", "");
    }
}
