/*
 * Holds guide data on a GameObject: binding points, counters, object names and two lightmap
 * controllers. GetLookingObj returns null for any name not in lookingObjDic. Unity does not
 * serialize that dictionary property, so its entries must come from code at runtime.
 */
using System.Collections.Generic;
using Assets.Plugins.MobaEditor.Scripts.Lightmap;
using UnityEngine;
using Object = UnityEngine.Object;

public class GuideBinding : MonoBehaviour
{
    public List<Transform> bindingPoints = new List<Transform>();
    public int transCount;
    public int lookingCount;
    public int transLastCount;
    public int lookingLastCount;
    public List<string> lookingObjs = new List<string>();
    public Dictionary<string, GameObject> lookingObjDic { get; private set; } = new Dictionary<string, GameObject>();
    public LightmapDataController UnBrokenLightMap;
    public LightmapDataController BrokenLightMap;

    public GameObject GetLookingObj(string name)
    {
        GameObject go = null;
        if (!lookingObjDic.TryGetValue(name, out go))
        {
            return null;
        }

        return go;
    }
}
