/*
 * Scales every transform in ScaleTransList uniformly from BeginScale to EndScale between BeginTime
 * and EndTime seconds after Start. Outside that window nothing changes, so the scales keep the
 * last value set inside it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Plugins.MobaEditor.Scripts.Scene
{
    public class ObjectSacler: MonoBehaviour
    {

        public float BeginTime;
        public float EndTime;
        public float BeginScale;
        public float EndScale;
        public List<Transform> ScaleTransList;
        private float _timeStamp;
        // Use this for initialization
        void Start()
        {
            this._timeStamp = Time.time;
        }
        // Update is called once per frame
        void Update()
        {
            var deltaTime = Time.time - this._timeStamp;
            if (deltaTime >= BeginTime && deltaTime <= EndTime)
            {
                // For example, with times 1 to 3 and scales 0 to 2, at 2 seconds percent is 0.5,
                // which gives scale 1.
                var percent = Mathf.InverseLerp(BeginTime, EndTime, deltaTime);
                var scale = Mathf.Lerp(BeginScale, EndScale, percent);
                this.ScaleObject(scale);
            }
        }

        private void ScaleObject(float scale)
        {
            foreach (var transform in ScaleTransList)
            {
                // This sets the local scale on all three axes, replacing any non-uniform scale.
                transform.localScale = Vector3.one * scale;
            }
        }
    }
}
