/*
 * Swaps the scene's skybox for the assigned material when Load is called. Without a material, the
 * skybox is left as it is.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
namespace Assets.Target.App.Game.Utils
{
    public class LoadSkyBox : MonoBehaviour
    {
        [SerializeField]
        private Material m_Skybox;
        public void Load()
        {            
            if (m_Skybox != null)
            {
                RenderSettings.skybox = m_Skybox;
            }
        }
    }
}
