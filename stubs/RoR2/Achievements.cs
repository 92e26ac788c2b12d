// Stand-in for Risk of Rain 2 (RoR2, RoR2.Achievements): the local user, achievement registration and the achievement base; plain rules, not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2.Achievements;
using UnityEngine;

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier;

        /// <summary>
        /// The prerequisite and the lunar coin reward are dropped, unlike the game, which keeps
        /// both, so here no achievement waits on another and none pays coins.
        /// </summary>
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier,
            uint lunarCoinReward)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
        }
    }

    public static class AchievementManager
    {
        public static readonly List<string> granted = new List<string>();
    }

    public static class LocalUserManager
    {
        private static LocalUser user;
        private static readonly List<BaseAchievement> installed = new List<BaseAchievement>();

        public static LocalUser GetFirstLocalUser() => user;

        // Creates the user with a fresh profile and installs every class that carries
        // RegisterAchievement in the loaded assemblies.
        public static void Login()
        {
            Logout();
            user = new LocalUser();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var type in TypesOf(asm))
                {
                    RegisterAchievementAttribute attr;
                    try { attr = type.GetCustomAttribute<RegisterAchievementAttribute>(false); }
                    catch (Exception) { continue; }
                    if (attr == null || type.IsAbstract || !typeof(BaseAchievement).IsAssignableFrom(type)) continue;
                    try
                    {
                        var a = (BaseAchievement)Activator.CreateInstance(type);
                        a.localUser = user;
                        a.userProfile = user.userProfile;
                        a.identifier = attr.identifier;
                        a.unlockableRewardIdentifier = attr.unlockableRewardIdentifier;
                        installed.Add(a);
                        a.OnInstall();
                    }
                    catch (Exception e) { Debug.LogError("Achievement " + type.FullName + " failed to install: " + e); }
                }
        }

        public static void Logout()
        {
            foreach (var a in installed) a.OnUninstall();
            installed.Clear();
            user = null;
        }

        private static IEnumerable<Type> TypesOf(Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            catch (Exception) { return new Type[0]; }
        }
    }
}

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public LocalUser localUser;
        public UserProfile userProfile;
        public string identifier, unlockableRewardIdentifier;
        private BodyIndex requiredBodyIndex = BodyIndex.None;

        public bool meetsBodyRequirement { get; private set; }

        // Tracks the local user's body; with no required body the requirement is met at once.
        public virtual void OnInstall()
        {
            requiredBodyIndex = LookUpRequiredBodyIndex();
            if (requiredBodyIndex == BodyIndex.None) { meetsBodyRequirement = true; OnBodyRequirementMet(); return; }
            localUser.onBodyChanged += OnBodyChanged;
            OnBodyChanged();
        }

        public virtual void OnUninstall()
        {
            if (localUser != null) localUser.onBodyChanged -= OnBodyChanged;
            if (!meetsBodyRequirement) return;
            meetsBodyRequirement = false;
            OnBodyRequirementBroken();
        }

        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        protected virtual void OnBodyRequirementMet() { }
        protected virtual void OnBodyRequirementBroken() { }

        private void OnBodyChanged()
        {
            var body = localUser.cachedBody;
            bool meets = body != null && body.bodyIndex == requiredBodyIndex;
            if (meets == meetsBodyRequirement) return;
            meetsBodyRequirement = meets;
            if (meets) OnBodyRequirementMet(); else OnBodyRequirementBroken();
        }

        // Once per profile: records the achievement and unlocks its reward.
        public void Grant()
        {
            // The grant takes effect within this call, unlike the game, whose Grant only marks the
            // achievement so that the user's achievement manager applies it on a later update.
            if (userProfile == null || userProfile.HasAchievement(identifier)) return;
            userProfile.achievements.Add(identifier);
            userProfile.GrantUnlockable(UnlockableCatalog.GetUnlockableDef(unlockableRewardIdentifier));
            AchievementManager.granted.Add(identifier);
        }
    }
}
