// Stand-in for the Unity engine (UnityEngine): ParticleSystem with its modules, curves and bursts as data, and a particle counter; a plain engine, not a renderer.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19 }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public ParticleSystemRenderSpace alignment;
        public float velocityScale, lengthScale = 2f, cameraVelocityScale, sortingFudge, minParticleSize, maxParticleSize = 0.5f;
        public Material trailMaterial;
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curveMin, curveMax;
            public MinMaxCurve(float constant) : this() { constantMin = constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; curveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this()
            {
                mode = ParticleSystemCurveMode.TwoCurves; curveMultiplier = multiplier; curveMin = min; curveMax = max;
            }
            public float constant { get => constantMax; set => constantMax = value; }
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }
            public float Evaluate(float time, float lerp = 1f)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerp);
                    case ParticleSystemCurveMode.Curve: return (curveMax?.Evaluate(time) ?? 0f) * curveMultiplier;
                    case ParticleSystemCurveMode.TwoCurves: return Mathf.Lerp(curveMin?.Evaluate(time) ?? 0f, curveMax?.Evaluate(time) ?? 0f, lerp) * curveMultiplier;
                    default: return constantMax;
                }
            }
            internal float Multiplier
            {
                get => mode == ParticleSystemCurveMode.Constant || mode == ParticleSystemCurveMode.TwoConstants ? constantMax : curveMultiplier;
                set
                {
                    if (mode == ParticleSystemCurveMode.TwoConstants) { constantMin = constantMax != 0f ? constantMin * value / constantMax : value; constantMax = value; }
                    else if (mode == ParticleSystemCurveMode.Constant) constantMin = constantMax = value;
                    else curveMultiplier = value;
                }
            }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin, colorMax;
            public Gradient gradientMin, gradientMax;
            public MinMaxGradient(Color color) : this() { colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }
            public Color color { get => colorMax; set => colorMax = value; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }
            public Color Evaluate(float time, float lerp = 1f)
            {
                switch (mode)
                {
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, lerp);
                    case ParticleSystemGradientMode.Gradient: return gradientMax?.Evaluate(time) ?? Color.white;
                    case ParticleSystemGradientMode.TwoGradients: return Color.Lerp(gradientMin?.Evaluate(time) ?? Color.white, gradientMax?.Evaluate(time) ?? Color.white, lerp);
                    default: return colorMax;
                }
            }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time, repeatInterval, probability;
            public MinMaxCurve count;
            public int cycleCount;
            public Burst(float time, short count) : this(time, (MinMaxCurve)count, 1, 0.01f) { }
            public Burst(float time, short min, short max) : this(time, new MinMaxCurve(min, max), 1, 0.01f) { }
            public Burst(float time, short min, short max, int cycleCount, float repeatInterval) : this(time, new MinMaxCurve(min, max), cycleCount, repeatInterval) { }
            public Burst(float time, MinMaxCurve count) : this(time, count, 1, 0.01f) { }
            public Burst(float time, MinMaxCurve count, int cycleCount, float repeatInterval)
            {
                this.time = time; this.count = count; this.cycleCount = cycleCount; this.repeatInterval = repeatInterval; probability = 1f;
            }
        }

        public struct EmitParams
        {
            public Vector3 position, velocity;
            public float startSize, startLifetime;
            public Color startColor;
            public bool applyShapeToPosition;
        }

        internal class MainData
        {
            public float duration = 5f, simulationSpeed = 1f;
            public bool loop = true, prewarm, playOnAwake = true;
            public MinMaxCurve startDelay = 0f, startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public int maxParticles = 1000;
            public ParticleSystemStopAction stopAction;
            public Transform customSimulationSpace;
        }

        public struct MainModule
        {
            internal MainData d;
            public ref float duration => ref d.duration;
            public ref float simulationSpeed => ref d.simulationSpeed;
            public ref bool loop => ref d.loop;
            public ref bool prewarm => ref d.prewarm;
            public ref bool playOnAwake => ref d.playOnAwake;
            public ref MinMaxCurve startDelay => ref d.startDelay;
            public ref MinMaxCurve startLifetime => ref d.startLifetime;
            public ref MinMaxCurve startSpeed => ref d.startSpeed;
            public ref MinMaxCurve startSize => ref d.startSize;
            public ref MinMaxCurve startRotation => ref d.startRotation;
            public ref MinMaxCurve gravityModifier => ref d.gravityModifier;
            public ref MinMaxGradient startColor => ref d.startColor;
            public ref ParticleSystemSimulationSpace simulationSpace => ref d.simulationSpace;
            public ref ParticleSystemScalingMode scalingMode => ref d.scalingMode;
            public ref int maxParticles => ref d.maxParticles;
            public ref ParticleSystemStopAction stopAction => ref d.stopAction;
            public ref Transform customSimulationSpace => ref d.customSimulationSpace;
            public float startLifetimeMultiplier { get => d.startLifetime.Multiplier; set => d.startLifetime.Multiplier = value; }
            public float startSpeedMultiplier { get => d.startSpeed.Multiplier; set => d.startSpeed.Multiplier = value; }
            public float startSizeMultiplier { get => d.startSize.Multiplier; set => d.startSize.Multiplier = value; }
            public float gravityModifierMultiplier { get => d.gravityModifier.Multiplier; set => d.gravityModifier.Multiplier = value; }
        }

        internal class EmissionData
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
            public Burst[] bursts = new Burst[0];
        }

        public struct EmissionModule
        {
            internal EmissionData d;
            public ref bool enabled => ref d.enabled;
            public ref MinMaxCurve rateOverTime => ref d.rateOverTime;
            public ref MinMaxCurve rateOverDistance => ref d.rateOverDistance;
            public float rateOverTimeMultiplier { get => d.rateOverTime.Multiplier; set => d.rateOverTime.Multiplier = value; }
            public int burstCount { get => d.bursts.Length; set => System.Array.Resize(ref d.bursts, value); }
            public void SetBursts(Burst[] bursts) => d.bursts = (Burst[])bursts.Clone();
            public void SetBursts(Burst[] bursts, int size) => d.bursts = bursts.Take(size).ToArray();
            public int GetBursts(Burst[] bursts) { d.bursts.CopyTo(bursts, 0); return d.bursts.Length; }
            public void SetBurst(int i, Burst burst) => d.bursts[i] = burst;
            public Burst GetBurst(int i) => d.bursts[i];
        }

        internal class ShapeData
        {
            public bool enabled = true, alignToDirection;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, radiusThickness = 1f, angle = 25f, arc = 360f, length = 5f, randomDirectionAmount, sphericalDirectionAmount;
            public Vector3 position, rotation, scale = Vector3.one;
        }

        public struct ShapeModule
        {
            internal ShapeData d;
            public ref bool enabled => ref d.enabled;
            public ref bool alignToDirection => ref d.alignToDirection;
            public ref ParticleSystemShapeType shapeType => ref d.shapeType;
            public ref float radius => ref d.radius;
            public ref float radiusThickness => ref d.radiusThickness;
            public ref float angle => ref d.angle;
            public ref float arc => ref d.arc;
            public ref float length => ref d.length;
            public ref float randomDirectionAmount => ref d.randomDirectionAmount;
            public ref float sphericalDirectionAmount => ref d.sphericalDirectionAmount;
            public ref Vector3 position => ref d.position;
            public ref Vector3 rotation => ref d.rotation;
            public ref Vector3 scale => ref d.scale;
        }

        internal class VectorData
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space;
            public MinMaxCurve x = 0f, y = 0f, z = 0f, orbitalX = 0f, orbitalY = 0f, orbitalZ = 0f, radial = 0f, speedModifier = 1f;
        }

        public struct VelocityOverLifetimeModule
        {
            internal VectorData d;
            public ref bool enabled => ref d.enabled;
            public ref ParticleSystemSimulationSpace space => ref d.space;
            public ref MinMaxCurve x => ref d.x;
            public ref MinMaxCurve y => ref d.y;
            public ref MinMaxCurve z => ref d.z;
            public ref MinMaxCurve orbitalX => ref d.orbitalX;
            public ref MinMaxCurve orbitalY => ref d.orbitalY;
            public ref MinMaxCurve orbitalZ => ref d.orbitalZ;
            public ref MinMaxCurve radial => ref d.radial;
            public ref MinMaxCurve speedModifier => ref d.speedModifier;
        }

        internal class LifetimeData
        {
            public bool enabled, separateAxes;
            public MinMaxGradient color = Color.white;
            public MinMaxCurve curve = 1f;
        }

        public struct ColorOverLifetimeModule
        {
            internal LifetimeData d;
            public ref bool enabled => ref d.enabled;
            public ref MinMaxGradient color => ref d.color;
        }

        public struct SizeOverLifetimeModule
        {
            internal LifetimeData d;
            public ref bool enabled => ref d.enabled;
            public ref bool separateAxes => ref d.separateAxes;
            public ref MinMaxCurve size => ref d.curve;
            public float sizeMultiplier { get => d.curve.Multiplier; set => d.curve.Multiplier = value; }
        }

        private MainData mainD = new MainData();
        private EmissionData emissionD = new EmissionData();
        private ShapeData shapeD = new ShapeData();
        private VectorData velocityD = new VectorData();
        private LifetimeData colorD = new LifetimeData(), sizeD = new LifetimeData();

        public MainModule main => new MainModule { d = mainD };
        public EmissionModule emission => new EmissionModule { d = emissionD };
        public ShapeModule shape => new ShapeModule { d = shapeD };
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule { d = velocityD };
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { d = colorD };
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule { d = sizeD };

        // Simulation: the death time of every living particle.
        private List<double> deaths = new List<double>();
        private bool playing, emitting, alive, autoPlayed;
        private float t, rateAcc;

        public bool isPlaying => playing;
        public bool isEmitting => emitting;
        public bool isStopped => !playing && particleCount == 0;
        public bool isPaused => false;
        public float time { get => t; set => t = value; }
        public int particleCount { get { Prune(); return deaths.Count; } }
        public bool IsAlive(bool withChildren = true) => Family(withChildren).Any(p => p.emitting || p.particleCount > 0);

        internal override bool Ticks => true;

        internal override void OnAdded()
        {
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
            if (gameObject.activeInHierarchy) { autoPlayed = true; if (mainD.playOnAwake) Play(false); }
        }

        internal override void OnCloned()
        {
            foreach (var f in typeof(ParticleSystem).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (f.FieldType.IsNested && f.FieldType.DeclaringType == typeof(ParticleSystem) && f.FieldType.IsClass)
                    f.SetValue(this, CloneData(f.GetValue(this)));
            emissionD.bursts = (Burst[])emissionD.bursts.Clone();
            deaths = new List<double>();
            playing = emitting = alive = autoPlayed = false;
        }

        private static object CloneData(object d) => d.GetType().GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(d, null);

        private IEnumerable<ParticleSystem> Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        private void Prune()
        {
            double now = Time.timeAsDouble;
            deaths.RemoveAll(d => d <= now + 1e-9);
        }

        public void Play(bool withChildren = true)
        {
            foreach (var p in Family(withChildren))
            {
                if (!p.emitting) { p.t = 0f; p.rateAcc = 0f; }
                p.playing = p.emitting = p.alive = p.autoPlayed = true;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Family(withChildren))
            {
                p.playing = p.emitting = false;
                p.autoPlayed = true;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.deaths.Clear();
            }
        }

        public void Clear(bool withChildren = true) { foreach (var p in Family(withChildren)) p.deaths.Clear(); }

        public void Emit(int count) => Emit(count, mainD.startLifetime.Evaluate(t / Mathf.Max(0.0001f, mainD.duration), 0.5f));
        public void Emit(EmitParams emitParams, int count) => Emit(count, emitParams.startLifetime > 0f ? emitParams.startLifetime : mainD.startLifetime.Evaluate(0f, 0.5f));

        private void Emit(int count, float lifetime)
        {
            Prune();
            count = Mathf.Min(count, mainD.maxParticles - deaths.Count);
            for (int i = 0; i < count; i++) deaths.Add(Time.timeAsDouble + lifetime);
            if (count > 0) alive = true;
        }

        private void Bursts(float from, float to)
        {
            foreach (var b in emissionD.bursts)
                for (int k = 0; k < (b.cycleCount <= 0 ? 1000 : b.cycleCount); k++)
                {
                    float bt = b.time + k * b.repeatInterval;
                    if (bt >= to || (k > 0 && b.repeatInterval <= 0f)) break;
                    if (bt >= from) Emit(Mathf.RoundToInt(b.count.Evaluate(0f, 0.5f)));
                }
        }

        internal override void Tick(float dt)
        {
            if (!autoPlayed) { autoPlayed = true; if (mainD.playOnAwake) Play(false); }
            Prune();
            if (emitting)
            {
                float from = t, dur = Mathf.Max(0.0001f, mainD.duration);
                t += dt * mainD.simulationSpeed;
                if (emissionD.enabled)
                {
                    rateAcc += emissionD.rateOverTime.Evaluate(from / dur, 0.5f) * dt * mainD.simulationSpeed;
                    int n = (int)rateAcc;
                    rateAcc -= n;
                    Emit(n);
                    if (t >= dur && mainD.loop) { Bursts(from, dur); Bursts(0f, t - dur); }
                    else Bursts(from, t);
                }
                if (t >= dur)
                {
                    if (mainD.loop) t -= dur;
                    else { t = dur; emitting = false; }
                }
            }
            if (alive && !emitting && deaths.Count == 0)
            {
                alive = playing = false;
                if (mainD.stopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject);
                else if (mainD.stopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
                else if (mainD.stopAction == ParticleSystemStopAction.Callback) SendMessage("OnParticleSystemStopped", null, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
