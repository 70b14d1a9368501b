/*
 * Breaks an object into prepared pieces when it hits a collider tagged TagFracture. The hidden
 * fracture container is shown in its place, each piece gets the body's last sampled velocities, a
 * glass sound plays and the object is destroyed.
 */
using UnityEngine;

public class Fracturable : MonoBehaviour
{
    public GameObject fractureContainer;
	public float velocityToFracture = 10f;
	public bool allowResetAfterFracture = true;
	private Vector3 _velocity;
	private Vector3 _velocityAngular;
	public Esper.AudioClipWithVolume glassBreak;

    void Start()
    {
        if (fractureContainer == null)
        {
            Debug.LogError("Fracturable fractures container cannot be null!");
        }
        else
        {
            fractureContainer.SetActive(false);
        }
    }

	void Update()
	{
		// Velocities are sampled every frame so that the collision handler uses the motion
		// recorded before the impact.
		_velocity = GetComponent<Rigidbody>().velocity;
		_velocityAngular = GetComponent<Rigidbody>().angularVelocity;
	}

	void OnCollisionEnter(Collision collision)
	{
		if (collision.collider.tag != "TagFracture") return;

		Vector3 velocity = _velocity;
		Vector3 velocityAngular = _velocityAngular;

		// Moving the container to this object's parent keeps it alive, even if it sat under this
		// object, when this object is destroyed below.
		fractureContainer.transform.parent = gameObject.transform.parent;
		fractureContainer.SetActive(true);

		foreach (Transform c in fractureContainer.transform)
		{
			c.GetComponent<Rigidbody>().velocity = velocity;
			c.GetComponent<Rigidbody>().angularVelocity = velocityAngular;
		}

		// Dropping the reset clone stops a later puzzle reset from bringing the unbroken object
		// back.
		if (!allowResetAfterFracture)
		{
			GameController.Instance.LevelController.UnRegisterForCloneOnReset(gameObject);
		}

		OneShotAudioManager.inst.PlayAt(glassBreak.clip, transform.position, false, glassBreak.volume);

		Destroy(gameObject);
	}
}
