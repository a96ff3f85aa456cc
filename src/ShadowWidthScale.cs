/*
 * A per-object factor for shadow quad size, read from the child named "body".
 */
using UnityEngine;

public class ShadowWidthScale : MonoBehaviour
{
    public float Scale = 1.0f;
}
