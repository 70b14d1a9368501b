using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attach beside a rigidbody to have it float in volumes with a <c>VolumePhysicsFXBuoyancy</c>.
/// </summary>
public class BuoyancyPoints: MonoBehaviour
{
	private Vector3[] _points;
	private float _pointsHalfHeight;
	private float _volume;
	/// <summary>
	/// Object's expected density.
	/// </summary>
	public float density = 500f;
	/// <summary>
	/// How many points to generate in <code>[0,1]^3</code>. Result count is <code>sliceNumber^3</code>.
	/// </summary>
	public int slicesPerAxis = 2;
	/// <summary>
	/// Ensure that <code>PoinNum &lt;= voxelsLimit</code>.
	/// </summary>
	public int voxelsLimit = 16;
	
	/// <summary>
	/// Position and rotation are reset to identity while sampling, so the world bounds are
	/// axis-aligned with the object and the points come out in its local space.
	/// </summary>
	private void Start()
	{
		//we set these values to identity to make calculations easier
		Quaternion bkpRot = this.transform.rotation;
		Vector3 bkpPos = this.transform.position;
		this.transform.rotation = Quaternion.identity;
		this.transform.position = Vector3.zero;
		
		
		//get/check our some needed components
		if (this.GetComponent<Collider>() == null)
		{
			Debug.LogError(string.Format("[Buoyancy.cs] Object \"{0}\" had no collider!", this.name));
		}
		// A missing collider is only logged. The next line still needs one and throws without it.
		var bound = this.GetComponent<Collider>().bounds;
		
		//get the smallest value from our bounding box
		if (bound.size.x < bound.size.y)
		{
			// _pointsHalfHeight starts as the smallest bounds dimension.
			_pointsHalfHeight = bound.size.x;
		}
		else
		{
			_pointsHalfHeight = bound.size.y;
		}
		
		if (bound.size.z < _pointsHalfHeight)
		{
			_pointsHalfHeight = bound.size.z;
		}
		
		//we need half of the height, divided by our total slices for our
		_pointsHalfHeight /= 2 * slicesPerAxis;
		
		//next check our rigidbody
		if (this.GetComponent<Rigidbody>() == null)
		{
			Debug.LogError(string.Format("[Buoyancy.cs] Object \"{0}\" had no Rigidbody!", this.name));
		}
		
		//finally we modify our center of mass
		this.GetComponent<Rigidbody>().centerOfMass = new Vector3(0f, -bound.extents.y*0, 0f) + this.transform.InverseTransformPoint(bound.center);

		//now it is time to calculate our points for buoyancy
		var pointsList = SliceIntoVoxels();
		// Reduces slicesPerAxis^3 points to at most voxelsLimit. The defaults give 8 points, which
		// is already under 16.
		WeldPoints(pointsList, voxelsLimit);
		_points = pointsList.ToArray();

		//reset back our transform values
		this.transform.rotation = bkpRot;
		// Restored only here, so an exception in between leaves the object at the origin.
		this.transform.position = bkpPos;
    }
	
	/// <summary>
	/// Generate a bunch of points inside our box bounds
	/// </summary>
	/// <returns>List of points</returns>
	private List<Vector3> SliceIntoVoxels()
	{
		//set our list to the amount of iteration we will do
		var list = new List<Vector3>(slicesPerAxis * slicesPerAxis * slicesPerAxis);

		//we want the points to be only inside our bounds
		var bound = this.GetComponent<Collider>().bounds;
		for (int i = 0; i < slicesPerAxis; i++)
		{
			for (int j = 0; j < slicesPerAxis; j++)
			{
				for (int k = 0; k < slicesPerAxis; k++)
				{
					// Each point sits at the centre of its cell. For example, 2 slices over size 1
					// starting at 0 give 0.25 and 0.75.
					float x = bound.min.x + (bound.size.x / slicesPerAxis) * ((float)i + 0.5f);
					float y = bound.min.y + (bound.size.y / slicesPerAxis) * ((float)j + 0.5f);
					float z = bound.min.z + (bound.size.z / slicesPerAxis) * ((float)k + 0.5f);
					var localposition = this.transform.InverseTransformPoint(new Vector3(x, y, z));
					list.Add(localposition);
				}
			}
		}
		return list;
	}
	
	/// <summary>
	/// Weld the two closest points in the list, until we reach our <c>targetCount</c>
	/// </summary>
	/// <param name="list">A list of points</param>
	/// <param name="targetCount">The target amount of points</param>
	private static void WeldPoints(IList<Vector3> list, int targetCount)
	{
		// Welding is skipped for fewer than 3 points or a target below 2, so the list can stay
		// above targetCount.
		if (list.Count <= 2 || targetCount < 2)
		{
			return;
		}
		//as long as we have too much points
		while (list.Count > targetCount)
		{
			//find our closest pair
			int firstPair, secondPair;
			FindClosestPoints(list, out firstPair, out secondPair);
			//create a middle point
			var newPoint = (list[firstPair] + list[secondPair])*0.5f;
			//as we merge, we remove this points, in order to avoid more iteration for finding them again
			list.RemoveAt(secondPair);
			list.RemoveAt(firstPair);
			//and we add our point back
			list.Add(newPoint);
		}
	}

	
	/// <summary>
	/// Find closest points in <c>list</c>
	/// </summary>
	/// <param name="list">A list of points</param>
	/// <param name="firstIndex">index of first closest point</param>
	/// <param name="secondIndex">index of second closest point</param>
	private static void FindClosestPoints(IList<Vector3> list, out int firstIndex, out int secondIndex)
	{
		// Cost is O(n^2) per merge. distanceMax is computed but never read.
		float distanceMin = float.MaxValue;//biggest value possible
		float distanceMax = float.MinValue;//smallest value possible
		
		firstIndex = 0;
		secondIndex = 1;
		
		for (int i = 0; i < list.Count - 1; i++)
		{
			for (int j = i + 1; j < list.Count; j++)
			{
				float distance = Vector3.Distance(list[i], list[j]);
				
				if (distance < distanceMin)
				{
					distanceMin = distance;
					firstIndex = i;
					secondIndex = j;
				}
				
				if (distance > distanceMax)
				{
					distanceMax = distance;
				}
			}
		}
	}



	public Vector3[] Points
	{
		get { return _points; }
	}
	
	public int PointNum
	{
		get
		{
			return _points.Length;
		}
	}
	
	public float PointsHalfHeight
	{
		get
		{
			return _pointsHalfHeight;
		}
	}
	
	/// <summary>
	/// Volume is mass divided by density. For example, mass 50 at density 500 gives 0.1.
	/// </summary>
	public float Volume
	{
		get
		{
			//calculated by the object's weight
			return this.GetComponent<Rigidbody>().mass / density;
		}
	}

	
	
	
	void OnDrawGizmos ()
	{
		if (_points == null)
		{
			return;
		}
		//draw our points inside the bounds
		Gizmos.color = UnityEngine.Color.yellow;
		foreach (var point in _points)
		{
			Gizmos.DrawCube(this.transform.TransformPoint(point), new Vector3(0.05f,0.05f,0.05f));
		}
	}
}
