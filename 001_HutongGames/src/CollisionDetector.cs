/*
 * Sets CollisionHappened to true when a collision starts or ends, as the collisionEnter and
 * collisionExit switches allow, optionally only for targetCollider. Nothing in this class clears
 * the flag again.
 */
using UnityEngine;

public class CollisionDetector : MonoBehaviour
{
    public bool collisionEnter = false;
    public bool collisionExit = false;
    public Collider targetCollider;

    private bool collisionHappened = false;
    public bool CollisionHappened
    {
        get
        {
            return collisionHappened;
        }
    }
	
    void OnCollisionEnter(Collision c)
    {
        if (!collisionEnter)
        {
            return;
        }

        // With no targetCollider, any collider counts; otherwise only that exact collider does.
        if (targetCollider != null)
        {
            if (targetCollider == c.collider)
            {
                collisionHappened = true;
            }
        }
        else
        {
            collisionHappened = true;
        }
    }

    void OnCollisionExit(Collision c)
    {
        if (!collisionExit)
        {
            return;
        }

        if (targetCollider != null)
        {
            if (targetCollider == c.collider)
            {
                collisionHappened = true;
            }
        }
        else
        {
            collisionHappened = true;
        }
    }
}
