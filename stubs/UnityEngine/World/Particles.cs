// Stand-in for Unity: ParticleSystem as plain settings (modules, curves, gradients) with a playing state; its renderer.
namespace UnityEngine
{
    /// <summary>
    /// Stores a particle system's settings in private fields, and the module structs read and write
    /// those fields through their system reference. Nothing is emitted or simulated. The only
    /// runtime state is the playing flag that Play and Stop set.
    /// </summary>
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Box = 5 }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, Mesh = 4, None = 5 }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
    }

    // Modules are views on the system, as in Unity: a copy still writes to its system.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        MinMaxCurve startLifetime = 5f, startSize = 1f, startSpeed = 5f, rateOverTime = 10f;
        MinMaxCurve noiseStrength = 1f, noiseScroll = 0f, sizeCurve = 1f;
        MinMaxGradient startColor = Color.white, lifetimeColor = Color.white;
        ParticleSystemSimulationSpace simulationSpace;
        bool loop = true, playOnAwake = true, noiseEnabled, colorEnabled, sizeEnabled;
        int maxParticles = 1000;
        ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        Vector3 shapeRotation;
        float shapeAngle = 25f, shapeRadius = 1f, noiseFrequency = 0.5f;

        /// <summary>
        /// This starts false, and nothing sets it when the object awakes, so playOnAwake has no
        /// effect here. In Unity, such a system starts playing on its own.
        /// </summary>
        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        /// <summary>
        /// This only sets the flag. No particles appear, and withChildren is ignored, whereas Unity
        /// also plays child systems by default.
        /// </summary>
        public void Play(bool withChildren = true) => isPlaying = true;

        public void Stop(bool withChildren = true) => isPlaying = false;

        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;
            public float curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float constant) : this(constant, constant)
            {
            }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
                curveMultiplier = 0f;
                curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                constantMin = constantMax = 0f;
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;

            public MinMaxGradient(Color color)
            {
                this.color = color;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                color = Color.white;
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.simulationSpace; set => ps.simulationSpace = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }

            public ParticleSystemShapeType shapeType { get => ps.shapeType; set => ps.shapeType = value; }
            public Vector3 rotation { get => ps.shapeRotation; set => ps.shapeRotation = value; }
            public float angle { get => ps.shapeAngle; set => ps.shapeAngle = value; }
            public float radius { get => ps.shapeRadius; set => ps.shapeRadius = value; }
        }

        public struct NoiseModule
        {
            readonly ParticleSystem ps;
            internal NoiseModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.noiseEnabled; set => ps.noiseEnabled = value; }
            public MinMaxCurve strength { get => ps.noiseStrength; set => ps.noiseStrength = value; }
            public float frequency { get => ps.noiseFrequency; set => ps.noiseFrequency = value; }
            public MinMaxCurve scrollSpeed { get => ps.noiseScroll; set => ps.noiseScroll = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.colorEnabled; set => ps.colorEnabled = value; }
            public MinMaxGradient color { get => ps.lifetimeColor; set => ps.lifetimeColor = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.sizeEnabled; set => ps.sizeEnabled = value; }
            public MinMaxCurve size { get => ps.sizeCurve; set => ps.sizeCurve = value; }
        }
    }
}
