/*
 * Applies a per-language font, character size and font size to a TextMesh, chosen by the current
 * language index, and registers with MenuButtonLanguageToggle so it can be applied again.
 */
using UnityEngine;

public class TextMeshLocaliser : MonoBehaviour
{
    private TextMesh textMesh;
    private MeshRenderer meshRender;

    [System.Serializable] public class CustomLanguageSetup {
        public Font font;
        public float characterSize;
        public int fontSize;
    }

    public CustomLanguageSetup[] localisationSetups = new CustomLanguageSetup[0];

    // Use this for initialization
    void Start()
    {
        textMesh = GetComponent<TextMesh>();
        meshRender = GetComponent<MeshRenderer>();

        MenuButtonLanguageToggle.TrackLocalisedTextMesh(this);

        SetupForCurrentLanguage();
    }

    public void SetupForCurrentLanguage()
    {
        // Without a TextMesh, the component unregisters itself and does nothing.
        if (textMesh == null)
        {
            MenuButtonLanguageToggle.StopTrackingLocalisedTextMesh(this);
            return;
        }

        int currentLang = GameController.localisationData.CurrentLanguageIndex;

        // A language with no entry, or a null one, keeps the current font and sizes.
        if (localisationSetups.Length > currentLang
            && localisationSetups[currentLang] != null)
        {
            Font font = localisationSetups[currentLang].font;
            // Fall back to default font for this language.
            if (font == null)
            {
                 font = GameController.localisationData.GetDefaultFontForLanguage();
            }
            // We need to copy the material rather than mess with the original.
            Material material = new Material(font.material);

            textMesh.font = font;
            textMesh.characterSize = localisationSetups[currentLang].characterSize;
            textMesh.fontSize = localisationSetups[currentLang].fontSize;

            // The new material takes the font's material but keeps the shader already on the
            // renderer.
            material.shader = meshRender.material.shader;
            meshRender.material = material;
        }
    }
}
