/*
 * Starts a camera fade and sends the FSM a Fade Complete event when the fader reports it has faded
 * to black.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	public class CameraFadeFXAction : FsmStateAction
	{
		private bool fadeIn;

		public bool useTimeFadeIn;

		public float time = 0.35f;

		public float timeFadeIn = 0.35f;

		public override void OnEnter()
		{
			GameController.Instance.CameraFader.OnEventFadedToBlack = delegate
			{
				base.Fsm.Event("Fade Complete");
			};
			if (fadeIn)
			{
				GameController.Instance.CameraFader.FadeIn(time);
			}
			else if (!useTimeFadeIn)
			{
				GameController.Instance.CameraFader.FadeOut(time);
			}
			else
			{
				// With useTimeFadeIn, timeFadeIn is passed as a second duration to FadeOut.
				GameController.Instance.CameraFader.FadeOut(time, timeFadeIn);
			}
		}
	}
}
