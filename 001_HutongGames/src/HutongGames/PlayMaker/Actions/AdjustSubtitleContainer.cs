/*
 * On entry, applies the configured text settings and world position to the TextMesh on
 * GameController's subtitle container, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Physics)]
	[Tooltip("Adjust the subtitle container for this puzzle")]
	public class AdjustSubtitleContainer : FsmStateAction
	{
		public float _offsetZ;

		public float _characterSize = 0.03f;

		public float _lineSpacing = 1f;

		public TextAnchor _anchor = TextAnchor.MiddleCenter;

		public TextAlignment _alignment = TextAlignment.Center;

		public float _tabSize = 4f;

		public bool _richText = true;

		public Vector3 _position = new Vector3(0f, 3f, -3f);

		/// <summary>
		/// Mirrors the field initialisers, so a reset action matches a new one.
		/// </summary>
		public override void Reset()
		{
			_offsetZ = 0f;
			_characterSize = 0.03f;
			_lineSpacing = 1f;
			_anchor = TextAnchor.MiddleCenter;
			_alignment = TextAlignment.Center;
			_tabSize = 4f;
			_richText = true;
			_position = new Vector3(0f, 3f, -3f);
		}

		public override void OnEnter()
		{
			GameObject gameObject = GameController.Instance.SubtitleContainer.gameObject;
			TextMesh component = gameObject.GetComponent<TextMesh>();
			component.offsetZ = _offsetZ;
			// The stored size is scaled down before use, so the default 0.03 becomes 0.02001.
			component.characterSize = _characterSize * 0.667f;
			component.lineSpacing = _lineSpacing;
			component.anchor = _anchor;
			component.alignment = _alignment;
			component.tabSize = _tabSize;
			component.richText = _richText;
			// World-space position, not relative to any parent.
			gameObject.transform.position = _position;
			Finish();
		}
	}
}
