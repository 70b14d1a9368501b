/*
 * Shows a frame rate on the sibling GUIText every updateInterval seconds. The text is red below
 * 10, yellow below 30 and green otherwise, and the component disables itself when no GUIText is
 * present.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
    public float updateInterval = 0.5F;
    private float accum = 0, timeleft;
    private int frames = 0;

    void Start()
    {
        if (!GetComponent<GUIText>())
        {
            enabled = false;
            return;
        }
        timeleft = updateInterval;
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        // Averages per-frame rates: 30 frames of 1/60 s at timeScale 1 each add 60, giving 60 FPS.
        // A timeScale of 0 shows 0.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        if (timeleft <= 0.0)
        {
            float fps = accum / frames;
            string format = System.String.Format("{0:F2} FPS", fps);
            GetComponent<GUIText>().text = format;

            if (fps < 10)
                GetComponent<GUIText>().material.color = Color.red;
            else if (fps < 30)
                GetComponent<GUIText>().material.color = Color.yellow;
            else
                GetComponent<GUIText>().material.color = Color.green;
            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;
        }
    }
}
