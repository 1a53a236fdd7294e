using UnityEngine;

// A short rising wisp of scent above a flower a customer has visited, so the
// yard reads at a glance as having been smelled.
public class ScentPlume : MonoBehaviour
{
    public const string MaterialResource = "Stragglers/ScentPlume";
    public const string ShaderName = "TidyUp/ScentPlume";
    /// <summary>
    /// One material shared by every plume, loaded on first use.
    /// </summary>
    static Material sharedMaterial;

    ParticleSystem system;

    // Attaches to the flower and rises from just over its top, so a tall flower
    // and a potted one both read as smelled rather than the plume hiding inside
    // the bunch or the pot.
    public static ScentPlume Attach(CarryableItem flower)
    {
        var go = new GameObject("ScentPlume");
        go.transform.SetParent(flower.transform, false);
        // World position is set after parenting, so the plume lands at the flower's top whatever
        // the parent's scale.
        go.transform.position = TopOf(flower);
        // World rotation is identity, so the cone aims up even when the flower is tilted.
        go.transform.rotation = Quaternion.identity;
        var plume = go.AddComponent<ScentPlume>();
        plume.Build();
        return plume;
    }

    static Vector3 TopOf(CarryableItem flower)
    {
        // With no renderers, the top is the flower's pivot.
        var bounds = new Bounds(flower.transform.position, Vector3.zero);
        var any = false;
        foreach (var r in flower.GetComponentsInChildren<Renderer>())
        {
            // The first renderer replaces the zero-size start, so the pivot does not stretch the
            // bounds.
            if (any) bounds.Encapsulate(r.bounds);
            else { bounds = r.bounds; any = true; }
        }
        return new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);
    }

    void Build()
    {
        system = gameObject.AddComponent<ParticleSystem>();
        // Held stopped while configured, then started once all settings are in place.
        system.Stop();

        var main = system.main;
        // World space leaves emitted wisps behind when the flower moves.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.startLifetime = new ParticleSystem.MinMaxCurve(2.2f, 3.2f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.25f, 0.4f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.07f, 0.11f);
        main.startColor = new Color(1f, 0.96f, 0.85f, 0.6f);
        // At 8 per second and at most 3.2 s of life, about 26 particles are alive at once, under
        // the cap.
        main.maxParticles = 60;
        main.loop = true;
        main.playOnAwake = false;

        var emission = system.emission;
        emission.rateOverTime = 8f;

        var shape = system.shape;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 10f;
        shape.radius = 0.03f;
        // The cone emits along +Z, so this aims it straight up.
        shape.rotation = new Vector3(-90f, 0f, 0f);

        var noise = system.noise;
        noise.enabled = true;
        noise.strength = 0.12f;
        noise.frequency = 0.5f;
        noise.scrollSpeed = 0.3f;

        var color = system.colorOverLifetime;
        color.enabled = true;
        var gradient = new Gradient();
        // Alpha fades in by 20% of life, eases to 0.6 and fades out. It multiplies the 0.6 start
        // alpha, so peak opacity is 0.6.
        gradient.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f),
                    new GradientAlphaKey(0.6f, 0.6f), new GradientAlphaKey(0f, 1f) });
        color.color = gradient;

        var size = system.sizeOverLifetime;
        size.enabled = true;
        // Particles grow from 0.6 to 1.8 times their start size. Example: 0.1 goes from 0.06 to
        // 0.18.
        size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.8f));

        var renderer = GetComponent<ParticleSystemRenderer>();
        renderer.renderMode = ParticleSystemRenderMode.Billboard;
        renderer.sharedMaterial = PlumeMaterial();
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;

        system.Play();
    }

    public void Remove()
    {
        // Unity's null check is true for a destroyed component.
        if (this == null) return;   // already released by the flower's own teardown
        Destroy(gameObject);
    }

    static Material PlumeMaterial()
    {
        if (sharedMaterial != null) return sharedMaterial;
        sharedMaterial = Resources.Load<Material>(MaterialResource);
        // Falls back to building from the shader. If both are missing it returns null and tries
        // again on the next call.
        if (sharedMaterial == null)
        {
            var shader = Shader.Find(ShaderName);
            if (shader == null) { Debug.LogWarning($"ScentPlume: shader {ShaderName} not found; plumes will be invisible."); return null; }
            sharedMaterial = new Material(shader);
        }
        return sharedMaterial;
    }
}
