/*
 * Opens and closes a pantry readout in the game's text window on a configurable key, and keeps it
 * current while it stays open. Awake binds every setting into static entries that the other
 * classes and the tests read and change. Update runs each frame and does nothing until a local
 * player and the text viewer exist. Opening computes a fresh result and picks a remark once. While
 * the readout stays up, it is recomputed and redrawn about once a second with that same remark,
 * and a second press hides it.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace OdinsPantry
{
    /// <summary>Which stat a food is ranked by. Balanced ranks by the plain sum.</summary>
    internal enum FoodPreference
    {
        Balanced,
        Health,
        Stamina,
        Eitr
    }

    /// <summary>
    /// Binds the settings, and on the hotkey shows the readout in the game's text window.
    /// </summary>
    [BepInPlugin(Guid, "Odin's Pantry", Version)]
    public class Plugin : BaseUnityPlugin
    {
        internal const string Guid = "odinspantry";
        internal const string Version = "1.0.0";

        internal static ManualLogSource Log;
        /// <summary>
        /// Static so the other classes and the tests can read and change them; all stay null until
        /// Awake has run.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> Hotkey;
        internal static ConfigEntry<bool> ShowFlavor;
        internal static ConfigEntry<bool> ShowBelly;
        internal static ConfigEntry<bool> ShowEatNow;
        internal static ConfigEntry<bool> ShowCookNow;
        internal static ConfigEntry<bool> ShowOneShort;
        internal static ConfigEntry<bool> ShowSuggestion;
        internal static ConfigEntry<int> MaxPerList;
        internal static ConfigEntry<float> SearchRadius;
        internal static ConfigEntry<FoodPreference> Preference;
        internal static ConfigEntry<bool> OnlyKnownRecipes;

        /// <summary>
        /// The flavour line is picked once when the readout opens, and kept while it refreshes.
        /// </summary>
        private string _remark;
        /// <summary>
        /// True only while this plug-in's readout is the one on screen.
        /// </summary>
        private bool _open;
        /// <summary>
        /// The Time.time at which an open readout is next redrawn.
        /// </summary>
        private float _nextRefresh;

        private void Awake()
        {
            Log = Logger;
            Hotkey = Config.Bind("General", "Hotkey", new KeyboardShortcut(KeyCode.F7), "Opens and closes the pantry.");
            ShowFlavor = Config.Bind("Sections", "ShowFlavor", true, "Show Odin's remark at the top.");
            ShowBelly = Config.Bind("Sections", "ShowBelly", true, "Show what is in your belly.");
            ShowEatNow = Config.Bind("Sections", "ShowEatNow", true, "Show what you can eat now.");
            ShowCookNow = Config.Bind("Sections", "ShowCookNow", true, "Show what you can cook now.");
            ShowOneShort = Config.Bind("Sections", "ShowOneShort", true, "Show recipes one ingredient short.");
            ShowSuggestion = Config.Bind("Sections", "ShowSuggestion", true, "Show Odin's three picks for the biome.");
            MaxPerList = Config.Bind("General", "MaxPerList", 8, "Rows shown in each list at most.");
            SearchRadius = Config.Bind("General", "SearchRadius", 20f, "Chests within this many metres are counted.");
            Preference = Config.Bind("General", "Preference", FoodPreference.Balanced, "The stat foods are ranked by: Balanced, Health, Stamina or Eitr.");
            OnlyKnownRecipes = Config.Bind("General", "OnlyKnownRecipes", false, "Leave out recipes you have not learned.");
        }

        private void Update()
        {
            var viewer = TextViewer.instance;
            // Without a player or a viewer the hotkey is ignored, and _open keeps its value.
            if (Player.m_localPlayer == null || viewer == null) return;
            // Closed some other way, the readout is no longer showing.
            _open = _open && viewer.IsVisible();

            if (Hotkey.Value.IsDown())
            {
                if (_open)
                {
                    viewer.Hide();
                    _open = false;
                    return;
                }
                var result = Pantry.Compute(true);
                if (result == null) return;
                // The remark is picked only here, so a refresh keeps the same line; a null result
                // above leaves the readout closed with no new remark.
                _remark = FlavorText.Pick(result);
                Show(viewer, result);
            }
            // Once a second, so the time left counts down.
            else if (_open && Time.time >= _nextRefresh)
            {
                var result = Pantry.Compute(false);
                // A null result on refresh leaves the old text and does not move _nextRefresh, so
                // the refresh is tried again on the next frame.
                if (result != null) Show(viewer, result);
            }
        }

        private void Show(TextViewer viewer, PantryResult result)
        {
            viewer.ShowText(TextViewer.Style.Rune, PantryText.Title(), PantryText.Body(result, _remark), false);
            _open = true;
            // Shown at 0.5 s, the next redraw comes on the first frame at or after 1.5 s.
            _nextRefresh = Time.time + 1f;
        }
    }
}
