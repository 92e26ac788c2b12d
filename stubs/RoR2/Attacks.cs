// Stand-in for Risk of Rain 2 (RoR2): layers, hurt boxes, bullet and blast attacks, and the sound/effect/chat recorders; plain rules, not the game.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public struct LayerIndex
    {
        public readonly int intVal;
        private LayerIndex(int layer) { intVal = layer; }
        public LayerMask mask => 1 << intVal;

        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex entityPrecise = new LayerIndex(13);
    }

    // Sits on a SphereCollider on the entityPrecise layer under the body's model.
    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent => GetComponentInParent<HealthComponent>();

        // World centre and radius of the body's hurt box (a 1 m sphere at the core without one).
        internal static void Sphere(CharacterBody body, out Vector3 center, out float radius)
        {
            var box = body.mainHurtBox;
            var sphere = box != null ? box.GetComponent<SphereCollider>() : null;
            if (sphere == null) { center = body.corePosition; radius = 1f; return; }
            center = sphere.transform.position;
            var s = sphere.transform.lossyScale;
            radius = sphere.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        internal static bool IsTarget(CharacterBody body, CharacterBody attacker, TeamIndex team)
        {
            if (body == null || body == attacker) return false;
            var hc = body.healthComponent;
            if (hc == null || !hc.alive) return false;
            return team == TeamIndex.None || TeamComponent.GetTeam(body) != team;
        }
    }

    // Hits bodies of other teams whose hurt box comes within `radius` of the ray. The world always
    // stops the ray; with entityPrecise in stopperMask only the first body is hit.
    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet }

        public GameObject owner, weapon, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float minSpread, maxSpread, maxDistance, radius, damage, force, procCoefficient;
        public uint bulletCount;
        public bool isCrit, smartCollision;
        public DamageType damageType;
        public LayerMask stopperMask = (int)LayerIndex.world.mask | (int)LayerIndex.entityPrecise.mask;
        public FalloffModel falloffModel;

        public void Fire()
        {
            var ownerBody = owner != null ? owner.GetComponent<CharacterBody>() : null;
            var team = TeamComponent.GetTeam(ownerBody);
            bool stopAtBody = ((int)stopperMask & (int)LayerIndex.entityPrecise.mask) != 0;
            for (uint n = 0; n < bulletCount; n++)
            {
                var dir = Spread(aimVector.normalized);
                float limit = maxDistance;
                if (Physics.Raycast(origin, dir, out var wall, maxDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    limit = wall.distance;
                var hits = new List<KeyValuePair<float, CharacterBody>>();
                foreach (var body in CharacterBody.instancesList.ToArray())
                {
                    if (!HurtBox.IsTarget(body, ownerBody, team)) continue;
                    HurtBox.Sphere(body, out var c, out var r);
                    float t = Vector3.Dot(c - origin, dir);
                    if (t < -r || t - r > limit) continue;
                    if ((c - (origin + dir * Mathf.Max(0f, t))).magnitude > radius + r) continue;
                    hits.Add(new KeyValuePair<float, CharacterBody>(Mathf.Max(0f, t), body));
                }
                hits.Sort((a, b) => a.Key.CompareTo(b.Key));
                if (stopAtBody && hits.Count > 1) hits.RemoveRange(1, hits.Count - 1);
                foreach (var hit in hits)
                {
                    // Force, proc coefficient and hit position are left out of the DamageInfo,
                    // unlike the game's bullet attack, which passes them on so knockback and
                    // on-hit effects apply.
                    hit.Value.healthComponent.TakeDamage(new DamageInfo
                    {
                        attacker = owner, damage = damage * Falloff(hit.Key), crit = isCrit, damageType = damageType,
                    });
                    // The effect data carries no hit position, unlike the game, which places the
                    // effect where the bullet struck.
                    if (hitEffectPrefab != null) EffectManager.SpawnEffect(hitEffectPrefab, new EffectData(), true);
                }
            }
        }

        private float Falloff(float distance)
        {
            if (falloffModel == FalloffModel.None || distance <= 25f) return 1f;
            return Mathf.Lerp(1f, 0.5f, (distance - 25f) / 35f);
        }

        private Vector3 Spread(Vector3 dir)
        {
            if (maxSpread <= 0f) return dir;
            var side = Vector3.Cross(dir, Mathf.Abs(dir.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
            side = Quaternion.AngleAxis(Random.Range(0f, 360f), dir) * side;
            return Quaternion.AngleAxis(Random.Range(minSpread, maxSpread), side) * dir;
        }
    }

    // Hits bodies of other teams whose hurt box touches the sphere (position, radius).
    public class BlastAttack
    {
        public enum FalloffModel { None }
        public struct Result { public int hitCount; }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position, bonusForce;
        public float baseDamage, baseForce, radius, procCoefficient;
        public FalloffModel falloffModel;
        public bool crit;
        public DamageType damageType;
        public AttackerFiltering attackerFiltering;

        public Result Fire()
        {
            var result = new Result();
            var attackerBody = attacker != null ? attacker.GetComponent<CharacterBody>() : null;
            foreach (var body in CharacterBody.instancesList.ToArray())
            {
                if (!HurtBox.IsTarget(body, attackerBody, teamIndex)) continue;
                HurtBox.Sphere(body, out var c, out var r);
                float distance = Mathf.Max(0f, Vector3.Distance(c, position) - r);
                if (distance > radius) continue;
                // Falloff, force, proc coefficient and attackerFiltering are not used here, unlike
                // the game's blast attack, which applies them to each victim.
                body.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker, damage = baseDamage, crit = crit, damageType = damageType,
                });
                result.hitCount++;
            }
            return result;
        }
    }

    public static class Util
    {
        public static readonly List<string> playedSounds = new List<string>();

        /// <summary>
        /// Records the sound string instead of playing it and always returns 0, unlike the game,
        /// which posts the event to its sound engine and returns a playing id.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (!string.IsNullOrEmpty(soundString)) playedSounds.Add(soundString);
            return 0u;
        }

        public static bool CheckRoll(float percentChance) => percentChance > 0f && Random.Range(0f, 100f) < percentChance;
    }

    public class EffectData
    {
        public Vector3 origin;
        public float scale;
    }

    public static class EffectManager
    {
        public static readonly List<string> spawned = new List<string>();

        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            // Only the prefab's name is recorded, unlike the game, which instantiates the effect
            // and sends it to clients when transmit is set.
            if (effectPrefab != null) spawned.Add(effectPrefab.name);
        }
    }

    public abstract class ChatMessageBase
    {
        public abstract string ConstructChatString();
    }

    public static class Chat
    {
        public static readonly List<string> log = new List<string>();

        public class SimpleChatMessage : ChatMessageBase
        {
            public string baseToken;
            public string[] paramTokens;

            public override string ConstructChatString()
            {
                // paramTokens must not be null here, unlike the game, which returns the plain base
                // string when there are no parameters.
                var args = new object[paramTokens.Length];
                for (int i = 0; i < args.Length; i++) args[i] = Language.GetString(paramTokens[i]);
                return Language.GetStringFormatted(baseToken, args);
            }
        }

        /// <summary>
        /// The message goes straight into the local log, unlike the game, which sends it over the
        /// network to every client.
        /// </summary>
        public static void SendBroadcastChat(ChatMessageBase message) => AddMessage(message.ConstructChatString());
        public static void AddMessage(string message) => log.Add(message);
    }
}
