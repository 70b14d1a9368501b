/*
 * Each time the object is enabled, picks the texture for this renderer's shared material from the
 * current control input type, falling back to defaultTex when the matching slot is empty. Oculus
 * Go and Gear VR share the GearVRController input type and are told apart by OVRPoller.IsOculusGo.
 */
using UnityEngine;

public class SwapTextureForInput : MonoBehaviour
{
    [SerializeField]
    Texture defaultTex;

    [SerializeField]
    Texture goTex;

    [SerializeField]
    Texture gearVrTex;

    [SerializeField]
    Texture gamepadTex;

    Material mat;

    void Awake()
    {
        // This is the shared material, so the texture swap reaches every renderer that uses it.
        mat = GetComponent<Renderer>().sharedMaterial;
    }

    void OnEnable()
    {
        if (PlayerController.controlInputType == PlayerController.InputType.GearVRController) {
            if (OVRPoller.IsOculusGo) {
                mat.mainTexture = goTex == null ? defaultTex : goTex;
            } else {
                mat.mainTexture = gearVrTex == null ? defaultTex : gearVrTex;
            }
        }
        else if (PlayerController.controlInputType == PlayerController.InputType.GamePad) {
            mat.mainTexture = gamepadTex == null ? defaultTex : gamepadTex;
        } else {
            mat.mainTexture = defaultTex;
        }
    }
}
