/*
 * At Start, passes each object's world scale to its shader as _ObjectScale. This covers
 * frosted-glass TKMaterials using the reinforced-glass shader and buoyancy volumes using the water
 * shader, including inactive children.
 */
using UnityEngine;

public class ShaderScaler : MonoBehaviour
{
    void Start()
    {
        var tKMaterials = GetComponentsInChildren<TKMaterial>(true);

        foreach (var tKMaterial in tKMaterials)
        {
            if (tKMaterial.type == TKMaterial.TKType.GlassFrosted)
            {
                var currentMeshRenderer = tKMaterial.GetComponent<MeshRenderer>();

                // Reading material gives this renderer its own material copy, so sharedMaterial
                // below returns that copy and the scale is set per object, not on the shared
                // asset.
                if (currentMeshRenderer != null && currentMeshRenderer.material.shader.name == "Esper/Reinforced Glass")
                {
                    var currentMaterial = currentMeshRenderer.sharedMaterial;
                    currentMeshRenderer.material = currentMaterial;
                    var material = currentMaterial;
                    // lossyScale includes every parent's scale: a local scale of 2 under a parent
                    // at 3 gives 6 on that axis.
                    material.SetVector("_ObjectScale", tKMaterial.transform.lossyScale);
                }
            }
        }

        var volumePhysicsFxBuoyancies = GetComponentsInChildren<VolumePhysicsFXBuoyancy>(true);

        foreach (var volumePhysicsFxBuoyancy in volumePhysicsFxBuoyancies)
        {
            var currentMeshRenderer = volumePhysicsFxBuoyancy.GetComponent<MeshRenderer>();

            if (currentMeshRenderer != null && currentMeshRenderer.material.shader.name == "Custom/Water")
            {
                var currentMaterial = currentMeshRenderer.sharedMaterial;
                currentMeshRenderer.material = currentMaterial;
                var material = currentMaterial;
                material.SetVector("_ObjectScale", volumePhysicsFxBuoyancy.transform.lossyScale);
            }
        }
    }
}
