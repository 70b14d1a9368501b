/*
 * Each UpdateCredits call shows the next texture on the first material, wrapping to the first
 * texture after the last.
 */
using UnityEngine;

public class ImageCreditSequence : MonoBehaviour
{
	public Texture[] textures;

	public int currentTex = -1;

	public void UpdateCredits()
	{
		currentTex++;
		if (currentTex >= textures.Length)
		{
			currentTex = 0;
		}
		base.GetComponent<Renderer>().materials[0].SetTexture("_MainTex", textures[currentTex]);
	}
}
