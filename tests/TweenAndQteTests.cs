/*
 * Runs the tween-based movers, the effects and the fall QTE through time, stepping EngineLoop with
 * a fixed frame length. Positions, triggers, sounds and callbacks are checked at known clock
 * times. RunTo advances whole frames until Time.time reaches a target, so every check lands on the
 * first frame at or past that time. Each component is built from bare GameObjects with its fields
 * filled in before the first frame runs. Qte assembles the controller's animators, sliders, audio
 * sources and effect objects as children, and Swipe presses the mouse on one frame and releases it
 * elsewhere on the next.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Plugins.MobaEditor.Scripts.Scene;
using Plugins.MobaEditor.Scripts.UIExtensions.Effect;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Counts OnEnable calls, to see an effect object restarted.</summary>
    public class EnableCounter : MonoBehaviour
    {
        /// <summary>
        /// Counting starts at 1, because adding the component to an active object already enables
        /// it; the QTE checks build on that baseline.
        /// </summary>
        public int Count;
        void OnEnable() { Count++; }
    }

    public class TweenAndQteTests : SceneTest
    {
        const float Dt = 0.02f;
        /// <summary>
        /// This is where the resource effect keeps idle pooled items, as the checks below show.
        /// </summary>
        static readonly Vector3 Parked = new Vector3(9999, 9999, 9999);

        /// <summary>
        /// The 1e-4 slack absorbs the float error from adding 0.02 repeatedly, so RunTo(0.5f) from
        /// zero stops after 25 frames instead of running a 26th.
        /// </summary>
        static void RunTo(float time) { while (Time.time < time - 1e-4f) EngineLoop.RunFrame(Dt); }

        static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            // This is Euclidean distance, so the tolerance acts as a radius around the expected
            // point.
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");
        }

        /// <summary>
        /// The target is at (10, 0, 0), with a 0.5 s delay and a 1 s move, so under linear ease the
        /// object is halfway along at 1 s.
        /// </summary>
        static ObjectMover Mover(Ease ease)
        {
            var mover = new GameObject("cube").AddComponent<ObjectMover>();
            mover.MoveToTrans = new GameObject("target").transform;
            mover.MoveToTrans.position = new Vector3(10, 0, 0);
            mover.Delay = 0.5f;
            mover.Duration = 1f;
            mover.Ease = ease;
            return mover;
        }

        [Fact]
        public void ObjectMoverMovesAfterItsDelayToTheTargetAsReadAtStart()
        {
            var mover = Mover(Ease.Linear);
            RunTo(0.5f);
            // The object is still at the origin when the delay ends.
            Near(Vector3.zero, mover.transform.position);
            RunTo(1f);
            Near(new Vector3(5, 0, 0), mover.transform.position);
            // Moving the target mid-flight changes nothing, because the destination was read when
            // the move started. The object ends exactly at (10, 0, 0) and stays there.
            mover.MoveToTrans.position = new Vector3(-10, 0, 0);
            RunTo(1.5f);
            Assert.Equal(new Vector3(10, 0, 0), mover.transform.position);
            RunTo(3f);
            Assert.Equal(new Vector3(10, 0, 0), mover.transform.position);
        }

        [Fact]
        public void GoldCoinsJumpFromTheOriginToLandAroundTheParent()
        {
            var root = new GameObject("coins");
            root.transform.position = new Vector3(3, 2, -1);
            var coins = root.AddComponent<GoldCoinExplodeAnimation>();
            // Eight coins start inactive at scattered local positions, so Play can be seen both
            // activating them and recentring them.
            coins.animators = Enumerable.Range(0, 8).Select(i =>
            {
                var coin = new GameObject("coin" + i);
                coin.transform.SetParent(root.transform, false);
                coin.transform.localPosition = new Vector3(i, 4, 0);
                coin.SetActive(false);
                return coin.AddComponent<Animator>();
            }).ToArray();
            // After one frame, the component has registered itself as the current animation.
            EngineLoop.RunFrame(Dt);
            Assert.Same(coins, GoldCoinExplodeAnimation.Current);

            coins.Play();
            Assert.All(coins.animators, a => Assert.True(a.gameObject.activeSelf && a.transform.localPosition == Vector3.zero));
            // Play ran one frame in. About 0.85 s later every coin has landed at the parent's
            // height of 2, within 5 of the parent's x/z position (3, −1).
            RunTo(Dt + 0.85f);
            var landed = coins.animators.Select(a => a.transform.position).ToArray();
            Assert.All(landed, p =>
            {
                Assert.Equal(2f, p.y, 4);
                Assert.True(new Vector2(p.x - 3, p.z + 1).magnitude <= 5f + 1e-4f);
            });
            RunTo(2f);
            // The landed positions stay exactly the same afterwards.
            Assert.Equal(landed, coins.animators.Select(a => a.transform.position).ToArray());

            // ResetAnimation sets each coin's scale to the given factor and deactivates it.
            coins.ResetAnimation(2);
            Assert.All(coins.animators, a => Assert.True(a.transform.localScale == Vector3.one * 2 && !a.gameObject.activeSelf));
        }

        [Fact]
        public void DestroyingAnOlderCoinAnimationKeepsTheNewerCurrent()
        {
            var older = new GameObject("a").AddComponent<GoldCoinExplodeAnimation>();
            // The older component runs its first frame before the newer one is even made.
            EngineLoop.RunFrame(Dt);
            var newer = new GameObject("b").AddComponent<GoldCoinExplodeAnimation>();
            newer.animators = new Animator[0];
            newer.Play();
            EngineLoop.RunFrame(Dt);
            // Destroying the older component leaves the newer one as Current, and destroying that
            // one clears Current to null.
            UnityEngine.Object.Destroy(older);
            EngineLoop.RunFrame(Dt);
            Assert.Same(newer, GoldCoinExplodeAnimation.Current);
            UnityEngine.Object.Destroy(newer);
            EngineLoop.RunFrame(Dt);
            Assert.Null(GoldCoinExplodeAnimation.Current);
        }

        [Fact]
        public void CameraShakerShakesWithinEachLevelsStrengthForItsDuration()
        {
            var camera = new GameObject("camera").AddComponent<Camera>();
            var shaker = camera.gameObject.AddComponent<CameraShaker>();
            var start = new Vector3(1, 2, 3);
            camera.transform.localPosition = start;
            // Each tuple holds a level, its duration in seconds and the largest displacement
            // allowed.
            var levels = new[] { (CameraShaker.ShakeLevel.L1, 0.1f, 0.07f), (CameraShaker.ShakeLevel.L2, 0.1f, 0.1f), (CameraShaker.ShakeLevel.L3, 0.13f, 0.15f) };
            foreach (var (level, duration, strength) in levels)
            {
                shaker.ShakeCameraByLevel(level);
                float end = Time.time + duration, farthest = 0f;
                // Stopping 0.006 s early leaves at least the last 0.005 s frame of the shake still
                // to run.
                while (Time.time < end - 0.006f)
                {
                    EngineLoop.RunFrame(0.005f);
                    farthest = Mathf.Max(farthest, Vector3.Distance(start, camera.transform.localPosition));
                }
                // The peak offset must reach at least half the strength and never exceed it.
                Assert.InRange(farthest, strength / 2, strength + 1e-5f);
                Assert.NotEqual(start, camera.transform.localPosition); // still shaking
                while (Time.time < end - 1e-4f) EngineLoop.RunFrame(0.005f);
                // Once the duration has passed, the camera is back exactly at its starting local
                // position, before the next level begins.
                Assert.Equal(start, camera.transform.localPosition);
            }
        }

        static ResourceCollectionEffect Collector()
        {
            var item = new GameObject("item", typeof(RectTransform));
            // The item template carries an Image child, which the checks use to tell whether an
            // item is visible.
            new GameObject("icon", typeof(Image)).transform.SetParent(item.transform, false);
            var fx = new GameObject("fx", typeof(RectTransform)).AddComponent<ResourceCollectionEffect>();
            // A Precount of 3 yields three copies of the item as children of the effect, as Items
            // shows after the first frame.
            fx.Precount = 3;
            fx.ResourceItem = (RectTransform)item.transform;
            fx.TargetTransform = new GameObject("target").transform;
            fx.TargetTransform.position = new Vector3(500, 300, 0);
            return fx;
        }

        static RectTransform[] Items(ResourceCollectionEffect fx)
        {
            // Every child of the effect is counted as a pooled item.
            return Enumerable.Range(0, fx.transform.childCount).Select(i => (RectTransform)fx.transform.GetChild(i)).ToArray();
        }

        [Fact]
        public void ResourceItemsSplashOutFlyToTheTargetPopAndParkAgain()
        {
            var fx = Collector();
            EngineLoop.RunFrame(Dt);
            var items = Items(fx);
            Assert.Equal(3, items.Length);
            Assert.All(items, i => Assert.Equal(Parked, i.position));

            int begun = 0, completed = 0;
            var itemsDone = new List<int>();
            float t0 = Time.time;
            // Play takes the count plus three callbacks: begin, item done with its index, and
            // completion.
            fx.Play(3, () => begun++, itemsDone.Add, () => completed++);
            EngineLoop.RunFrame(Dt);
            Assert.Equal(1, begun); // the others wait their StartInterval, unseen
            // An item still waiting to start has a fully transparent icon.
            Assert.Equal(0f, items[2].GetComponentInChildren<Image>().color.a);
            RunTo(t0 + 0.5f); // all splashed out, pausing
            Assert.Equal(3, begun);
            // Splashed items sit 200 to 300 from the effect's anchor and are fully opaque.
            Assert.All(items, i => Assert.InRange(i.anchoredPosition.magnitude, 200f, 300f));
            Assert.All(items, i => Assert.Equal(1f, i.GetComponentInChildren<Image>().color.a));
            var splash = items[0].position;
            var target = fx.TargetTransform.position;
            RunTo(t0 + 0.9f); // the first item halfway from its splash point to the target
            // At 0.9 s the first item is within one unit of the midpoint between its own splash
            // point and the target.
            Near((splash + target) / 2, items[0].position, 1f);
            RunTo(t0 + 1.36f); // all at the target, popping
            // At 1.36 s every item is on the target and scaled above 1, and no item has been
            // reported done yet.
            Assert.All(items, i => { Near(target, i.position); Assert.True(i.localScale.x > 1f); });
            Assert.Empty(itemsDone);
            RunTo(t0 + 1.7f);
            // By 1.7 s the items are reported in index order, completion fires once, and each item
            // is parked again at zero scale.
            Assert.Equal(new[] { 0, 1, 2 }, itemsDone);
            Assert.Equal(1, completed);
            Assert.All(items, i => Assert.True(i.position == Parked && i.localScale == Vector3.zero));
        }

        [Fact]
        public void AnEarlyPlayRunsOnceAfterStartShortOfItemsAndResetStopsAll()
        {
            var fx = Collector();
            int begun = 0, completed = 0;
            var itemsDone = new List<int>();
            // Play is called before the first frame and asks for five items, while only three are
            // pooled.
            fx.Play(5, () => begun++, itemsDone.Add, () => completed++);
            RunTo(2f);
            // The single error names the shortfall as 3/5, and the play still runs once with the
            // three items, completing once.
            Assert.Contains("3/5", Assert.Single(EngineLoop.Logs, l => l.Key == LogType.Error).Value);
            Assert.Equal(3, begun);
            Assert.Equal(new[] { 0, 1, 2 }, itemsDone);
            Assert.Equal(1, completed);

            // A null begin callback is accepted.
            fx.Play(3, null, itemsDone.Add, () => completed++);
            RunTo(2.5f);
            // Reset mid-play parks every item at once and keeps it parked, and no further item or
            // completion callback arrives.
            fx.Reset();
            Assert.All(Items(fx), i => Assert.Equal(Parked, i.position));
            RunTo(4f);
            Assert.All(Items(fx), i => Assert.Equal(Parked, i.position));
            Assert.Equal(3, itemsDone.Count);
            Assert.Equal(1, completed);

            // Destroying the effect destroys its pooled items with it.
            var items = Items(fx);
            UnityEngine.Object.Destroy(fx);
            EngineLoop.RunFrame(0.02f);
            // A destroyed Unity object compares equal to null, so this checks that every pooled
            // item was destroyed along with the effect.
            Assert.All(items, i => Assert.True(i == null));
        }

        static PlayerFallQteController Qte()
        {
            // Every part is a child of the controller. The tips, both sliders and the black
            // overlay start hidden, and the HP text starts at 100.
            var q = new GameObject("qte").AddComponent<PlayerFallQteController>();
            GameObject G(string name)
            {
                var go = new GameObject(name);
                go.transform.SetParent(q.transform, false);
                return go;
            }
            T C<T>(string name) where T : Component => G(name).AddComponent<T>();
            q.PlayerAnimator = C<Animator>("player");
            q.FirstHitObjectAnimator = C<Animator>("hit1");
            q.SecondHitObjectAnimator = C<Animator>("hit2");
            q.ThirdHitObjectAnimator = C<Animator>("hit3");
            q.ThirdHitObjectRenderer = q.ThirdHitObjectAnimator.gameObject.AddComponent<MeshRenderer>();
            q.TipsGo = G("tips");
            q.LeftSlider = C<Slider>("left");
            q.LeftSliderGo = q.LeftSlider.gameObject;
            q.RightSlider = C<Slider>("right");
            q.RightSliderGo = q.RightSlider.gameObject;
            foreach (var go in new[] { q.TipsGo, q.LeftSliderGo, q.RightSliderGo }) go.SetActive(false);
            q.HpImage = C<Image>("hp");
            q.HpText = C<Text>("hpText");
            q.HpText.text = "100";
            q.VirtualCameraTrans = G("vcam").transform;
            q.RedEffectUI = G("red");
            q.PlayerDamageAudio = C<AudioSource>("damage");
            q.PlayerDodgeAudio = C<AudioSource>("dodge");
            q.PackageImpactAudio = C<AudioSource>("impact");
            // Hit effects carry counters, so each time one is re-enabled it can be counted.
            q.HitEffectGo = C<EnableCounter>("hitFx").gameObject;
            q.BlackUIGo = G("black");
            q.BlackUIGo.SetActive(false);
            q.NpcAnimator = C<Animator>("npc");
            q.NpcHitObjectAnimator = C<Animator>("npcHit");
            q.HitNpcEffectGo = C<EnableCounter>("npcFx").gameObject;
            return q;
        }

        static void Swipe(Vector3 from, Vector3 to)
        {
            EngineLoop.MousePosition = from;
            // The press happens on one frame; the move and release happen on the next, so the
            // swipe runs from the first mouse position to the second.
            EngineLoop.PressMouseButton(0);
            EngineLoop.RunFrame(Dt);
            EngineLoop.MousePosition = to;
            EngineLoop.ReleaseMouseButton(0);
            EngineLoop.RunFrame(Dt);
        }

        [Fact]
        public void FallQteRunsItsStagesWithADodgeAHitAndTheOverHit()
        {
            var q = Qte();
            int finished = 0;
            q.OnQteFinish = () => finished++;
            // A playing but inactive music source is added, so the final audio check covers
            // inactive sources as well.
            var music = new GameObject("music").AddComponent<AudioSource>();
            music.transform.SetParent(q.transform, false);
            music.Play();
            music.gameObject.SetActive(false);
            var hitFx = q.HitEffectGo.GetComponent<EnableCounter>();
            var npcFx = q.HitNpcEffectGo.GetComponent<EnableCounter>();
            RunTo(1.5f);
            Assert.False(q.ThirdHitObjectRenderer.enabled || q.RedEffectUI.activeSelf);
            Assert.Equal(3.375f, q.VirtualCameraTrans.localPosition.y, 3); // half the fly time, eased out

            q.StartQte();
            RunTo(3.1f);
            // The camera reaches its full height of 4.5. The earlier 3.375 is 0.75 of that,
            // matching a quadratic ease-out at half time.
            Assert.Equal(4.5f, q.VirtualCameraTrans.localPosition.y);
            Assert.Empty(q.FirstHitObjectAnimator.TriggersSet.Concat(q.NpcHitObjectAnimator.TriggersSet)); // idle until StartQte
            RunTo(4.6f); // first QTE, and the NPC's
            // The first QTE begins for the hit object and the NPC at the same time, and its
            // right-hand prompt appears about half a second later.
            Assert.Equal(new[] { "Begin" }, q.FirstHitObjectAnimator.TriggersSet);
            Assert.Equal(new[] { "Begin" }, q.NpcHitObjectAnimator.TriggersSet);
            Assert.False(q.RightSliderGo.activeSelf);
            RunTo(5.1f);
            Assert.True(q.RightSliderGo.activeSelf && q.TipsGo.activeSelf);
            // This is a mostly horizontal rightward swipe, made while the prompt shows.
            Swipe(new Vector3(100, 100), new Vector3(300, 120));
            RunTo(5.45f); // a dodge
            // A stage value of 1 means a dodge: the dodge sound plays, the prompt hides, and the
            // slider sits mid-way, reaching 1 by 6.1 s.
            Assert.Equal(1, q.PlayerAnimator.GetInteger("QteStage1"));
            Assert.Equal(1, q.FirstHitObjectAnimator.GetInteger("QteStage1"));
            Assert.Equal(1, q.PlayerDodgeAudio.PlayCount);
            Assert.False(q.TipsGo.activeSelf || q.RightSliderGo.activeSelf);
            Assert.InRange(q.RightSlider.value, 0.1f, 0.9f);
            Assert.Empty(q.NpcAnimator.TriggersSet);
            RunTo(6.1f);
            Assert.Equal(1f, q.RightSlider.value);
            // HP is untouched. The NPC is hit instead, and its effect fires once, bringing its
            // count to 2 after the start-up 1.
            Assert.Equal("100", q.HpText.text);
            Assert.True(q.NpcAnimator.IsTriggerSet("Hit"));
            Assert.Equal(2, npcFx.Count);

            RunTo(7.6f); // middle fall
            Assert.False(q.FirstHitObjectAnimator.gameObject.activeSelf);
            RunTo(11.1f); // second QTE, no swipe
            Assert.Equal(new[] { "Begin" }, q.SecondHitObjectAnimator.TriggersSet);
            Assert.True(q.LeftSliderGo.activeSelf && q.TipsGo.activeSelf);
            // The second QTE gets no swipe, and before its hit the hit effect is still at its
            // start-up count.
            Assert.Equal(1, hitFx.Count);
            RunTo(11.6f); // a hit
            // A stage value of 2 means a hit. HP drops by 20, to 0.8 fill and the text 80. The
            // device vibrates, the red overlay shows, the damage sound plays, and the hit effect
            // is re-enabled.
            Assert.Equal(2, q.PlayerAnimator.GetInteger("QteStage2"));
            Assert.Equal(2, q.SecondHitObjectAnimator.GetInteger("QteStage2"));
            Assert.Equal(0.8f, q.HpImage.fillAmount, 4);
            Assert.Equal("80", q.HpText.text);
            Assert.Equal(1, Handheld.VibrateCount);
            Assert.True(q.RedEffectUI.activeSelf);
            Assert.Equal(1, q.PlayerDamageAudio.PlayCount);
            Assert.Equal(2, hitFx.Count);
            RunTo(13.6f); // end fall
            Assert.False(q.SecondHitObjectAnimator.gameObject.activeSelf || q.RedEffectUI.activeSelf);

            RunTo(16.6f); // over-hit
            // The over-hit lands with no QTE: the third object is shown, then 20 more HP are lost,
            // with a second vibration and the impact sound.
            Assert.True(q.ThirdHitObjectRenderer.enabled);
            Assert.Equal(new[] { "Begin" }, q.ThirdHitObjectAnimator.TriggersSet);
            RunTo(17.6f);
            Assert.True(q.PlayerAnimator.IsTriggerSet("PrepareImpact") && q.PlayerAnimator.IsTriggerSet("ImpactHited"));
            Assert.Equal("60", q.HpText.text);
            Assert.Equal(2, Handheld.VibrateCount);
            Assert.Equal(1, q.PackageImpactAudio.PlayCount);
            Assert.Equal(3, hitFx.Count);
            Assert.False(q.BlackUIGo.activeSelf);
            RunTo(17.9f);
            // At 17.9 s the camera is in its end pose and the black overlay appears.
            Assert.Equal(new Vector3(0, 1, -0.2f), q.VirtualCameraTrans.localPosition);
            Assert.True(q.BlackUIGo.activeSelf);
            RunTo(19.4f);
            // The finish callback fires once, between 19.4 s and 20 s. After that no audio source
            // is playing, the inactive music included, and the NPC effect has not fired again.
            Assert.Equal(0, finished);
            RunTo(20f);
            Assert.Equal(1, finished);
            Assert.All(q.GetComponentsInChildren<AudioSource>(true), a => Assert.False(a.isPlaying));
            Assert.Equal(2, npcFx.Count);
        }

        static (int, int, string) QteOutcome(Vector3 firstSwipe, Vector3 secondSwipe)
        {
            // The test starts from a reset engine and swipes once in each QTE, at fixed times
            // after StartQte. It then reads both stage values and the HP text before the over-hit.
            EngineLoop.Reset();
            var q = Qte();
            EngineLoop.RunFrame(Dt);
            q.StartQte();
            var from = new Vector3(500, 500);
            RunTo(Dt + 3.2f);
            Swipe(from, from + firstSwipe);
            RunTo(Dt + 9.2f);
            Swipe(from, from + secondSwipe);
            RunTo(Dt + 12f);
            return (q.PlayerAnimator.GetInteger("QteStage1"), q.PlayerAnimator.GetInteger("QteStage2"), q.HpText.text);
        }

        [Fact]
        public void OnlyAMostlyHorizontalSwipeTheAskedWayDodges()
        {
            // The first QTE wants a rightward swipe and the second a leftward one. Left then left
            // loses only the first stage (HP 80), and a leftward swipe with a small vertical part
            // still dodges. Mostly vertical swipes and a tap dodge nothing.
            Assert.Equal((2, 1, "80"), QteOutcome(new Vector3(-200, 0), new Vector3(-200, 30))); // left, left
            Assert.Equal((2, 2, "60"), QteOutcome(new Vector3(50, 200), new Vector3(200, 0))); // mostly up, right
            Assert.Equal((2, 2, "60"), QteOutcome(Vector3.zero, new Vector3(-50, -200))); // a tap, mostly down
        }

        [Fact]
        public void ASwipeAfterTheHitWhileThePromptShowsIsNoDodge()
        {
            var q = Qte();
            EngineLoop.RunFrame(Dt);
            q.StartQte();
            RunTo(4.2f);
            Assert.True(q.RightSliderGo.activeSelf);
            Swipe(new Vector3(100, 100), new Vector3(300, 100));
            RunTo(10.2f);
            Assert.True(q.LeftSliderGo.activeSelf);
            Swipe(new Vector3(300, 100), new Vector3(100, 100));
            RunTo(12f);
            // The swipes land while each prompt still shows but after the hit was taken, so both
            // stages record 2, HP falls to 60, and no dodge sound plays.
            Assert.Equal((2, 2, "60", 0), (q.PlayerAnimator.GetInteger("QteStage1"), q.PlayerAnimator.GetInteger("QteStage2"), q.HpText.text, q.PlayerDodgeAudio.PlayCount));
        }
    }
}
