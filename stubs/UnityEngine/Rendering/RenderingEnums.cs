// Stand-in for the engine's UnityEngine.Rendering enums: names and numeric values the plug-in casts and stores.
namespace UnityEngine.Rendering;

public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided = 4 }
public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
public enum IndexFormat { UInt16, UInt32 }
public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
public enum BlendOp { Add, Subtract, ReverseSubtract, Min, Max }
public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
public enum CullMode { Off, Front, Back }
public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
