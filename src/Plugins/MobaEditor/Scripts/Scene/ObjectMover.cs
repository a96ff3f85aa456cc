/*
 * On Start, tweens this object's position once to where MoveToTrans is at that moment, over
 * Duration seconds after Delay, using Ease. The tween is killed once it completes.
 */
using DG.Tweening;
using UnityEngine;

namespace Plugins.MobaEditor.Scripts.Scene
{
    public class ObjectMover : MonoBehaviour
    {
        public Transform MoveToTrans;
        public float Duration;
        public float Delay;
        public Ease Ease = Ease.Linear;
        private void Start()
        {
            Move();
        }

        private void Move()
        {
           this.transform.DOMove(MoveToTrans.position, Duration).SetDelay(Delay).SetEase(Ease).SetAutoKill();
        }
    }
}
