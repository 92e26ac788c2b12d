// Stand-in for the Unity engine (UnityEngine): ParticleSystem with its modules and curves as data; a plain engine, not a renderer.
namespace UnityEngine
{
    public enum ParticleSystemShapeType { Sphere, Cone }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemRenderMode { Stretch }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public float velocityScale, lengthScale;
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public MinMaxCurve(float min, float max) { }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { }
            public static implicit operator MinMaxCurve(float constant) => default;
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Gradient gradient) { }
            public static implicit operator MinMaxGradient(Color color) => default;
        }

        internal class MainData
        {
            public bool loop, playOnAwake;
            public MinMaxCurve startLifetime, startSpeed, startSize, gravityModifier;
            public MinMaxGradient startColor;
            public ParticleSystemSimulationSpace simulationSpace;
            public int maxParticles;
        }

        public struct MainModule
        {
            internal MainData d;
            public ref bool loop => ref d.loop;
            public ref bool playOnAwake => ref d.playOnAwake;
            public ref MinMaxCurve startLifetime => ref d.startLifetime;
            public ref MinMaxCurve startSpeed => ref d.startSpeed;
            public ref MinMaxCurve startSize => ref d.startSize;
            public ref MinMaxCurve gravityModifier => ref d.gravityModifier;
            public ref MinMaxGradient startColor => ref d.startColor;
            public ref ParticleSystemSimulationSpace simulationSpace => ref d.simulationSpace;
            public ref int maxParticles => ref d.maxParticles;
        }

        internal class EmissionData
        {
            public bool enabled;
            public MinMaxCurve rateOverTime, rateOverDistance;
        }

        public struct EmissionModule
        {
            internal EmissionData d;
            public ref bool enabled => ref d.enabled;
            public ref MinMaxCurve rateOverTime => ref d.rateOverTime;
            public ref MinMaxCurve rateOverDistance => ref d.rateOverDistance;
        }

        internal class ShapeData
        {
            public ParticleSystemShapeType shapeType;
            public float radius, angle;
            public Vector3 rotation;
        }

        public struct ShapeModule
        {
            internal ShapeData d;
            public ref ParticleSystemShapeType shapeType => ref d.shapeType;
            public ref float radius => ref d.radius;
            public ref float angle => ref d.angle;
            public ref Vector3 rotation => ref d.rotation;
        }

        internal class VectorData
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space;
            public MinMaxCurve x, y, z, orbitalX, orbitalY;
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
        }

        internal class LifetimeData
        {
            public bool enabled;
            public MinMaxGradient color;
            public MinMaxCurve curve;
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
            public ref MinMaxCurve size => ref d.curve;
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

        internal override void OnAdded()
        {
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
        }

        public void Play() { }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }
        public void Emit(int count) { }
    }
}
