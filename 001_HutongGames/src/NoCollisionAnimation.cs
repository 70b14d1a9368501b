/*
 * Holds an inspector-assigned array of GameObjects and defines no behaviour.
 */
using UnityEngine;

public class NoCollisionAnimation : MonoBehaviour
{
    public GameObject[] objectsToRemove; 
}
