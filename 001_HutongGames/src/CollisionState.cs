/*
 * Tracks what this body is touching. On entry each collision goes into a static map (static
 * objects or kinematic rigidbodies) or a dynamic map that also records whether the other object is
 * a non-liftable TKInterativeObject. Contacts in both maps are refreshed during stays and entries
 * are removed on exit, while counters back IsColliding and IsCollidingWithStatic. CollisionNormals
 * reads the static map and IsHeavyObjectOnTop reads the dynamic one. While
 * suppressCollisionCollection is set, enter, stay and exit are all ignored, so the counts and maps
 * stay frozen.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class CollisionState : MonoBehaviour
{
    /// <summary>
    /// Net count of enter minus exit callbacks over all collisions; collisionStaticNum counts only
    /// those placed in the static map.
    /// </summary>
    private int collisionNum = 0;
    private int collisionStaticNum = 0;
    /// <summary>
    /// Keyed by the other GameObject, so several colliders on one object share one entry, with the
    /// latest contacts overwriting earlier ones.
    /// </summary>
    private Dictionary<GameObject, ContactPoint[]> mapGOToCollision = new Dictionary<GameObject, ContactPoint[]>();
    /// <summary>
    /// Created once in Awake and reused by every stay coroutine.
    /// </summary>
    private WaitForFixedUpdate wffu;

    public bool suppressCollisionCollection = false;

    class CollisionMeta
    {
        public ContactPoint[] contactPoints;
        public bool isHeavyObject;

        public CollisionMeta(ContactPoint[] contactPoints, bool isHeavyObject)
        {
            this.contactPoints = contactPoints;
            this.isHeavyObject = isHeavyObject;
        }
    }

    private Dictionary<GameObject, CollisionMeta> mapGOToCollisionDynamic = new Dictionary<GameObject, CollisionMeta>();

    void Awake()
    {
        wffu = new WaitForFixedUpdate();
    }

    void OnCollisionEnter(Collision collisionInfo)
    {
        if (suppressCollisionCollection)
        {
            return;
        }

        if (IsCollisionInfoStatic(collisionInfo))
        {
            collisionStaticNum++;
            mapGOToCollision[collisionInfo.gameObject] = collisionInfo.contacts;
        }
        else
        {
            var tkInterativeObject = collisionInfo.gameObject.GetComponent<TKInterativeObject>();
            bool isHeavyObject = false;
            if (tkInterativeObject != null)
            {
                // Only an object with a TKInterativeObject whose canBeLifted is false counts as
                // heavy; anything else is stored as light.
                isHeavyObject = !tkInterativeObject.canBeLifted;
            }

            mapGOToCollisionDynamic[collisionInfo.gameObject] = new CollisionMeta(collisionInfo.contacts, isHeavyObject);
        }

        collisionNum++;
    }

    IEnumerator OnCollisionStay(Collision collisionInfo)
    {
        if (suppressCollisionCollection)
        {
            yield break;
        }

        // Meh. Simple way to handle the weird ordering issue.
        // If there's another more robust way to do this, please do it.
        yield return wffu;

        // Stay only updates objects already recorded on enter, so a collision that began while
        // suppressed stays untracked.
        if (mapGOToCollision.ContainsKey(collisionInfo.gameObject))
        {
            mapGOToCollision[collisionInfo.gameObject] = collisionInfo.contacts;
        }
        else if (mapGOToCollisionDynamic.ContainsKey(collisionInfo.gameObject))
        {
            mapGOToCollisionDynamic[collisionInfo.gameObject].contactPoints = collisionInfo.contacts;
        }
    }

    void OnCollisionExit(Collision collisionInfo)
    {
        if (suppressCollisionCollection)
        {
            return;
        }

        // Dictionary.Remove reports whether the key was present, which shows which map held the
        // object and whether the static count drops.
        if (mapGOToCollision.Remove(collisionInfo.gameObject))
        {
            collisionStaticNum--;
        }
        else
        {
            mapGOToCollisionDynamic.Remove(collisionInfo.gameObject);
        }

        collisionNum--;
    }

    public bool IsCollidingWithStatic
    {
        get
        {
            return (collisionStaticNum > 0);
        }
    }

    public bool IsColliding
    {
        get
        {
            return collisionNum > 0;
        }
    }

    public Vector3[] CollisionNormals
    {
        get
        {
            List<Vector3> normals = new List<Vector3>();
            foreach (var kvp in mapGOToCollision)
            {
                foreach (var contactPoint in kvp.Value)
                {
                    // Contacts from every static object are flattened into one array, which is
                    // empty when nothing static is touching.
                    normals.Add(contactPoint.normal.normalized);
                }
            }
            return normals.ToArray();
        }
    }

    public bool IsHeavyObjectOnTop
    {
        get
        {
            foreach (var kvp in mapGOToCollisionDynamic)
            {
                var collisionInfo = kvp.Value;

                if (collisionInfo.isHeavyObject)
                {
                    foreach (var contactPoint in collisionInfo.contactPoints)
                    {
                        // A dot above 0.8 means the contact normal lies within about 37 degrees of
                        // straight down, because the angle whose cosine is 0.8 is about 36.9
                        // degrees.
                        if (Vector3.Dot(contactPoint.normal, Vector3.down) > 0.8f)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }

    private bool IsCollisionInfoStatic(Collision info)
    {
        // An object counts as static if it is marked static or has a kinematic Rigidbody; a
        // missing or non-kinematic Rigidbody makes it dynamic.
        if (info.collider.gameObject.isStatic)
        {
            return true;
        }

        if (info.collider.gameObject.GetComponent<Rigidbody>() && info.collider.gameObject.GetComponent<Rigidbody>().isKinematic)
        {
            return true;
        }

        return false;
    }
}
