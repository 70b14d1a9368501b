/*
 * Copies the object's name into a on its first Awake only.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrueName : MonoBehaviour
{
	public bool CanChange = true ;
	public string a = "" ;

	public void Awake() {
		if (CanChange) {
		a = this.transform.name ;
		// Later Awakes, even after renames, keep the first recorded name.
		CanChange = false ;
		}
	}
}
