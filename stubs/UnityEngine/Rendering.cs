// Stand-in for the Unity engine's render-state enums, with the engine's values for the members used.
namespace UnityEngine.Rendering;

public enum CompareFunction { LessEqual = 4, Always = 8 }
public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
public enum CullMode { Off = 0 }
