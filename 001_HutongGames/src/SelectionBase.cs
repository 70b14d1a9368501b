/*
 * The attribute makes scene-view clicks on child objects select this object.
 */
using UnityEngine;

[SelectionBase]
public class SelectionBase : MonoBehaviour {
}
