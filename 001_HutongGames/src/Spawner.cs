/*
 * Creates a copy of a prefab at a spawn node, or at this object when none is set, when tapped or
 * when Spawn is called. Spawning is refused while checking is on and any collider lies within 0.2
 * units of the spawn point.
 */
using UnityEngine;

public class Spawner : MonoBehaviour, ISpawn
{
	public GameObject spawnObject;
	
	public GameObject spawnNode;
	
	private GameObject gameObjectSpawned;
	public bool multipleSpawnObjectsAllowed = true;
	public bool checkSpawnNodeIsClear = true;

	// Use this for initialization
	void Start () {
		if (GetComponent<EventReceiverInput>() != null) {
			GetComponent<EventReceiverInput>().OnEventReceiveTapDown = Spawn;
		}
	}

	public void Spawn() {
		if (!IsSpawnObjectAllowed) return; 
		
		// With multiple spawns off, the first call instantiates and later calls move that same
		// instance back and stop its motion instead of making another.
		if(multipleSpawnObjectsAllowed == false && gameObjectSpawned == null) {
			SpawnObject();
		}
		else if(multipleSpawnObjectsAllowed == false && gameObjectSpawned != null) {
			gameObjectSpawned.transform.position = GetSpawnPosition();
			gameObjectSpawned.transform.rotation = GetSpawnRotation();
			if (gameObjectSpawned.GetComponent<Rigidbody>()) {
				gameObjectSpawned.GetComponent<Rigidbody>().velocity = Vector3.zero;
				gameObjectSpawned.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			}
		}
		else if(multipleSpawnObjectsAllowed == true) {
			SpawnObject();
		}
		
		// A spawned Resettable is removed and the object is registered to be destroyed on reset,
		// so a reset clears it rather than restoring its pose.
		if (gameObjectSpawned.GetComponent<Resettable>()) {
			Destroy(gameObjectSpawned.GetComponent<Resettable>());
			GameController.Instance.LevelController.RegisterForDestroyOnReset(gameObjectSpawned);
		}
		
		GameController.Instance.LevelController.RegisterForSpawnOnReset(this);
	}
	
	private void SpawnObject() {
		gameObjectSpawned = Instantiate(spawnObject, GetSpawnPosition(), GetSpawnRotation()) as GameObject;
		gameObjectSpawned.transform.parent = GameController.Instance.LevelRoot.transform;
		GameController.Instance.LevelController.RegisterForDestroyOnReset(gameObjectSpawned);
	}
	
	private Vector3 GetSpawnPosition() {
		if(spawnNode != null)
			return spawnNode.transform.position;
		else
			return transform.position;
	}
	
	private Quaternion GetSpawnRotation() {
		if (spawnNode) {
			return spawnNode.transform.rotation;
		}
		else {
			return transform.rotation;
		}
	}
	
	private bool IsSpawnObjectAllowed {
		get { return (checkSpawnNodeIsClear && Physics.CheckSphere(GetSpawnPosition(), 0.2f)) ? false : true; }
	}
}
