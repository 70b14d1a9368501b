using UnityEngine;

public class OVRWaitCursor : MonoBehaviour {
    public Vector3 rotateSpeeds = new Vector3(0, 0, -60);

	// Update is called once per frame
	void Update () {
        // Speeds are degrees per second, so -60 on Z gives one turn every six seconds.
        transform.Rotate(rotateSpeeds * Time.smoothDeltaTime);
	}
}
