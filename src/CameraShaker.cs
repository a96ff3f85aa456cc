/*
 * Shakes the attached camera's position with a DOTween shake. Its duration, strength, vibrato,
 * randomness and fade come from a preset table keyed by level, so callers choose only a level.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class CameraShaker : MonoBehaviour {


    #region private

    /// <summary>
    /// Bundles the arguments passed to DOShakePosition for one shake level.
    /// </summary>
    class ShakeConfig
    {
        public float Duration = 0.1f;
        public float PositionStrength = 0.1f;
        public int Vabrato = 100;
        public float Randomness;
        public bool Fadeout = true;

        public ShakeConfig(float duration, float positionStrength, int vabrato, float randomness, bool fadeout)
        {
            this.Duration = duration;
            this.PositionStrength = positionStrength;
            this.Vabrato = vabrato;
            this.Randomness = randomness;
            this.Fadeout = fadeout;
        }
    }

    /// <summary>
    /// 3个震动等级，可以根据需求在实现里修改里面的配置参数
    /// </summary>
    public enum ShakeLevel
    {
        L1,
        L2,
        L3,
    }

    //震动等级对应的配置
    private Dictionary<ShakeLevel, ShakeConfig> mShakeConfigs = new Dictionary<ShakeLevel, ShakeConfig>()
    {
        { ShakeLevel.L1, new ShakeConfig(0.1f, 0.07f, 30, 0f, true) },
        { ShakeLevel.L2, new ShakeConfig(0.1f, 0.1f, 40, 0f, true) },
        { ShakeLevel.L3, new ShakeConfig(0.13f, 0.15f, 50, 0f, true) }
    };

    #endregion private



    /// <summary>
    /// 根据震动等级震动摄像机
    /// </summary>
    public void ShakeCameraByLevel(ShakeLevel level)
    {
        ShakeConfig config = null;

        // A level with no entry in the table leaves the camera untouched.
        if (mShakeConfigs.TryGetValue(level, out config))
        {
            // Requires a Camera on the same GameObject; the position is shaken by up to
            // PositionStrength units for Duration seconds, weakening toward the end when Fadeout
            // is true.
            this.GetComponent<Camera>().DOShakePosition(config.Duration, config.PositionStrength, config.Vabrato, config.Randomness, config.Fadeout);
        }
    }
}
