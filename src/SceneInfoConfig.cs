/*
 * Holds a map's scene settings as public serialized fields and switches the main camera between a
 * top-down perspective view and an orthographic view. The fields cover the map id, size, name,
 * prefab path, intersection points, safe points and NPC hide points.
 */
using Plugins.MobaEditor.Scripts.Scene;
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Xml.Serialization;
using SC.Basic.FixNum;
using Assets.Plugins.SC.Basic.FixNum;
using Assets.Plugins.MobaEditor.Scripts;

[System.Serializable]
public class SceneInfoConfig : MonoBehaviour
{
	public enum CameraType
	{
		Perspective,
		Ortho,
	}
	//XmlSerializer 序列化脚本时, 成员需要是public!!!

	[SerializeField]
	public int mMapId;
	[SerializeField]
	public FixRect SceneSize;
	[SerializeField]
	public string mSceneName;

	/// <summary>
	/// 场景prefab资源地址
	/// </summary>
	[SerializeField]
	public string mScenePath;

	[SerializeField]
	public List<SceneIntersectionConfig> IntersetionPtList = new List<SceneIntersectionConfig>();

	/// <summary>
	/// 安全区域的点集, 英雄移动不会进入非安全区域
	/// </summary>
	[SerializeField]
	public List<FixVec2> SafePoints = new List<FixVec2>();

	//客户端NPC的隐藏是根据位置进行的，地图需要配置客户端NPC隐藏的区域
	[SerializeField]
	public List<FixVec2> NPCHidePoints = new List<FixVec2>();

	/// <summary>
	/// Not serialized, so it resets to Ortho on every load; the early return in changeCameraType
	/// then skips a call with Ortho even if the camera is actually perspective.
	/// </summary>
	[NonSerialized]
	public CameraType mCameraType = CameraType.Ortho;

	/// <summary>
	/// Uses Camera.main. Perspective keeps the camera's x and z but sets its height to 16, while
	/// Ortho sets size 10 and leaves the position alone; both point the camera straight down.
	/// </summary>
	public void changeCameraType( CameraType type ) {
        if (mCameraType == type)
        {
			return;
        }
		mCameraType = type;
		switch (type)
		{
			case CameraType.Perspective:
				{
					Camera.main.orthographic = false;
					Vector3 position = Camera.main.transform.position;
					position.y = 16;
					Camera.main.transform.position = position;
					Camera.main.transform.forward = Vector3.down;
					break;
				}
			case CameraType.Ortho:
				{
					Camera.main.orthographic = true;
					Camera.main.orthographicSize = 10;
					Camera.main.transform.forward = Vector3.down;
					break;
				}
			default:
				break;
		}

	}
}
