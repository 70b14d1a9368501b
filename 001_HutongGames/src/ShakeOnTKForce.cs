using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Get a wobbly effect when this script is used on a mesh-renderer.
/// Either have a mesh on the object, add the transform to wobble to the "ShakeTransform" slot, or
/// an empty child will be added to wobble with the object copying the mesh/material/meshfilter from the parent.
/// </summary>
[RequireComponent(typeof(TKInterativeObject))]
public class ShakeOnTKForce : MonoBehaviour
{
	public Transform ShakeTransform;
	public float ShakeMultiplier = 0.6f;

	public float ShakeMultiplierRotation = 0.6f;

	public float JointBreakImpulseMultiplier = 1f;
	public List<JointMeta> jointsToBreak;

	public bool debugLogForceApplied = false;

	#region privates
	private Transform		childMeshContainer;
	private MeshRenderer	meshRenderer;
	private MeshFilter		meshFilter;

	/// <summary>
	/// Returns the transform of the mesh to use for wobbling.
	/// </summary>
	public Transform ChildMeshTransform
	{
		// Throws when Awake set no container: ShakeTransform was this transform, or there was no
		// MeshRenderer and MeshFilter.
		get { return childMeshContainer.transform; }
	}

	void Awake()
	{
		meshRenderer = GetComponent<MeshRenderer>();
		meshFilter = GetComponent<MeshFilter>();

		if (ShakeTransform != null) //Shake transform provided
		{
			// Wobbling this transform itself is refused, which leaves childMeshContainer null.
			if (ShakeTransform == transform)//Can't use self...
			{
				Debug.LogWarning("You cannot use ShakeOnTKForce's tranform as the 'ShakeTransform', either add a MeshRenderer and MeshFilter, or reference a child transform!");
			}
			else
			{
				childMeshContainer = ShakeTransform;
			}
		}
		else if (meshRenderer != null && meshFilter != null) //Mesh and mesh-filter exist, copy to child
		{
			var dummyGo = new GameObject("Mesh Shake Dummy");
			childMeshContainer = dummyGo.transform;

			//Copy material and mesh.
			childMeshContainer.transform.parent = transform;
			// Identity local pose and unit scale make the child draw the mesh exactly where the
			// parent did.
			childMeshContainer.transform.localPosition = Vector3.zero;
			childMeshContainer.transform.localRotation = Quaternion.identity;
			childMeshContainer.transform.localScale = Vector3.one;

			var newMeshRenderer = dummyGo.AddComponent<MeshRenderer>();
			newMeshRenderer.sharedMaterial = meshRenderer.sharedMaterial;
			var newMeshFilter = dummyGo.AddComponent<MeshFilter>();
			newMeshFilter.sharedMesh = meshFilter.sharedMesh;

			// Destroy is deferred to the end of the frame, so the fields are repointed at the
			// copies now rather than left on dying components.
			Destroy(meshRenderer); //Destroy, but manage references!
			Destroy(meshFilter);
			meshRenderer = newMeshRenderer;
			meshFilter = newMeshFilter;
		}
		else //No valid transform
		{
			Debug.LogWarning("No valid transform to wobble mesh!");
		}

	}

	/// <summary>
	/// Serializable so the jointsToBreak list can be edited in the inspector.
	/// </summary>
	[System.Serializable]
	public class JointMeta
	{
		public Joint joint;
		public float breakForce;
	}
	#endregion
}
