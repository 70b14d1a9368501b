/*
 * Runs every frame, in the editor too, after other updates, and snaps this object onto up to two
 * followed transforms: each applies a position offset rotated into that transform's frame plus an
 * extra Euler rotation. While only a path is set, the first target is looked up by name each frame
 * until it is found. When both targets apply, the second is written last and wins.
 */
using UnityEngine;
using System;


[ExecuteInEditMode]
[SelectionBase]
public class IKTarget : MonoBehaviour 
{
	public Transform followTransform;
	public String followTransformPath;
	public Vector3 followTransformOffset;
	public Vector3 followTransformOffsetRotation;

	public Transform followTransform2;
	public Vector3 followTransformOffset2;
	public Vector3 followTransformOffsetRotation2;

	public string targetName = "Default";
	public bool useFollowTransform = true, useFollowTransform2 = true;

	void Start() 
	{
	}

	void LateUpdate() 
	{
		if (followTransformPath != null && followTransformPath != "" && followTransform == null) {
			GameObject followObject = GameObject.Find (followTransformPath);
			if (followObject != null) {
				followTransform = followObject.transform;
			}
		}
		if (followTransform != null && useFollowTransform) {
			transform.position = followTransform.position + followTransform.rotation * followTransformOffset;
			transform.rotation = followTransform.rotation * Quaternion.Euler (followTransformOffsetRotation);
		}

		if (followTransform2 != null && useFollowTransform2) {
			transform.position = followTransform2.position + followTransform2.rotation * followTransformOffset2;
			transform.rotation = followTransform2.rotation * Quaternion.Euler (followTransformOffsetRotation2);
		}
	}

	private void SetIKTargetTransform(Transform xForm) 
	{
		followTransform = xForm;
	}
}
