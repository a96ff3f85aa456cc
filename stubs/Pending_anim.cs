// Minimal declaration of a type owned by another helper (the rendering stand-in), so that this
// branch compiles; removed when the branches are merged.
namespace UnityEngine { public class Renderer : Component { } }
