/*
 * Logs the object's world-space forward direction when the component is enabled and when it
 * starts.
 */
using UnityEngine;

public class ShowForward : MonoBehaviour
{
    [ExecuteInEditMode]
    void Start () {
        Debug.Log(this.gameObject.transform.forward);
    }
    [ExecuteInEditMode]
    void OnEnable()
    {
        Debug.Log(this.gameObject.transform.forward);
    }

}
