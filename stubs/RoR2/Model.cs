// Stand-in for Risk of Rain 2 (RoR2): model locator, character model, child locator, skins and skin controller; plain rules, not the game.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    // Each LateUpdate the listed renderers get their default material, and are hidden while
    // invisibilityCount > 0.
    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public int invisibilityCount;

        /// <summary>
        /// Only each renderer's enabled state and default material are applied here:
        /// defaultShadowCastingMode and ignoreOverlays are never read, while the game's
        /// CharacterModel also sets each renderer's shadow casting mode and draws overlays.
        /// </summary>
        private void LateUpdate()
        {
            if (baseRendererInfos == null) return;
            foreach (var info in baseRendererInfos)
            {
                if (info.renderer == null) continue;
                info.renderer.enabled = invisibilityCount <= 0;
                if (info.defaultMaterial != null) info.renderer.sharedMaterial = info.defaultMaterial;
            }
        }
    }

    public class ChildLocator : MonoBehaviour
    {
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        private NameTransformPair[] transformPairs;

        /// <summary>
        /// The pairs are only stored, and this stub gives no way to look a child up by name, which
        /// the game's ChildLocator offers through FindChild.
        /// </summary>
        internal void SetPairs(NameTransformPair[] pairs) => transformPairs = pairs;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];

        public void ApplySkin(int skinIndex)
        {
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length || skins[skinIndex] == null) return;
            skins[skinIndex].Apply(gameObject);
        }
    }

    // A skin names renderers and objects under its rootObject; Apply finds the same places (by
    // child position) under the model it is applied to, which may be a spawned copy.
    public class SkinDef : ScriptableObject
    {
        public SkinDef[] baseSkins;
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public SkinDefParams skinDefParams;
        public CharacterModel.RendererInfo[] rendererInfos;

        /// <summary>
        /// Mesh, projectile ghost and minion skin replacements are never applied by this stub, and
        /// baseSkins is never read, whereas the game's SkinDef also swaps the renderers' meshes.
        /// </summary>
        public void Apply(GameObject modelObject)
        {
            var root = rootObject != null ? rootObject.transform : null;
            var target = modelObject.transform;
            var infos = skinDefParams != null ? skinDefParams.rendererInfos : rendererInfos;
            if (infos != null && infos.Length > 0)
            {
                var mapped = new CharacterModel.RendererInfo[infos.Length];
                for (int i = 0; i < infos.Length; i++)
                {
                    mapped[i] = infos[i];
                    var t = infos[i].renderer != null ? Remap(root, target, infos[i].renderer.transform) : null;
                    var r = t != null ? t.GetComponent<Renderer>() : null;
                    mapped[i].renderer = r;
                    if (r == null) continue;
                    r.sharedMaterial = mapped[i].defaultMaterial;
                }
                var model = modelObject.GetComponent<CharacterModel>();
                if (model != null) model.baseRendererInfos = mapped;
            }
            if (skinDefParams != null && skinDefParams.gameObjectActivations != null)
                foreach (var a in skinDefParams.gameObjectActivations)
                {
                    var t = a.gameObject != null ? Remap(root, target, a.gameObject.transform) : null;
                    if (t != null) t.gameObject.SetActive(a.shouldActivate);
                }
        }

        private static Transform Remap(Transform root, Transform target, Transform t)
        {
            if (root == null || root == target) return t;
            var path = new List<int>();
            for (var x = t; x != root; x = x.parent)
            {
                if (x == null) return t;
                path.Add(x.GetSiblingIndex());
            }
            var y = target;
            for (int i = path.Count - 1; i >= 0; i--)
            {
                if (path[i] >= y.childCount) return null;
                y = y.GetChild(path[i]);
            }
            return y;
        }
    }

    public class SkinDefParams : ScriptableObject
    {
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public struct MeshReplacement { }
        public struct ProjectileGhostReplacement { }
        public struct MinionSkinReplacement { }

        public CharacterModel.RendererInfo[] rendererInfos;
        public GameObjectActivation[] gameObjectActivations;
        public MeshReplacement[] meshReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
    }
}
