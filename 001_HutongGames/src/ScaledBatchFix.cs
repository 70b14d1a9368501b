using UnityEngine;

/// <summary>
/// http://forum.unity3d.com/threads/null-pointer-exception-when-re-enabling-a-particle-system.97340/
/// Issues with ParticleSystem in objects that have nonunit local scale
/// </summary>
public class ScaledBatchFix : MonoBehaviour {
}
