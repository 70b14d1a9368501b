/*
 * Animates caustics on several renderers. Start gives them one shared copy of the first non-null
 * panel's material. LateUpdate then steps that material's main texture through causticFrames at
 * frameRate and swaps the shader keyword named after causticPlane whenever that field changes. It
 * also refreshes the _World2Parent matrix from this transform, zeroing one Euler angle chosen by
 * the plane.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CausticsController : MonoBehaviour {

    public Renderer[] causticPanels;
    public Texture[] causticFrames;
    public float frameRate;
    public CausticPlane causticPlane;

    private Material causticMat;
    private float frameInterval;
    private float sinceLast;
    private int frame;
    private CausticPlane lastCausticPlane;

    public enum CausticPlane {
        XY,
        XZ,
        YZ
    }

    void Start () {

        foreach (Renderer panel in causticPanels) {

            if (panel == null)
                continue;

            if (causticMat == null) {

                causticMat = new Material(panel.sharedMaterial);
            }

            panel.sharedMaterial = causticMat;
        }

        SetMatrix();

        // A frameRate of zero makes the interval infinite, so frames never advance.
        frameInterval = 1.0f / frameRate;
        frame = 0;

        causticMat.EnableKeyword(causticPlane.ToString());
        lastCausticPlane = causticPlane;
    }

    void LateUpdate() {

        SetMatrix();

        if (causticPlane != lastCausticPlane) {

            causticMat.EnableKeyword(causticPlane.ToString());
            causticMat.DisableKeyword(lastCausticPlane.ToString());
            lastCausticPlane = causticPlane;
        }

        sinceLast += Time.deltaTime;

        // Catches up on every interval elapsed: at 10 fps, a 0.25 s frame advances two frames and
        // carries 0.05 s over.
        while (sinceLast > frameInterval) {

            frame = (frame + 1) % causticFrames.Length;
            causticMat.mainTexture = causticFrames[frame];

            sinceLast -= frameInterval;
        }
    }

    void SetMatrix() {

        if (causticMat != null) {

            Vector3 worldRot = transform.rotation.eulerAngles;

            // Only use which ever rotation is perpendicular to the plane
            switch (causticPlane) {
                case CausticPlane.XY:
                    worldRot.z = 0.0f;
                    break;
                case CausticPlane.XZ:
                    worldRot.y = 0.0f;
                    break;
                case CausticPlane.YZ:
                    worldRot.x = 0.0f;
                    break;
            }

            causticMat.SetMatrix("_World2Parent", Matrix4x4.TRS(-transform.position, Quaternion.Inverse(Quaternion.Euler(worldRot)), Vector3.one));
        }
    }
}
