/*
 * Launches a ball and destroys it with an "FX_Reset" particle effect once it has gone destroyTime
 * seconds without being held by telekinesis.
 */
using UnityEngine;

public class TennisBall : MonoBehaviour
{
    public TKInterativeObject tko;

    float timer;
    float destroyTime = 5.0f;

    public void Launch(Transform LaunchPos, float strength) {

        // The first child's local offset is scaled into the world velocity as is; for example, a
        // child at (0,1,2) with strength 3 gives (0,3,6).
        Vector3 pos = LaunchPos.GetChild(0).transform.localPosition;

        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().velocity = pos * strength;
    }

    public void Update() {
        // The timer is zeroed every frame the ball is held, so the five seconds count from
        // release.
        if (GameController.Instance.PlayerController.TKObject == this.gameObject) {
            timer = 0.0f;
            return;
        }

        timer += Time.deltaTime;
        if (timer >= destroyTime) {
            OneShotParticleSystemManager.inst.Play("FX_Reset", transform.position, Quaternion.identity, Vector3.one, null, true);
            Destroy(this.gameObject);
            return;
        }
    }
}
