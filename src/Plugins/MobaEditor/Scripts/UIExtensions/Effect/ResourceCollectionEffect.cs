/*
 * Plays a resource-collection effect. Pooled copies of ResourceItem burst out to random angles and
 * distances, pause, fly to TargetTransform, then pop in scale and are parked at a far-off point.
 * Start fills the pool, and Update replays any Play call that came earlier. Each item runs its own
 * DOTween sequence, kept in mSequenceList so Reset can kill them all. Play counts finished items
 * to report completion per item and overall.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;

namespace Plugins.MobaEditor.Scripts.UIExtensions.Effect
{
	public class ResourceCollectionEffect : MonoBehaviour
    {
        /// <summary>
        /// Parking position for idle items. Reset and every finished sequence move items here
        /// instead of deactivating them.
        /// </summary>
        static readonly Vector3 sOriginPoint = new Vector3(9999, 9999, 9999);

        /// <summary>
        /// Burst distance range. Play squares both bounds, draws within that range and takes the
        /// square root, so longer radii come up more often and items spread evenly over the ring's
        /// area.
        /// </summary>
        public float MinRadius = 200;
        public float MaxRadius = 300;
        /// <summary>
        /// Item i starts its burst after i * StartInterval seconds; with 0.05 the items start 0.05
        /// s apart.
        /// </summary>
        public float StartInterval = 0.05f;

        public float SplashDuration = 0.3f;
        public Ease SplashEase = Ease.Linear;
        public float PauseInterval = 0.3f;

        public float CollectionDuration = 0.6f;
        public Ease CollectionEase = Ease.InOutCubic;

        public RectTransform ResourceItem;
        /// <summary>
        /// Number of items created in Start. Play animates at most this many, whatever count it is
        /// given.
        /// </summary>
        public int Precount;
        public Transform TargetTransform;

        //内部变量
        List<RectTransform> mItemPool;
        List<Sequence> mSequenceList;
        bool mIsInitFinish = false;
        /// <summary>
        /// mIsNeedPlay and the four mLastNeed fields hold a Play call made before Start finished.
        /// Only the latest such call is kept, and Update replays it.
        /// </summary>
        bool mIsNeedPlay = false;
        int mLastNeedCollectCount;
        Action mLastNeedOnItemBegin;
        Action<int> mLastNeedOnItemComplete;
        Action mLastNeedOnComplete;

        void Start()
        {
            // Without a prefab, the pool and the sequence list stay null and mIsInitFinish stays
            // false, so Play calls are only stored.
            if (null == ResourceItem)
            {
                Debug.LogError("item资源不能为空");
                return;
            }

            mItemPool = new List<RectTransform>();
            for (int i = 0; i < Precount; ++i)
            {
                var item = Instantiate(ResourceItem);
                mItemPool.Add(item);
                item.SetParent(transform, false);
                item.position = sOriginPoint;
                item.gameObject.SetActive(true);
            }

            mSequenceList = new List<Sequence>();
            mIsInitFinish = true;
        }

        void OnDestroy()
        {
            //reset
            if (null != mItemPool)
            {
                foreach (var item in mItemPool)
                {
                    if (null != item)
                    {
                        Destroy(item.gameObject);
                    }
                }
                mItemPool.Clear();
                mItemPool = null;
            }

            if (null != mSequenceList)
            {
                foreach (var seq in mSequenceList)
                {
                    if (null == seq) continue;
                    seq.Kill();
                }
                mSequenceList.Clear();
                mSequenceList = null;
            }

            mIsInitFinish = false;
            mIsNeedPlay = false;
            mLastNeedCollectCount = 0;
            mLastNeedOnItemBegin = null;
            mLastNeedOnItemComplete = null;
            mLastNeedOnComplete = null;
        }

        /// <summary>
        ///  random number a to b
        /// </summary>
        static float random(float minValue, float maxValue)
        {
            if (minValue == maxValue)
            {
                return minValue;
            }

            // Seeds a new System.Random from the current tick count, combining its low and high 32
            // bits with OR.
            long tick = DateTime.Now.Ticks;
            var ran = new System.Random(((int)(tick & 0xffffffffL) | (int)(tick >> 32)));
            return (float)(ran.NextDouble() * (maxValue - minValue) + minValue);
        }

        /// <summary>
        ///  create random list
        /// </summary>
        static List<float> randomList(int count, float minValue, float maxValue)
        {
            var resultList = new List<float>();
            for (int i = 0; i < count; ++i)
            {
                // With equal bounds, duplicates are allowed because no distinct value exists.
                // Otherwise the inner loop redraws until the value is not already in the list.
                if (minValue == maxValue)
                {
                    resultList.Add(minValue);
                    continue;
                }

                float rndValue = random(minValue, maxValue);
                while (resultList.Contains(rndValue))
                { //找出集合里未存储的随机数            
                    rndValue = random(minValue, maxValue);
                }
                resultList.Add(rndValue);
            }
            return resultList;
        }

        /// <summary>
        /// Reset 可用于点击跳过
        /// </summary>
        public void Reset()
        {
            // Kills every running sequence, parks every pooled item and drops any stored deferred
            // Play call, so a skipped effect ends at once.
            if (null != mSequenceList)
            {
                foreach (var seq in mSequenceList)
                {
                    if (null == seq) continue;
                    seq.Kill();
                }
                mSequenceList.Clear();
            }

            if (null != mItemPool)
            {
                foreach (var item in mItemPool)
                {
                    item.position = sOriginPoint;
                }
            }

            mIsNeedPlay = false;
            mLastNeedCollectCount = 0;
            mLastNeedOnItemBegin = null;
            mLastNeedOnItemComplete = null;
            mLastNeedOnComplete = null;
        }

        /// <summary>
        /// 如果需要动态设置item ， 那么需要在Plan播放前调用这个，
        /// 否则重设会失败
        /// </summary>
        public void SetItem(Action<RectTransform> callback)
        {
            // Runs the callback on each pooled item. It needs Start to have built the pool, since
            // mItemPool is null before that.
            if (null == callback) return;

            foreach (var item in mItemPool)
            {
                if (null != item)
                {
                    callback(item);
                }
            }
        }

        void Update()
        {
            if (mIsNeedPlay)
            {
                Play(mLastNeedCollectCount,
                    mLastNeedOnItemBegin,
                    mLastNeedOnItemComplete,
                    mLastNeedOnComplete);
            }
        }

        /// <summary>
        /// 飘出和飘入资源
        /// </summary>
        /// <param name="collectionCount">Collection count.</param>
        /// <param name="onItemComplete">完成一个item 收集动画会触发</param>
        /// <param name="onComplete">整个collection操作完成会 触发</param>
        public void Play(int collectionCount, Action onItemBegin, Action<int> onItemComplete, Action onComplete)
        {
            if (!mIsInitFinish)
            {
                //默认会在start函数执行完成会播放，但是当在awake等拥有更早生命周期的函数调用Play播放这个egffect，那么会先跳过，应该等start中设置完成后在播放
                mIsNeedPlay = true;
                mLastNeedCollectCount = collectionCount;
                mLastNeedOnItemBegin = onItemBegin;
                mLastNeedOnItemComplete = onItemComplete;
                mLastNeedOnComplete = onComplete;
                return;
            }

            mIsNeedPlay = false;

            // Only logs the shortfall. The loop below skips indices past the pool, so the extra
            // items are simply not shown.
            if (collectionCount > mItemPool.Count)
            {
                Debug.LogErrorFormat("预创建的item数量不足 {0}/{1}", mItemPool.Count, collectionCount);
            }

            // Stops any previous run first, so a new Play restarts the effect instead of layering
            // on top of it.
            Reset();

            //生成不同角度
            List<float> ltDegrees = randomList(collectionCount,0,360);
            //生成不同半径
            List<float> ltRadius = randomList(collectionCount, (float)Math.Pow(MinRadius,2), (float)Math.Pow(MaxRadius,2));

            int completeItemCounter = 0;
            for (int i = 0; i < collectionCount; ++i)
            {
                if (i >= mItemPool.Count)
                {
                    continue;
                }

                var item = mItemPool[i];
                // Example: MinRadius 200 and MaxRadius 300 give draws between 40000 and 90000, and
                // a draw of 62500 gives radius 250.
                var radius = (float)Math.Sqrt(ltRadius[i]);
                setAnimeSequence(i, item, ltDegrees[i], radius, TargetTransform.position, 
                    onItemBegin, 
                    () =>
                    {
                        // onItemComplete receives the number of items finished before this one, 0
                        // for the first. onComplete fires when the counter reaches the number of
                        // items played, at most the pool's; with a count of 0 no callback fires.
                        if (null != onItemComplete) { onItemComplete(completeItemCounter); }

                        completeItemCounter++;
                        if (completeItemCounter == Math.Min(collectionCount, mItemPool.Count))
                        {
                            if (null != onComplete) { onComplete(); }
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Builds one item's timeline. It waits StartInterval * index, then bursts from anchored
        /// zero to the random point over SplashDuration while fading its images in. It waits
        /// PauseInterval, moves to collectionPoint in world space over CollectionDuration, and
        /// scales 1 to 1.5 and then to 0, 0.15 s each. Finally it parks the item and calls
        /// onComplete.
        /// </summary>
        void setAnimeSequence(int index, RectTransform item, float degrees, float radius, Vector3 collectionPoint, Action onBegin, Action onComplete)
        {
            item.transform.position = Vector3.zero;
            item.anchoredPosition = Vector2.zero;
            item.localScale = Vector3.one;

            var images = item.GetComponentsInChildren<Image>();

            foreach (var image in images)
            {
                // Sets every child image's alpha to 0. OnPlay below fades the images back to 1
                // over SplashDuration.
                image.DOFade(0, 0);
            }

            var sequence = DOTween.Sequence();
            if (null != mSequenceList)
            {
                mSequenceList.Add(sequence);
            }

            Tweener tween = null;

            sequence.AppendInterval(this.StartInterval * index);

            Vector2 splashUIPoint = targetUIPoint(item.anchoredPosition, degrees, radius);
            tween = item.DOAnchorPos(splashUIPoint, SplashDuration)
                          .SetEase(SplashEase)
                          .OnPlay(() =>
                          {
                              if (null != onBegin) onBegin();
                              foreach (var image in images)
                              {
                                  image.DOFade(1, SplashDuration).SetEase(SplashEase);
                              }
                          });                           

            sequence.Append(tween);
            sequence.AppendInterval(this.PauseInterval);

            tween = item.DOMove(collectionPoint, CollectionDuration)
                          .SetEase(CollectionEase);
            sequence.Append(tween);


            // One setter scales all three axes and is shared by both scale tweens. Their getters
            // return constants, so the pop always runs from 1 to 1.5 and then from 1.5 to 0.
            DOSetter<float> setter = new DOSetter<float>((value) =>
            {
                item.localScale = new Vector3(value, value, value);
            });

            tween = DOTween.To(() => 1.0f, setter, 1.5f, 0.15f);
            sequence.Append(tween);

            tween = DOTween.To(() => 1.5f, setter, 0.0f, 0.15f);
            sequence.Append(tween);

            sequence.OnComplete(() =>
            {
                //游戏对象复位
                item.position = sOriginPoint;

                if (null != onComplete) onComplete();
            });
        }

        /// <summary>
        /// Example: origin (0,0) at 90 degrees and radius 250 gives (250,0), and 0 degrees gives
        /// (0,250). Angles run clockwise from up.
        /// </summary>
        Vector2 targetUIPoint(Vector2 origin, float degrees, float radius)
        {
            //angle 转arc
            double arc = Mathf.Deg2Rad * degrees;
            float x = (float)(origin.x + Math.Sin(arc) * radius);
            float y = (float)(origin.y + Math.Cos(arc) * radius);
            return new Vector2(x, y);
        }
    }
}
