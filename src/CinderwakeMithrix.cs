/*
 * Makes Mithrix broadcast chat lines during a fight when a player in the run uses the Cinderwake
 * body. Init hooks two global events: body starts for the two Brother bodies, and character
 * deaths. Each handler resolves body indices, resets the per-scene counters when the active scene
 * name changes, and then picks a line pool. Say chooses a random numbered variant and starts a
 * delayed coroutine on the plugin instance. AddTokens registers the localized text that those
 * token names point to.
 */
using System.Collections;
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Cinderwake
{
    // Mithrix speaks chat lines when a Cinderwake player faces him. Driven by body spawns,
    // deaths and scene changes. Server only.
    internal static class CinderwakeMithrix
    {
        /// <summary>
        /// None means "not resolved yet". Indices() looks up any index still at None again on its
        /// next call.
        /// </summary>
        private static BodyIndex brother = BodyIndex.None;
        /// <summary>
        /// Both Brother bodies count as Mithrix: the handlers test each event against both indices.
        /// </summary>
        private static BodyIndex brotherHurt = BodyIndex.None;
        private static BodyIndex cinderwake = BodyIndex.None;

        /// <summary>
        /// Name of the scene the counters below belong to. It starts as null, so the first event
        /// always resets them.
        /// </summary>
        private static string scene;
        /// <summary>
        /// Counts BrotherBody starts in the current scene. The first start selects the MEET pool
        /// and every later start selects RETURN.
        /// </summary>
        private static int brotherSpawns;
        /// <summary>
        /// These two flags limit the HURT and DEFEAT lines to once per scene. KILL has no such
        /// flag.
        /// </summary>
        private static bool hurtSpoken;
        private static bool endSpoken;

        /// <summary>
        /// One shared generator, so separate calls give different variant picks.
        /// </summary>
        private static readonly System.Random rng = new System.Random();

        // token prefix -> number of variants
        private static readonly Dictionary<string, int> pools = new Dictionary<string, int>
        {
            { "CINDERWAKE_MITHRIX_MEET_", 3 },
            { "CINDERWAKE_MITHRIX_RETURN_", 3 },
            { "CINDERWAKE_MITHRIX_HURT_", 2 },
            { "CINDERWAKE_MITHRIX_KILL_", 3 },
            { "CINDERWAKE_MITHRIX_DEFEAT_", 2 },
        };

        /// <summary>
        /// Adds handlers to global events. Each call subscribes them once more.
        /// </summary>
        internal static void Init()
        {
            CharacterBody.onBodyStartGlobal += OnBodyStart;
            GlobalEventManager.onCharacterDeathGlobal += OnDeath;
        }

        /// <summary>
        /// Only indices still at None are looked up, so each call retries the lookups that have not
        /// resolved.
        /// </summary>
        private static void Indices()
        {
            if (brother == BodyIndex.None) brother = BodyCatalog.FindBodyIndex("BrotherBody");
            if (brotherHurt == BodyIndex.None) brotherHurt = BodyCatalog.FindBodyIndex("BrotherHurtBody");
            if (cinderwake == BodyIndex.None) cinderwake = BodyCatalog.FindBodyIndex("CinderwakeBody");
        }

        // Encounter state is keyed to the active scene.
        private static void ResetIfNewScene()
        {
            // The scene is compared by name only, so reloading a scene with the same name keeps
            // the counters.
            string now = SceneManager.GetActiveScene().name;
            if (now == scene) return;
            scene = now;
            brotherSpawns = 0;
            hurtSpoken = false;
            endSpoken = false;
        }

        /// <summary>
        /// Passes if any player's master uses a body prefab named "CinderwakeBody", or currently
        /// has a live body with the Cinderwake index. It fails when there are no player instances.
        /// </summary>
        private static bool CinderwakeInRun()
        {
            foreach (PlayerCharacterMasterController pc in PlayerCharacterMasterController.instances)
            {
                if (pc == null || pc.master == null) continue;
                if (pc.master.bodyPrefab != null && pc.master.bodyPrefab.name == "CinderwakeBody")
                    return true;
                // The live-body check catches a master whose prefab name does not match but whose
                // spawned body does.
                CharacterBody body = pc.master.GetBody();
                if (body != null && body.bodyIndex == cinderwake) return true;
            }
            return false;
        }

        private static void OnBodyStart(CharacterBody body)
        {
            // Chat is broadcast from the server, so clients return here.
            if (!NetworkServer.active || body == null) return;
            Indices();
            // All other bodies leave here before the scene state is touched.
            if (body.bodyIndex != brother && body.bodyIndex != brotherHurt) return;

            // The reset must come before the counting below. Otherwise a new scene's first Mithrix
            // would be counted on top of the previous scene's total.
            ResetIfNewScene();
            if (!CinderwakeInRun()) return;

            if (body.bodyIndex == brother)
            {
                // Example: the first BrotherBody start in a scene makes brotherSpawns 1 and plays
                // MEET after 4.5 s. A second start makes it 2 and plays RETURN after 3.5 s.
                brotherSpawns++;
                if (brotherSpawns == 1) Say("CINDERWAKE_MITHRIX_MEET_", 4.5f);
                else Say("CINDERWAKE_MITHRIX_RETURN_", 3.5f);
            }
            else if (!hurtSpoken)
            {
                // The flag is set before Say, so a second BrotherHurtBody start in the same scene
                // is silent even if Say finds no plugin instance.
                hurtSpoken = true;
                Say("CINDERWAKE_MITHRIX_HURT_", 3f);
            }
        }

        private static void OnDeath(DamageReport report)
        {
            if (!NetworkServer.active || report == null || report.victimBody == null) return;
            Indices();
            // A death can be the first event after a scene change, so the reset runs here as well.
            ResetIfNewScene();

            CharacterBody victim = report.victimBody;
            CharacterBody attacker = report.attackerBody;

            // Any Cinderwake body killed by either Brother body gets a KILL line every time. No
            // run check is needed because the victim is Cinderwake itself.
            if (victim.bodyIndex == cinderwake && attacker != null &&
                (attacker.bodyIndex == brother || attacker.bodyIndex == brotherHurt))
            {
                Say("CINDERWAKE_MITHRIX_KILL_", 1.2f);
            }
            else if (victim.bodyIndex == brotherHurt && !endSpoken && CinderwakeInRun())
            {
                // DEFEAT plays only for the hurt form's death, once per scene, and only when a
                // Cinderwake player is present.
                endSpoken = true;
                Say("CINDERWAKE_MITHRIX_DEFEAT_", 2.5f);
            }
        }

        private static void Say(string pool, float delay)
        {
            // An unknown prefix says nothing.
            if (!pools.TryGetValue(pool, out int n)) return;
            if (CinderwakePlugin.Instance == null) return;
            // rng.Next(n) returns 0..n-1, so the suffix runs from 1 to n. With n = 3 the token is
            // MEET_1, MEET_2 or MEET_3, matching the names registered in AddTokens.
            string token = pool + (rng.Next(n) + 1);
            // The coroutine runs on the plugin's MonoBehaviour. Without an instance, nothing is
            // scheduled.
            CinderwakePlugin.Instance.StartCoroutine(SayLater(token, delay));
        }

        private static IEnumerator SayLater(string token, float delay)
        {
            yield return new WaitForSeconds(delay);
            // Server status is checked again after the wait, because it can change during the
            // delay.
            if (!NetworkServer.active) yield break;
            // The tokens have no format parameters, so the parameter array is empty.
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = token, paramTokens = new string[0] });
        }

        /// <summary>
        /// Each pool count in the pools dictionary must equal the number of suffixes registered
        /// here. Otherwise Say can pick a token with no text.
        /// </summary>
        internal static void AddTokens()
        {
            void L(string token, string line)
            {
                // Every line is wrapped in the same color, a 120% size and a "Mithrix: " prefix,
                // so the text below holds only the words.
                LanguageAPI.Add(token, "<color=#c6d5ff><size=120%>Mithrix: " + line + "</size></color>");
            }
            L("CINDERWAKE_MITHRIX_MEET_1", "Vestra's fire. I watched it burn from this moon for an age... and you carry it in a body of rags?");
            L("CINDERWAKE_MITHRIX_MEET_2", "A Keeper of Vestra III. Your kin knew never to touch it. You are not your kin.");
            L("CINDERWAKE_MITHRIX_MEET_3", "Thief of hearths. You brought a dead world's heart to my door.");
            L("CINDERWAKE_MITHRIX_RETURN_1", "Your flame gutters, thief. Stand still. Let it finish what you started.");
            L("CINDERWAKE_MITHRIX_RETURN_2", "Run, little ember. Running is all you have left.");
            L("CINDERWAKE_MITHRIX_RETURN_3", "How much of you is left under that hood? Less than when you arrived.");
            L("CINDERWAKE_MITHRIX_HURT_1", "I take what I please... but even I will not take what the flame has already eaten.");
            L("CINDERWAKE_MITHRIX_HURT_2", "Your world died for her. Was it worth it?");
            L("CINDERWAKE_MITHRIX_KILL_1", "Return to ash, Keeper.");
            L("CINDERWAKE_MITHRIX_KILL_2", "Vestra is dark. Join it.");
            L("CINDERWAKE_MITHRIX_KILL_3", "The flame outlives its thief.");
            L("CINDERWAKE_MITHRIX_DEFEAT_1", "Go then... burn out somewhere I cannot see.");
            L("CINDERWAKE_MITHRIX_DEFEAT_2", "That fire was never yours to carry, Keeper. It will remember that. You will not.");
        }
    }
}
