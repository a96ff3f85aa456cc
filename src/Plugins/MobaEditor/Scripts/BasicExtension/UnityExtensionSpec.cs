/*
 * Holds shared string constants: layer names, and the asset bundle file suffix that FileExtension
 * appends and strips.
 */
namespace Plugins.MobaEditor.Scripts.BasicExtension
{
    public static class UnityExtensionSpec
    {
        public const string LAYER_GROUND = "ground";
        public const string LAYER_Blocker = "Blocker";
        public const string LAYER_ROLE = "role";
        public const string LAYER_EFFECT = "effect";

        public const string LAYER_UI = "UI";

        public static readonly string BUNDLESUFFIX = ".assetbundle";
    }
}
