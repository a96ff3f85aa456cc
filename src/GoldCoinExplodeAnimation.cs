/*
 * Scatters a set of animated coin objects outward from this object. Play restarts each coin at the
 * local origin and launches it in a DOTween jump to a random point within explodeRadius on the
 * horizontal plane, with a random height and start delay. ResetAnimation rescales the coins and
 * hides them. The most recently started instance is exposed through Current for other code to
 * reach.
 */
using DG.Tweening;
using UnityEngine;


public class GoldCoinExplodeAnimation : MonoBehaviour
{
    public Animator[] animators;


    public float explodeRadius = 5;
    public float explodeHeight = 5;



    public static GoldCoinExplodeAnimation Current
    {
        get;
        private set;
    }


    private void Start()
    {
        Current = this;    
    }

    /// <summary>
    /// Clears Current only when it still refers to this instance, so destroying an older instance
    /// does not wipe a newer one.
    /// </summary>
    private void OnDestroy()
    {
        if (Current != null && Current.Equals(this))
        {
            Current = null;
        }
    }


    /// <summary>
    /// Sets every coin to a uniform scale, for example 2 gives (2,2,2), and hides it until the next
    /// Play.
    /// </summary>
    public void ResetAnimation(float objSacle = 1f)
    {
        Vector3 scaleVec = Vector3.one * objSacle;

        for (var i = 0; i < animators.Length; i++)
        {
            var goldCoin = animators[i];

            goldCoin.transform.localScale = scaleVec;
            goldCoin.gameObject.SetActive(false);
        }
    }

    [ContextMenu("play")]
    public void Play()
    {
        if (animators == null || animators.Length <= 0)
        {
            return;
        }

        for (var i = 0; i < animators.Length; i++)
        {
            var goldCoin = animators[i];

            // The landing point is in world space; with the object at (10,0,0), radius 5 and a
            // unit-circle sample of (0.2,-0.4), the coin lands at (11,0,-2).
            var randomXZ = Random.insideUnitCircle * explodeRadius;
            var endValue = transform.position + new Vector3(randomXZ.x, 0, randomXZ.y);


            // Coins restart at the parent's origin so every burst starts from the center, even if
            // a previous jump left them elsewhere or is still running.
            goldCoin.transform.DOKill();
            goldCoin.transform.localPosition = Vector3.zero;
            goldCoin.gameObject.SetActive(true);

            // One jump lasting 0.5 s with a random height up to explodeHeight, started after a
            // random delay under 0.35 s so the coins do not move in step.
            var tween = goldCoin.transform.DOJump(endValue, Random.value * explodeHeight, 1, 0.5f);
            tween.SetDelay(Random.value * 0.35f);
        }
    }
}
