// A simple script to switch sample's name to True Name
// This script help us to rename to name back and forth at unity editor
using UnityEngine;

[ExecuteInEditMode]
public class PTAExtraTool : MonoBehaviour
{
    public bool ChangeNames = false;
    public bool ChangeBack = false;

    public void Start() {
        if (ChangeNames || ChangeBack) {
        //after get objects position 
        ChangeNamesOfObject();
        }else{
        //Destroy the tool before get into next stage
        DestroyImmediate(this);
        }
    }

    /// <summary>
    /// Each child gets a new PTAExtraTool with this one's flag set, so its own Start renames its
    /// children next frame and the rename walks down the hierarchy.
    /// </summary>
    public void ChangeNamesOfObject()
    {
     //Get childs of Ragdoll.
     foreach (Transform Objects in transform) {
         //Check does these gameobjects add TrueName Script ?
         if ( Objects.gameObject.GetComponent<TrueName>() == null) {
             //Add TrueName Script if they dont have it 
            // We dont wnat to add it twice
             Objects.gameObject.AddComponent<TrueName>();
         }

         // The random suffix is a float in the range 0 to 10, so two children can seldom share a
         // name.
         if (ChangeBack == false) {
        // Add this script into childs go ,will get into start() in next frame
         Objects.gameObject.AddComponent<PTAExtraTool>().ChangeNames = true ;

         // Rename child with their True Name and add Number end of name 
         Objects.name = Objects.gameObject.GetComponent<TrueName>().a + "(" + Random.Range(0f, 10f) + ")" ;
         }else{
         //To change name back to True Name
              Objects.gameObject.AddComponent<PTAExtraTool>().ChangeBack = true ;
              // The restore only works if TrueName already held the name, since a TrueName added
              // in this pass stores the renamed name.
              Objects.name = Objects.gameObject.GetComponent<TrueName>().a ;
         }
       }

       // DestroyImmediate is used because this also runs in edit mode.
       DestroyImmediate(this);
    }
}
