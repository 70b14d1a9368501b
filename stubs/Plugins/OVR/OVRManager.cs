// Stand-in for the Oculus SDK's manager and its HMD display (OVRManager, OVRDisplay).

public static class OVRManager
{
	public static OVRDisplay display { get; } = new OVRDisplay();
}

public class OVRDisplay
{
	// How many times the game asked to recentre the HMD; the host reads it.
	public int recenterCount { get; private set; }

	public void RecenterPose() { recenterCount++; }
}
