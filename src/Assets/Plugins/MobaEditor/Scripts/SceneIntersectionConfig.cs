/*
 * Holds one named intersection point as serialized data: a name string and a FixVec2 position,
 * each exposed through a read-write property.
 */
using System;
using UnityEngine;
using SC.Basic.FixNum;

namespace Assets.Plugins.MobaEditor.Scripts
{
    [Serializable]
    public class SceneIntersectionConfig
    {
		[SerializeField]
		private string mInterPtName;

		[SerializeField]
		private FixVec2 mInterPtPosition = new FixVec2();

		public string InterPtName { get => mInterPtName; set => mInterPtName = value; }

		public FixVec2 InterPtPosition { get => mInterPtPosition; set => mInterPtPosition = value; }
    }
}
