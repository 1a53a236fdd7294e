// Stand-in for Unity: UnityEngine.Rendering volumes and enums, UnityEngine.Rendering.HighDefinition passes and overrides (plain data).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public VolumeProfile profile { get; set; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        // Adds an override of type T; with overrides, all its parameters are marked overridden.
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (components.Exists(c => c is T)) throw new InvalidOperationException("Component already exists in the volume");
            T component = CreateInstance<T>();
            component.name = typeof(T).Name;
            component.SetAllOverridesTo(overrides);
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        internal void SetAllOverridesTo(bool state)
        {
            // This stub reaches only public instance fields, whereas Unity's VolumeComponent also
            // collects non-public parameter fields, so a private parameter keeps its override
            // state here.
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.GetValue(this) is VolumeParameter parameter) parameter.overrideState = state;
            }
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        T current;

        public VolumeParameter(T value, bool overrideState = false)
        {
            current = value;
            this.overrideState = overrideState;
        }

        public virtual T value
        {
            get => current;
            set => current = value;
        }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class MinFloatParameter : VolumeParameter<float>
    {
        public float min;

        public MinFloatParameter(float value, float min, bool overrideState = false) : base(Math.Max(value, min), overrideState)
        {
            this.min = min;
        }

        public override float value
        {
            get => base.value;
            set => base.value = Math.Max(value, min);
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum CustomPassInjectionPoint
    {
        BeforeRendering = 0, BeforeTransparent = 1, BeforePostProcess = 2, AfterPostProcess = 3,
        BeforePreRefraction = 4, AfterOpaqueDepthAndNormal = 5, AfterOpaqueColor = 7
    }

    public enum DepthOfFieldMode { Off = 0, UsePhysicalCamera = 1, Manual = 2 }

    public enum FocusDistanceMode { Camera = 0, Volume = 1 }

    [Serializable]
    public abstract class CustomPass
    {
        public enum RenderQueueType { OpaqueNoAlphaTest = 0, OpaqueAlphaTest = 1, AllOpaque = 2, Transparent = 5, AllTransparent = 7, All = 10 }

        public string name = "Custom Pass";
    }

    [Serializable]
    public class DrawRenderersCustomPass : CustomPass
    {
        public RenderQueueType renderQueueType = RenderQueueType.AllOpaque;
        public LayerMask layerMask = 1;
        public Material overrideMaterial;
        public string overrideMaterialPassName = "Forward";
        public bool overrideDepthState;
        public CompareFunction depthCompareFunction = CompareFunction.LessEqual;
        public bool depthWrite = true;
    }

    public class CustomPassVolume : MonoBehaviour
    {
        public bool isGlobal = true;
        public CustomPassInjectionPoint injectionPoint = CustomPassInjectionPoint.BeforeTransparent;
        public List<CustomPass> customPasses = new List<CustomPass>();
    }

    public class DepthOfFieldModeParameter : VolumeParameter<DepthOfFieldMode>
    {
        public DepthOfFieldModeParameter(DepthOfFieldMode value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public class FocusDistanceModeParameter : VolumeParameter<FocusDistanceMode>
    {
        public FocusDistanceModeParameter(FocusDistanceMode value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public class DepthOfField : VolumeComponent
    {
        public DepthOfFieldModeParameter focusMode = new DepthOfFieldModeParameter(DepthOfFieldMode.Off);
        public FocusDistanceModeParameter focusDistanceMode = new FocusDistanceModeParameter(FocusDistanceMode.Camera);
        public MinFloatParameter focusDistance = new MinFloatParameter(10f, 0.1f);
    }

    public class MotionBlur : VolumeComponent
    {
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
    }

    public static class HDMaterial
    {
        // Keywords and passes are the renderer's business; any material is valid here.
        public static bool ValidateMaterial(Material material) => material != null;
    }
}
