/*
 * Builds the Risk of Options settings page from the plugin's config. It sets an icon and a
 * description, then walks every config key and adds a checkbox, slider or text field by entry
 * type. Entries of any other type get no control. Slider ranges come from the key, plus SliderMax.
 */
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.Options;
using RiskOfOptions.OptionConfigs;
using UnityEngine;

namespace Cinderwake
{
    // Builds the mod's Risk of Options settings page from the plugin's config entries:
    // CheckBox for bools, Slider for floats, input field for strings.
    internal static class CinderwakeOptions
    {
        /// <summary>
        /// Keeps Setup from being inlined into its caller, so the RiskOfOptions types are resolved
        /// only when Setup itself runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void Setup(CinderwakePlugin plugin)
        {
            // Without a portrait, the page keeps its default icon.
            if (plugin.portrait != null)
                ModSettingsManager.SetModIcon(plugin.portrait);

            ModSettingsManager.SetModDescription(
                "Cinderwake, Wanderer of the Blue Flame: a high-mobility whip survivor. " +
                "Settings marked 'requires a restart' apply on the next launch.");

            foreach (ConfigDefinition def in plugin.Config.Keys)
            {
                ConfigEntryBase entry = plugin.Config[def];

                if (entry is ConfigEntry<bool> boolEntry)
                {
                    ModSettingsManager.AddOption(new CheckBoxOption(boolEntry));
                    continue;
                }

                if (entry is ConfigEntry<float> floatEntry)
                {
                    // YOffset is the only key whose slider goes below zero, down to -2. All other
                    // sliders start at 0.
                    ModSettingsManager.AddOption(new SliderOption(floatEntry,
                        new SliderConfig
                        {
                            min = def.Key == "YOffset" ? -2f : 0f,
                            max = SliderMax(def, floatEntry.Value),
                        }));
                    continue;
                }

                if (entry is ConfigEntry<string> stringEntry)
                {
                    ModSettingsManager.AddOption(new StringInputFieldOption(stringEntry));
                }
            }
        }

        // Slider upper bound per section and key; otherwise headroom above the current value.
        private static float SliderMax(ConfigDefinition def, float current)
        {
            // Checks run in order, so BaseHealth must be tested before the general Stats rule.
            if (def.Section == "HUD" && def.Key == "BottomOffset") return 1000f;
            if (def.Section == "Stats" && def.Key == "BaseHealth") return 400f;
            if (def.Section == "Stats") return 40f;
            if (def.Section == "Model") return 3f;
            // This rule applies in any section not matched above.
            if (def.Key.EndsWith("Cooldown") || def.Key.EndsWith("Duration")) return 30f;
            // Example: a current value of 12 gives max(20, 36) = 36, and a value of 5 gives 20.
            // The bound is fixed at Setup time and does not follow later changes.
            return Mathf.Max(20f, current * 3f);
        }
    }
}
