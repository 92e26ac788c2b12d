// Stand-in for the Unity engine (UnityEngine): an Animator that records layers, parameters and triggers, writes the model's pose and plays its clips' events; a plain engine, not a renderer.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public class Animator : Behaviour
    {
        private class Clip { public string name; public float length; public string[] conditions; }
        private class ClipEvent { public string clip, function, arg; public float time; }

        private List<string> layers = new List<string>();
        private List<float> weights = new List<float>();
        private List<AnimatorControllerParameter> declared = new List<AnimatorControllerParameter>();
        private Dictionary<string, float> values = new Dictionary<string, float>();
        private List<Clip> clips = new List<Clip>();
        private List<ClipEvent> events = new List<ClipEvent>();
        private Dictionary<string, float> clipTimes = new Dictionary<string, float>();
        private List<Transform> bones = new List<Transform>();
        private List<Quaternion> pose = new List<Quaternion>();

        public float speed = 1f;
        public readonly List<string> firedTriggers = new List<string>();

        // Stand-in setup (what the controller asset would hold).
        public void AddLayer(string name) { layers.Add(name); weights.Add(layers.Count == 1 ? 1f : 0f); }
        public void AddParameter(string name, AnimatorControllerParameterType type) =>
            declared.Add(new AnimatorControllerParameter { name = name, type = type });
        public void AddClip(string name, float length, string[] conditions) =>
            clips.Add(new Clip { name = name, length = length, conditions = conditions });
        public void AddClipEvent(string clip, float time, string function, string arg) =>
            events.Add(new ClipEvent { clip = clip, time = time, function = function, arg = arg });
        // A bone of the model, with the rotation it was built with: the pose written each frame.
        public void AddBone(Transform bone) { bones.Add(bone); pose.Add(bone.localRotation); }

        public int layerCount => layers.Count;
        public string GetLayerName(int i) => layers[i];
        public int GetLayerIndex(string name) => layers.IndexOf(name);
        public float GetLayerWeight(int i) => i >= 0 && i < weights.Count ? weights[i] : 0f;
        public void SetLayerWeight(int i, float w) { if (i >= 0 && i < weights.Count) weights[i] = w; }
        public AnimatorControllerParameter[] parameters => declared.ToArray();

        // Values are kept for any name, declared or not.
        public void SetFloat(string name, float v) => values[name] = v;
        public void SetFloat(string name, float v, float dampTime, float deltaTime) =>
            values[name] = Mathf.Lerp(GetFloat(name), v, 1f - Mathf.Exp(-deltaTime / dampTime));
        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? v : 0f;
        public void SetBool(string name, bool v) => values[name] = v ? 1f : 0f;
        public bool GetBool(string name) => GetFloat(name) != 0f;
        public void SetTrigger(string name) { values[name] = 1f; firedTriggers.Add(name); }

        internal override bool Ticks => true;

        // Each frame after Update the pose is written, then each clip loops while all its bools
        // hold and its events whose time is crossed fire.
        internal override void Tick(float dt)
        {
            for (int i = 0; i < bones.Count; i++) bones[i].localRotation = pose[i];
            foreach (var clip in clips)
            {
                float from = clipTimes.TryGetValue(clip.name, out var t) ? t : 0f, to = from + dt * speed;
                if (!clip.conditions.All(GetBool) || speed <= 0f) { clipTimes[clip.name] = 0f; continue; }
                clipTimes[clip.name] = to % clip.length;
                foreach (var e in events.Where(e => e.clip == clip.name).ToArray())
                    for (float at = e.time; at < to; at += clip.length)
                        if (at >= from) gameObject.SendMessage(e.function, e.arg);
            }
        }
    }
}
