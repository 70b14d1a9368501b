/*
 * On any trigger entry, sets target planes active or inactive according to activatePlanes: either
 * every TKTargetPlane found in the scene or only the listed objects.
 */
using UnityEngine;

public class TriggerTargetPlanes : MonoBehaviour 
{
    public GameObject[] objectsWhichTrigger;

    public bool activatePlanes;

    public GameObject[] targetPlanesToTrigger;

    public bool triggerAllObjectsInCollider = true;
    public bool triggerAllActiveTargetPlanes = true;

	// Use this for initialization
	void Start () 
    {
	    
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    void OnTriggerEnter(Collider other) {
        // With this flag on, any collider triggers, and a listed object triggers a second time,
        // which sets the same states again.
        if(triggerAllObjectsInCollider) {
            TriggerPlanes();
        }

        foreach(GameObject go in objectsWhichTrigger) {
            if (other.gameObject != go)
                continue;

            TriggerPlanes();
        }
    }

    void TriggerPlanes()
    {
        if(triggerAllActiveTargetPlanes) {
            // FindObjectsOfType returns only active objects, so this branch can only switch planes
            // that are currently active.
            Object[] targetPlanes = FindObjectsOfType(typeof(TKTargetPlane));
            foreach(TKTargetPlane go in targetPlanes) {
                GameObject obj = go.gameObject;
                obj.SetActive(activatePlanes);
            }

            return;
        }

        foreach (GameObject go in targetPlanesToTrigger) {
            go.SetActive(activatePlanes);
        }
    }
}
