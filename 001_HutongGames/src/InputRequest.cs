/// <summary>
/// The inputs OVRPoller reads from each device. OVRPoller walks them as 0..4, so keep the values.
/// </summary>
public enum InputRequest
{
	primary = 0,
	secondary = 1,
	back = 2,
	rotation = 3,
	position = 4
}
