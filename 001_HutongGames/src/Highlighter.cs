/*
 * Shows two particle effects on an object, a highlight and a selection pulse, both taken from
 * OneShotParticleSystemManager. Selection wins: while selected, the highlight flag is still stored
 * but not shown, and clearing the selection brings the highlight back if the flag is still set.
 * Enabling and disabling restart or stop the effects without changing the flags, and Update stops
 * any effect whose flag has since been cleared.
 */
using UnityEngine;

public class Highlighter : MonoBehaviour
{
    bool _highlighted;
    bool _selected;

    const float kAnimTimeHighlight = 0.2f;
    ParticleSystem highlightPS;
    ParticleSystem selectedPS;

    public bool highlighted
    {
        get
        {
            return _highlighted;
        }

        set
        {
            _highlighted = value;

            // The flag is stored before this return, so deselecting can restore the highlight
            // later.
            if (_selected) // Force off
            {
                return;
            }

            if (value)
            {
                StartHighlight();
            }
            else
            {
                StopHighlight();
            }
        }
    }

    public bool selected
    {
        get
        {
            return _selected;
        }

        set
        {
            _selected = value;

            if (value)
            {
                StopHighlight();
                StartSelected();
            }
            else
            {
                StopSelected();
                if(_highlighted)
                {
                    StartHighlight();
                }
            }
        }
    }

    void OnEnable()
    {
        if (selected)
        {
            StartSelected();
        }
        else if (highlighted)
        {
            StartHighlight();
        }
    }

    void OnDisable()
    {
        StopSelected();
        StopHighlight();
    }

    void Update()
    {
        if (!_selected && selectedPS != null)
        {
            StopSelected();
        }

        if (!_highlighted && highlightPS != null)
        {
            StopHighlight();
        }
    }

    void StartHighlight()
    {
        // Skipped when a highlight is already running or the object has no Collider. The size is
        // half the bounds diagonal, divided per axis by local scale: bounds (2,2,1) give 1.5, and
        // local scale (3,1,1) turns that into (0.5,1.5,1.5).
        if (highlightPS == null && GetComponent<Collider>() != null)
        {
            Vector3 scale = transform.localScale;
            var size = GetComponent<Collider>().bounds.size.magnitude * 0.5f;
            scale.x = size/scale.x;
            scale.y = size/scale.y;
            scale.z = size/scale.z;
            highlightPS = OneShotParticleSystemManager.inst.Play("FX_TK_Highlight", Vector3.zero, Quaternion.identity, scale, transform, true);
        }
    }

    void StopHighlight()
    {
        if(highlightPS != null && highlightPS.isPlaying)
        {
            highlightPS.Stop(true);
        }
        // The reference is dropped even if the effect was not playing, so the next StartHighlight
        // requests a new one from the manager.
        highlightPS = null;
    }

    void StartSelected()
    {
        if (selectedPS == null)
        {
            selectedPS = OneShotParticleSystemManager.inst.Get("FX_TK_Pulse", transform, true);
            selectedPS.transform.localPosition = Vector3.zero;
            selectedPS.transform.localRotation = Quaternion.identity;
            selectedPS.transform.localScale = Vector3.one;
            selectedPS.playbackSpeed = 1f;
            // The pulse uses the full bounds diagonal and reads the Collider directly, so an
            // object needs a Collider to be selected.
            selectedPS.startSize = GetComponent<Collider>().bounds.size.magnitude;
            // Clear then Play restarts the system from empty.
            selectedPS.Clear(true);
            selectedPS.Play(true);
        }
    }

    void StopSelected()
    {
        if(selectedPS != null && selectedPS.isPlaying)
        {
            // Raising the playback speed before Stop makes the remaining particles finish four
            // times faster.
            selectedPS.playbackSpeed = 4;
            selectedPS.Stop(true);
        }
        selectedPS = null;
    }
}
