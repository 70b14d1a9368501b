/*
 * Works as a one-shot button, in the editor too: ticking scale multiplies every child Light's
 * intensity by scaleBy once (at 0.5, an intensity of 2 becomes 1) and then clears scale.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightScaler : MonoBehaviour
{
    public bool scale = false;
    public float scaleBy = 1.0f;

    // Update is called once per frame
    void Update()
    {
        if(scale)
        {
            Light[] lights = GetComponentsInChildren<Light>();
            foreach (Light pt in lights)
            {
                pt.intensity *= scaleBy;
            }
            scale = false;
        }
    }
}
