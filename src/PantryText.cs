/*
 * Turns a PantryResult into rich-text lines with Unity color tags. Body fills one static
 * StringBuilder section by section, each section gated by a Plugin setting. Section, Note and
 * Count write to or format for that builder, and Where, Stats and Duration format single values.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace OdinsPantry
{
    internal static class PantryText
    {
        private const string HealthColor = "#FF8080";
        private const string StaminaColor = "#FFE680";
        private const string EitrColor = "#A8A8FF";
        private const string Heading = "orange";
        private const string FlavorColor = "#B9B3A8";
        private const string NoteColor = "#B0B0B0";

        /// <summary>
        /// Shared by Body and its helpers, and cleared at the start of each Body call.
        /// </summary>
        private static readonly StringBuilder Sb = new StringBuilder();

        /// <summary>
        /// Health from food that each biome calls for.
        /// </summary>
        private static readonly Dictionary<Heightmap.Biome, float> HealthWanted = new Dictionary<Heightmap.Biome, float>
        {
            { Heightmap.Biome.Meadows,      40f },
            { Heightmap.Biome.BlackForest,  70f },
            { Heightmap.Biome.Swamp,        100f },
            { Heightmap.Biome.Ocean,        100f },
            { Heightmap.Biome.Mountain,     120f },
            { Heightmap.Biome.Plains,       150f },
            { Heightmap.Biome.Mistlands,    180f },
            { Heightmap.Biome.AshLands,     220f },
            { Heightmap.Biome.DeepNorth,    220f }
        };

        /// <summary>
        /// Returns false for any biome not in the table, such as None.
        /// </summary>
        internal static bool TryGetHealthWanted(Heightmap.Biome biome, out float wanted)
        {
            return HealthWanted.TryGetValue(biome, out wanted);
        }

        internal static string Title() => "Odin's Pantry";

        /// <summary>
        /// The remark is shown quoted in italics only when flavor is on and the remark is not
        /// empty. max caps the rows in each list, and the full count appears beside a heading only
        /// when the list is longer.
        /// </summary>
        internal static string Body(PantryResult p, string remark)
        {
            Sb.Clear();
            int max = Plugin.MaxPerList.Value;

            if (Plugin.ShowFlavor.Value && !string.IsNullOrEmpty(remark))
                Sb.Append("<i><color=").Append(FlavorColor).Append(">\"").Append(remark).Append("\"</color></i>\n");

            if (Plugin.ShowBelly.Value)
            {
                // The maximum starts from the base values and adds each eaten food. Eitr starts at
                // zero because there is no base value for it.
                float hp = p.BaseHealth, st = p.BaseStamina, eitr = 0f;
                foreach (var b in p.Belly) { hp += b.Health; st += b.Stamina; eitr += b.Eitr; }
                Section("In your belly", $"<color={NoteColor}>max</color> {Stats(hp, st, eitr)}");
                foreach (var b in p.Belly)
                {
                    Sb.Append(b.Food.Name).Append("  ").Append(Stats(b.Health, b.Stamina, b.Eitr));
                    Sb.Append("  <color=").Append(NoteColor).Append('>').Append(Duration(b.SecondsLeft));
                    if (b.CanTopUp) Sb.Append(", can top up");
                    Sb.Append("</color>\n");
                }
                // Pads with "(empty)" lines up to three.
                for (int i = p.Belly.Count; i < 3; i++)
                    Sb.Append("<color=").Append(NoteColor).Append(">(empty)</color>\n");
            }

            if (Plugin.ShowEatNow.Value)
            {
                Section("Ready to eat", Count(p.Eat.Count, max));
                if (p.Eat.Count == 0) Note("Nothing edible in reach.");
                for (int i = 0; i < p.Eat.Count && i < max; i++)
                {
                    var e = p.Eat[i];
                    Sb.Append(e.Food.Name).Append(" <color=").Append(NoteColor).Append('>')
                      .Append('x').Append(e.Count).Append("</color>  ");
                    Sb.Append(Stats(e.Food.Health, e.Food.Stamina, e.Food.Eitr));
                    if (e.StillEaten) Sb.Append("  <color=").Append(NoteColor).Append(">still in you</color>");
                    Sb.Append('\n');
                }
            }

            if (Plugin.ShowCookNow.Value)
            {
                Section("Ready to cook", Count(p.Cook.Count, max));
                if (p.Cook.Count == 0) Note("Nothing you have every ingredient for.");
                for (int i = 0; i < p.Cook.Count && i < max; i++)
                {
                    var c = p.Cook[i];
                    Sb.Append(c.Food.Name).Append(" <color=").Append(NoteColor).Append('>')
                      .Append('x').Append(c.Batches * c.PerBatch).Append("</color>  ");
                    Sb.Append(Stats(c.Food.Health, c.Food.Stamina, c.Food.Eitr)).Append(Where(c));
                    Sb.Append('\n');
                }
            }

            // This section is left out entirely when empty, whereas the eat and cook sections show
            // a note instead.
            if (Plugin.ShowOneShort.Value && p.OneShort.Count > 0)
            {
                Section("One ingredient short", Count(p.OneShort.Count, max));
                for (int i = 0; i < p.OneShort.Count && i < max; i++)
                {
                    var c = p.OneShort[i];
                    Sb.Append(c.Food.Name).Append("  <color=").Append(NoteColor).Append('>')
                      .Append("needs ").Append(c.MissingAmount).Append(' ').Append(c.MissingName)
                      .Append("</color>\n");
                }
            }

            if (Plugin.ShowSuggestion.Value)
            {
                Section("Odin's pick for the " + p.BiomeName);
                if (p.Picks.Count == 0) Note("Nothing to pick from. Odin suggests foraging.");
                foreach (var pick in p.Picks)
                {
                    Sb.Append(pick.Food.Name).Append("  ");
                    Sb.Append(Stats(pick.Food.Health, pick.Food.Stamina, pick.Food.Eitr));
                    if (pick.InBelly) Sb.Append("  <color=").Append(NoteColor).Append(">eaten</color>");
                    else if (pick.NeedsCooking) Sb.Append("  <color=").Append(NoteColor).Append(">cook first</color>");
                    Sb.Append('\n');
                }
                if (p.Picks.Count > 0)
                {
                    Sb.Append("<color=").Append(NoteColor).Append(">Together: </color>")
                      .Append(Stats(p.PickHealth, p.PickStamina, p.PickEitr)).Append('\n');
                    // Compares only the picks' total, not what is already eaten. For example, 100
                    // wanted against 85 from the picks reads "15 short".
                    if (HealthWanted.TryGetValue(p.Biome, out var wanted))
                        Note(p.PickHealth >= wanted
                            ? "Enough for the " + p.BiomeName + "."
                            : $"Odin would want {wanted:0} health from food here. That's {wanted - p.PickHealth:0} short.");
                }
            }

            // The footer is left out when no chests were counted.
            if (p.ChestsSearched > 0)
                Sb.Append("<size=80%><color=").Append(NoteColor).Append(">Counting your bag and ")
                  .Append(p.ChestsSearched).Append(p.ChestsSearched == 1 ? " chest" : " chests")
                  .Append(" within ").Append(Plugin.SearchRadius.Value.ToString("0", CultureInfo.InvariantCulture))
                  .Append(" m.</color></size>");

            // Removes the newline left by the last section.
            return Sb.ToString().TrimEnd('\n');
        }

        private static void Section(string title, string aside = null)
        {
            // Puts a blank line before every heading except the first.
            if (Sb.Length > 0) Sb.Append('\n');
            Sb.Append("<color=").Append(Heading).Append("><b>").Append(title).Append("</b></color>");
            if (aside != null) Sb.Append("  ").Append(aside);
            Sb.Append('\n');
        }

        private static void Note(string text) => Sb.Append("<color=").Append(NoteColor).Append('>').Append(text).Append("</color>\n");
        /// <summary>
        /// Returns null when the list fits, so Section shows no aside.
        /// </summary>
        private static string Count(int count, int max) => count > max ? "<color=" + NoteColor + ">(" + count + ")</color>" : null;

        /// <summary>
        /// Returns empty when there is no station. The level is shown only above 1, and an absent
        /// or low-level station is shown in orange-red as "needs".
        /// </summary>
        private static string Where(CookOption o)
        {
            if (o.Station == null) return "";
            string lvl = o.StationLevel > 1 ? " lv " + o.StationLevel : "";
            string col = o.StationNearby ? NoteColor : "#FF9060";
            string txt = o.StationNearby ? o.Station + lvl : "needs " + o.Station + lvl;
            return "  <color=" + col + ">" + txt + "</color>";
        }

        /// <summary>
        /// Values under 0.5 would print as 0, so they are left out. showZero forces hp and st but
        /// not eitr.
        /// </summary>
        internal static string Stats(float health, float stamina, float eitr, bool showZero = false)
        {
            var parts = new List<string>(3);
            if (health >= 0.5f || showZero) parts.Add($"<color={HealthColor}>{health:0} hp</color>");
            if (stamina >= 0.5f || showZero) parts.Add($"<color={StaminaColor}>{stamina:0} st</color>");
            if (eitr >= 0.5f) parts.Add($"<color={EitrColor}>{eitr:0} eitr</color>");
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Truncates to whole seconds. For example, 125.7 gives "2m 05s left".
        /// </summary>
        private static string Duration(float seconds)
        {
            if (float.IsInfinity(seconds)) return "never runs out";
            int s = (int)seconds;
            return s >= 60 ? $"{s / 60}m {s % 60:00}s left" : $"{s}s left";
        }
    }
}
