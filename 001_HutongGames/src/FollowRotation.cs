/*
 * Turns this transform toward the target's rotation, with the Euler axes not enabled by useX, useY
 * and useZ zeroed. When no target is set, it falls back to the camera's
 * TrackingSpace/RightEyeAnchor child.
 */
using UnityEngine;

public class FollowRotation : MonoBehaviour
{
    public Transform target;
    public float minDiff;
    public float maxDiff;

    public bool useX;
    public bool useY;
    public bool useZ;

    // Use this for initialization
    public void Start()
    {
        if (!target)
        {
            target = GameController.Instance.CameraController.transform.Find("TrackingSpace/RightEyeAnchor");
        }
    }

    // Update is called once per frame
    private void Update()
    {
        Vector3 _targetRotation = target.rotation.eulerAngles;
        _targetRotation.x *= useX ? 1 : 0;
        _targetRotation.y *= useY ? 1 : 0;
        _targetRotation.z *= useZ ? 1 : 0;

        var targetRotation = Quaternion.Euler(_targetRotation);

        var myRotation = transform.rotation;

		var diffAngle = Quaternion.Angle(myRotation, targetRotation);
		var diffAngleAbs = Mathf.Abs(diffAngle);

		// There is no turn within minDiff degrees. Beyond maxDiff it jumps straight back to
		// maxDiff, and in between the speed grows linearly: with minDiff 5, maxDiff 25 and a 15
		// degree gap it turns 7.5 degrees per second.
		if (diffAngleAbs > minDiff)
		{
			float finalSpeed;

			if (diffAngleAbs > maxDiff)
			{
				finalSpeed = diffAngleAbs - maxDiff;
			}
			else
			{
				finalSpeed = Mathf.Max(0.1f, Mathf.Lerp(0.0f, diffAngle, (diffAngleAbs - minDiff) / (maxDiff - minDiff))) * Time.deltaTime;
			}

			transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, finalSpeed);
		}
    }
}
