/*
 * When a checkpoint has been reached before, places a delta label at it and shows current minus
 * best time in seconds, coloured by sign.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CheckpointInformationVisuals : MonoBehaviour
{
	[SerializeField]
	private Text _deltaTimeText;
	[SerializeField]
	private RectTransform _deltaTimeCanvasRectTransform;

	public void UpdateCheckpointInformation(Component sender, CheckpointReachedEventArgs args)
	{
		if (args.IsFirstTime)
		{
			Debug.Log("No delta to calculate.");
			return;
		}

		var bestTime = args.BestTime;
		var lastTime = args.CurrentTime;
		var deltaTime = lastTime - bestTime;

		_deltaTimeCanvasRectTransform.position = args.Checkpoint.transform.position;

		// A difference under a thousandth of a second counts as equal and shows white. For
		// example, 12.50 against a best of 12.20 shows "+0.30s" in red, and faster times show
		// green.
		if (Math.Abs(deltaTime) < 0.001f)
		{
			_deltaTimeText.color = Color.white;
		}
		else if (deltaTime > 0.001f)
		{
			_deltaTimeText.color = Color.red;
		}
		else
		{
			_deltaTimeText.color = Color.green;
		}

		_deltaTimeText.text = string.Format("{0:+0.00;-0.00}s", deltaTime);
	}
}
