// Stand-in for the Oculus SDK's manager and its HMD display (OVRManager, OVRDisplay).
using System;

public static class OVRManager
{
	public static OVRDisplay display { get; } = new OVRDisplay();
}

public class OVRDisplay
{
	public void RecenterPose() { throw new NotImplementedException(); }
}
