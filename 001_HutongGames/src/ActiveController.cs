/*
 * Shows PlayerController.controlInputType in this object's TextMesh and refreshes it every frame.
 */
using UnityEngine;

public class ActiveController : MonoBehaviour
{
    private TextMesh text;

    void Awake()
    {
        text = GetComponent<TextMesh>();
    }

    void Update()
    {
        text.text = PlayerController.controlInputType.ToString();
    }
}
