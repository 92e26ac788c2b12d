// Stand-in for Ancient Scepter: the plug-in and the item that swaps registered skills for their scepter versions.
using System.Collections.Generic;
using BepInEx;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AncientScepter
{
    [BepInPlugin(PluginGUID, "StandaloneAncientScepter", "1.1.1")]
    public class AncientScepterMain : BaseUnityPlugin
    {
        public const string PluginGUID = "com.DestroyedClone.AncientScepter";

        void Awake()
        {
            AncientScepterItem.instance = new AncientScepterItem();
            Logger.LogInfo("Ancient Scepter item registered.");
        }
    }

    public class AncientScepterItem
    {
        public static AncientScepterItem instance;

        private readonly List<(SkillDef def, string bodyName, SkillSlot slot, int variant)> registrations =
            new List<(SkillDef, string, SkillSlot, int)>();

        public ItemDef ItemDef { get; }

        // One hook for the process; it follows whichever item the latest plug-in load created.
        static AncientScepterItem()
        {
            CharacterBody.onBodyInventoryChangedGlobal += body => instance?.OnInventoryChanged(body);
        }

        public AncientScepterItem()
        {
            ItemDef = ScriptableObject.CreateInstance<ItemDef>();
            ItemDef.name = "AncientScepter";
            ItemCatalog.Register(ItemDef);
        }

        public bool RegisterScepterSkill(SkillDef replacingSkill, string targetBodyName, SkillSlot targetSlot, int targetVariant)
        {
            if (registrations.Exists(r => r.bodyName == targetBodyName && r.slot == targetSlot && r.variant == targetVariant))
                return false;
            registrations.Add((replacingSkill, targetBodyName, targetSlot, targetVariant));
            return true;
        }

        // A body holding the item gets the scepter skill while its slot has the registered variant.
        private void OnInventoryChanged(CharacterBody body)
        {
            var bodyName = BodyCatalog.GetBodyName(body.bodyIndex);
            bool held = body.inventory != null && body.inventory.GetItemCount(ItemDef) > 0;
            foreach (var r in registrations)
            {
                if (r.bodyName != bodyName || body.skillLocator == null) continue;
                var skill = body.skillLocator.GetSkill(r.slot);
                if (skill == null) continue;
                var variants = skill.skillFamily.variants;
                if (held && r.variant < variants.Length && skill.baseSkill == variants[r.variant].skillDef)
                    skill.SetSkillOverride(this, r.def, GenericSkill.SkillOverridePriority.Upgrade);
                else
                    skill.UnsetSkillOverride(this, r.def, GenericSkill.SkillOverridePriority.Upgrade);
            }
        }
    }
}
