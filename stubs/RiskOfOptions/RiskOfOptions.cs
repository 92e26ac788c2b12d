// Stand-in for Risk of Options: the plug-in, ModSettingsManager with one page per mod, and the option types.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    [BepInPlugin(PluginGUID, "Risk Of Options", "2.8.0")]
    public class RiskOfOptionsPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.rune580.riskofoptions";

        /// <summary>
        /// Awake here only empties the page table, unlike the real plugin, which also sets up its
        /// settings screens.
        /// </summary>
        void Awake()
        {
            ModSettingsManager.Pages.Clear();
        }
    }

    public class ModPage
    {
        public Sprite icon;
        public string description;
        public readonly List<BaseOption> options = new List<BaseOption>();
    }

    public static class ModSettingsManager
    {
        // Keyed by the GUID of the calling mod: the latest created plug-in of the calling assembly
        // (the one whose Awake runs).
        public static readonly Dictionary<string, ModPage> Pages = new Dictionary<string, ModPage>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetModIcon(Sprite icon) => PageOf(Assembly.GetCallingAssembly()).icon = icon;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetModDescription(string description) => PageOf(Assembly.GetCallingAssembly()).description = description;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddOption(BaseOption option) => PageOf(Assembly.GetCallingAssembly()).options.Add(option);

        private static ModPage PageOf(Assembly caller)
        {
            var info = Chainloader.PluginInfos.Values.LastOrDefault(p => p.Instance != null && p.Instance.GetType().Assembly == caller);
            var guid = info.Metadata.GUID;
            if (!Pages.TryGetValue(guid, out var page))
                Pages[guid] = page = new ModPage();
            return page;
        }
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class SliderConfig
    {
        public float min;
        public float max;
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        protected readonly ConfigEntryBase entry;

        protected BaseOption(ConfigEntryBase entry)
        {
            this.entry = entry;
        }

        public string Section => entry.Definition.Section;
        public string Key => entry.Definition.Key;

        // Stand-in only: a one-line text of the option, and setting its entry from typed text.
        public virtual string Describe() => $"[{Section}] {Key}: {Kind} = {entry.GetSerializedValue()}";
        public void Set(string value) => entry.BoxedValue = Parse(value);

        protected abstract string Kind { get; }
        protected abstract object Parse(string text);
    }

    public class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> configEntry) : base(configEntry) { }

        protected override string Kind => "checkbox";

        protected override object Parse(string text)
        {
            var t = text.Trim().ToLowerInvariant();
            return t == "1" || t == "on" || (t != "0" && t != "off" && bool.Parse(t));
        }
    }

    public class SliderOption : BaseOption
    {
        private readonly SliderConfig config;

        public SliderOption(ConfigEntry<float> configEntry, SliderConfig config) : base(configEntry)
        {
            this.config = config;
        }

        protected override string Kind =>
            "slider " + config.min.ToString(CultureInfo.InvariantCulture) + ".." + config.max.ToString(CultureInfo.InvariantCulture);

        protected override object Parse(string text) =>
            Mathf.Clamp(float.Parse(text.Trim(), CultureInfo.InvariantCulture), config.min, config.max);
    }

    public class StringInputFieldOption : BaseOption
    {
        public StringInputFieldOption(ConfigEntry<string> configEntry) : base(configEntry) { }

        protected override string Kind => "text";
        public override string Describe() => $"[{Section}] {Key}: text = \"{entry.BoxedValue}\"";
        protected override object Parse(string text) => text;
    }
}
