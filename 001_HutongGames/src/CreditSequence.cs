/*
 * Runs an end-of-game credit roll. RollCredits fades to black and hides the level root. On fading
 * back to clear it starts two independent loops, chained through AnimFloat completion callbacks:
 * one cycles names and titles, the other cycles language-specific images on a slower schedule.
 * Once creditsActive is set, Update applies both animated values as alpha every frame. After the
 * last name, a final fade deactivates this object and resets GameController.
 */
using System;
using UnityEngine;

public class CreditSequence : MonoBehaviour
{
	[Serializable]
	public class namesAndTitles
	{
		public string name;

		public string title;
	}

	public TextMesh nameMesh;

	public TextMesh titleMesh;

	public MeshRenderer imageRenderer;

	public namesAndTitles[] namesTitles;

	private bool creditsActive;

	public Texture[] creditImagesEN;

	public Texture[] creditImagesZH;

	private Texture[] creditImages;

	private int currentName = -1;

	private int creditImageIndex = -1;

	private AnimFloat nameAnimColor = new AnimFloat(0f);

	private AnimFloat imageAnimColor = new AnimFloat(0f);

	private static Action im;

	[ContextMenu("Roll Credits")]
	public void RollCredits()
	{
		// Chinese gets its own image set; every other language code uses the English images.
		creditImages = ((GameController.localisationData.GetCurrentLanguageCode() == "ZH") ? creditImagesZH : creditImagesEN);
		GameController.Instance.CameraFader.OnEventFadedToClear = delegate
		{
			creditsActive = true;
			nameAnimColor.OnComplete = OnAnimateNameVisible;
			nameAnimColor.Interpolate = AnimValue<float>.SmoothStep;
			nameAnimColor.AnimateTo(1f, 1f);
			UpdateImages();
			imageAnimColor.OnComplete = OnAnimateImageVisible;
			imageAnimColor.Interpolate = AnimValue<float>.SmoothStep;
			imageAnimColor.AnimateTo(1f, 1f);
		};
		GameController.Instance.CameraFader.OnEventFadedToBlack = delegate
		{
			GameController.Instance.LevelRoot.SetActive(false);
		};
		GameController.Instance.CameraFader.FadeOut(1f);
	}

	public void UpdateCredits()
	{
		currentName++;
		if (currentName >= namesTitles.Length)
		{
			// Replaces the handler set in RollCredits, so the final fade deactivates the credits
			// instead of the level root.
			GameController.Instance.CameraFader.OnEventFadedToBlack = delegate
			{
				base.gameObject.SetActive(false);
				GameController.Instance.Reset();
			};
			GameController.Instance.CameraFader.FadeOut(1f);
		}
		if (currentName < namesTitles.Length)
		{
			nameMesh.text = namesTitles[currentName].name;
			titleMesh.text = namesTitles[currentName].title;
		}
		else
		{
			nameMesh.text = string.Empty;
			titleMesh.text = string.Empty;
		}
	}

	public void UpdateImages()
	{
		// Wraps around, so with 3 images the index runs 0, 1, 2, 0; the first call moves it from
		// -1 to 0. An empty array throws here, as integer modulo by zero does.
		creditImageIndex = (creditImageIndex + 1) % creditImages.Length;
		imageRenderer.material.SetTexture("_MainTex", creditImages[creditImageIndex]);
	}

	private void Update()
	{
		if (creditsActive)
		{
			float a = nameAnimColor.Update();
			nameMesh.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, a);
			titleMesh.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, a);
			imageRenderer.material.color = new Color(1f, 1f, 1f, imageAnimColor.Update());
		}
	}

	private void OnAnimateNameVisible()
	{
		// The nested callbacks form the cycle: hold fully visible for 3 seconds, fade out over 1
		// second, switch the text, fade in over 0.35 seconds, then start again.
		nameAnimColor.OnComplete = delegate
		{
			nameAnimColor.OnComplete = delegate
			{
				UpdateCredits();
				nameAnimColor.OnComplete = OnAnimateNameVisible;
				nameAnimColor.AnimateTo(1f, 0.35f);
			};
			nameAnimColor.AnimateTo(0f, 1f);
		};
		nameAnimColor.AnimateTo(1f, 3f);
	}

	private void OnAnimateImageVisible()
	{
		imageAnimColor.OnComplete = delegate
		{
			imageAnimColor.OnComplete = delegate
			{
				UpdateImages();
				imageAnimColor.OnComplete = OnAnimateImageVisible;
				imageAnimColor.AnimateTo(1f, 2f);
			};
			imageAnimColor.AnimateTo(0f, 2f);
		};
		imageAnimColor.AnimateTo(1f, 7f);
	}
}
