using RoR2;
using UnityEngine;

namespace Cinderwake
{
    /// <summary>
    /// The model's attach points, filled in by the plug-in from the bone names. Skills cast
    /// from the hands; the whip tip carries the trail and the chest and head take the aim bend.
    /// </summary>
    public class CinderwakeBones : MonoBehaviour
    {
        public Transform handL, handR, whipTip, chest, head;

        /// <summary>
        /// The hand's world position, or the body's core when the model or the bone is missing
        /// (e.g. a body whose model failed to attach still shoots from its core).
        /// </summary>
        public static Vector3 HandPos(CharacterBody body, bool left)
        {
            if (body == null) return Vector3.zero;
            Transform model = body.modelLocator != null ? body.modelLocator.modelTransform : null;
            // The bones sit on mdlCinderwake, a child of the base model root.
            CinderwakeBones bones = model != null ? model.GetComponentInChildren<CinderwakeBones>() : null;
            Transform hand = bones != null ? (left ? bones.handL : bones.handR) : null;
            return hand != null ? hand.position : body.corePosition;
        }
    }
}
