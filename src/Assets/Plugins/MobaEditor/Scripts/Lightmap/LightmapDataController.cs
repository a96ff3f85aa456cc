/*
 * Applies baked lightmaps stored on a scene object. Load installs the serialized texture list as
 * the scene's lightmaps, then copies each stored lightmap index and scale-offset onto the object's
 * child renderers, matching them by position. It logs an error and stops early when either list is
 * empty or the renderer count differs. It marks itself loaded only after a full pass, so a failed
 * Load can be called again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Plugins.MobaEditor.Scripts.Lightmap
{
    /// <summary>
    /// Per-renderer record; Load reads only LightmapIndex and LightmapOffsetScale, pairing each
    /// entry with the renderer at the same position.
    /// </summary>
    [System.Serializable]
    public class LightmapSettingData
    {
        public GameObject GO;
        public string GOName;
        public int LightmapIndex;
        public Vector4 LightmapOffsetScale;
    }

    public class LightmapDataController : MonoBehaviour
    {
        private LightmapsMode m_lightmapsMode;
        private bool m_lightmapLoaded = false;
        [SerializeField]
        public List<Texture2D> m_LightmapTextureList = new List<Texture2D>();
        [SerializeField]
        public List<LightmapSettingData> m_LightmapSettingDataList = new List<LightmapSettingData>();

        public void Load()
        {
            if (m_lightmapLoaded)
            {
                return;
            }

            // The mode is applied before any check, so it takes effect even when Load returns
            // early below.
            LightmapSettings.lightmapsMode = m_lightmapsMode;
            if (this.m_LightmapTextureList == null || this.m_LightmapTextureList.Count == 0)
            {
                Debug.LogError(string.Format("对象 <color=red>{0}</color> 绑定的光照贴图丢失", this.gameObject.name));
                return;
            }
     
            LightmapData[] lightmaps = new LightmapData[this.m_LightmapTextureList.Count];
            for (int i = 0; i < this.m_LightmapTextureList.Count; i++)
            {
                lightmaps[i] = new LightmapData();
                lightmaps[i].lightmapColor = this.m_LightmapTextureList[i];
            }
            
            // Scene lightmaps are replaced here, before the renderer checks, so a later failure
            // still leaves these textures installed.
            LightmapSettings.lightmaps = lightmaps;

            if (this.m_LightmapSettingDataList == null || this.m_LightmapSettingDataList.Count == 0)
            {
                Debug.LogError(string.Format("对象 <color=red>{0}</color> 的光照信息为空", this.gameObject.name));
                return;
            }

            // Inactive children are included and entry i goes to renderer i; for example, 3
            // renderers with 2 entries fails the count check and nothing is assigned.
            var renderers = this.GetComponentsInChildren<Renderer>(true);
            if (renderers.Length != this.m_LightmapSettingDataList.Count)
            {
                Debug.LogError(string.Format("Renderer渲染器数量<color=red>({0})</color>与lightmap信息数量<color=red>({1})</color>不匹配，无法显示", renderers.Length, this.m_LightmapSettingDataList.Count));
                return;
            }

            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].lightmapIndex = this.m_LightmapSettingDataList[i].LightmapIndex;
                renderers[i].lightmapScaleOffset = this.m_LightmapSettingDataList[i].LightmapOffsetScale;
            }

            m_lightmapLoaded = true;
            Debug.Log("Load Lightmap Finish");
        }
    }
}
