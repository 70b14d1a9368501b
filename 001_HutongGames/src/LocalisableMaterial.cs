/*
 * Assigns, once at Start, the material matching the current language index; later language changes
 * are not picked up.
 */
using UnityEngine;

public class LocalisableMaterial : MonoBehaviour
{
    public Material[] localisedMaterials;
    void Start()
    {
        GetComponent<MeshRenderer>().sharedMaterial = localisedMaterials[GameController.localisationData.CurrentLanguageIndex];
    }
}
