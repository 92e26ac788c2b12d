// Stand-in for the Unity engine (UnityEngine): an Animator that records layers, parameters and triggers and plays the run clip's events; a plain engine, not a renderer.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
    }

    public class Animator : Behaviour
    {
        public const string RunClip = "run";
        public const float RunClipLength = 0.7f;

        private class ClipEvent { public string clip, function, arg; public float time; }

        private List<string> layers = new List<string>();
        private List<float> weights = new List<float>();
        private List<AnimatorControllerParameter> declared = new List<AnimatorControllerParameter>();
        private Dictionary<string, float> values = new Dictionary<string, float>();
        private List<ClipEvent> events = new List<ClipEvent>();
        private float runTime;

        public float speed = 1f;
        public readonly List<string> firedTriggers = new List<string>();

        // Stand-in setup (what the controller asset would hold).
        public void AddLayer(string name) { layers.Add(name); weights.Add(layers.Count == 1 ? 1f : 0f); }
        public void AddParameter(string name) => declared.Add(new AnimatorControllerParameter { name = name });
        public void AddClipEvent(string clip, float time, string function, string arg) =>
            events.Add(new ClipEvent { clip = clip, time = time, function = function, arg = arg });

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

        // The run clip loops while moving on the ground; events whose time is crossed fire.
        internal override void Tick(float dt)
        {
            if (!GetBool("isMoving") || !GetBool("isGrounded") || speed <= 0f) { runTime = 0f; return; }
            float from = runTime, to = runTime + dt * speed;
            runTime = to % RunClipLength;
            foreach (var e in events.Where(e => e.clip == RunClip).ToArray())
                for (float at = e.time; at < to; at += RunClipLength)
                    if (at >= from) gameObject.SendMessage(e.function, e.arg);
        }
    }
}
