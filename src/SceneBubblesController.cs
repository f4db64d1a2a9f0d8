/*
 * Keeps a static reference to itself and the speech bubbles now shown. Init must run first, since
 * it sets instance and creates the list. SetActiveSpeechBubbles replaces the set and shows it, and
 * HideActiveBubbles hides each bubble in the set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using JetBrains.Annotations;

public class SceneBubblesController: MonoBehaviour
{
	private List<SpeechBubbleController> currentSpeechBubbles;
	
	public static SceneBubblesController instance { get; private set;}

	public void Init()
	{
		instance = this;
		currentSpeechBubbles = new List<SpeechBubbleController>();
	}

	public void SetActiveSpeechBubbles(params SpeechBubbleController[] activeBubbles)
	{
		currentSpeechBubbles.Clear();
		currentSpeechBubbles.AddRange(activeBubbles);
		ShowActiveSpeechBubbles();
	}

	public void ShowActiveSpeechBubbles()
	{
		foreach (var bubble in currentSpeechBubbles)
		{
			bubble.PlayShowAnimation(String.Empty, true);
		}
	}

	public void HideActiveBubbles()
	{
		foreach (var bubble in currentSpeechBubbles)
		{
			bubble.PlayHideAnimation();
		}
	}
}
