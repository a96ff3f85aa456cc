/*
 * Holds one lazily created shared instance that tracks the current lightmap controller; Clear
 * empties the scene's lightmaps and drops that reference but leaves the controller's own loaded
 * flag as it is.
 */
using UnityEngine;

namespace Assets.Plugins.MobaEditor.Scripts.Lightmap
{
    public class LightmapManager
    {
        private static LightmapManager sInstance;
        public LightmapDataController CurrentController;

        LightmapManager() { }

        public static LightmapManager Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new LightmapManager();
                }
                return sInstance;
            }
        }

        public void Clear()
        {
            LightmapSettings.lightmaps = new LightmapData[0];
            this.CurrentController = null;
        }
    }
}
