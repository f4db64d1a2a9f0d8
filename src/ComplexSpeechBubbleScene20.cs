/*
 * Runs a matching step: each selection option has a draggable selector that is dropped onto one of
 * its option triggers. Once every option holds a selection, the selected names are joined with "
 * AND " and passed to the listener given to RunLogic. Start must run first, because it wires each
 * option's trigger listeners and records its selector's start position. The oval bubble frames
 * inner bubbles that are shown and hidden together, and hiding them also sends the selectors back
 * to their start positions.
 */
using UnityEngine;
using System;
using ScenarioBuilder_Namespace;

public class ComplexSpeechBubbleScene20 : MonoBehaviour, ILogicUnit, IContainStringValuesList
{
	[SerializeField]
	private SpeechBubbleController[] bubblesInOval;
	[SerializeField]
	private SpeechBubbleController ovalBubble;
	[SerializeField]
	private SelectionOptionsData[] selectionOptions;
	public string[] getEnumValues { get { return null; }}

	/// <summary>
	/// Loop counter shared by every loop in this class, so none of these loops may call another of
	/// them.
	/// </summary>
	private int i;
	private Action<string> onLogicComplete;

	private const string AND_STRING = " AND ";
	
	void Start ()
	{
		for (i = 0; i < selectionOptions.Length; i ++) {
			selectionOptions [i].Init (OptionSelected);
		}
		SpineAnimationUtils.SetCallbackAtAnimationStart (ovalBubble.animationState, ovalBubble.fadeInAnimation, SoundManager.instance.PlayInteractiveBubblesSound_Complex, true);	
	}

	public void PlayShowThenIdleAnimations ()
	{
		// Skips the oval's fade-in when it is already visible, so it is not restarted; the inner
		// bubbles are shown either way.
		if (!ovalBubble.isActive) {
			ovalBubble.PlayShowThenIdleAnimations ();
		}
		ShowBubbleContent ();
	}

	public void PlayHideAnimationOnAll ()
	{
		ovalBubble.PlayHideAnimation ();
		HideBubblesInOval ();
	}

	public void HideBubblesInOval ()
	{
		for (i = 0; i < bubblesInOval.Length; i ++) {
			bubblesInOval [i].PlayHideAnimationIfActive ();
		}
		// Indexes the first inner bubble, so bubblesInOval must not be empty; the selectors are
		// reset after that bubble's fade-out completes.
		JalbenorAnimationUtils.SetCallbackAfterAnimationComplete  (bubblesInOval [0].animationState, bubblesInOval [0].fadeOutAnimation, ReturnMoveableBubblesToStartPositions);
	}

	public void HideOvalBubble ()
	{
		ovalBubble.PlayHideAnimation ();
	}

	private void ReturnMoveableBubblesToStartPositions ()
	{
		for (i = 0; i < selectionOptions.Length; i ++) {
			selectionOptions [i].ResetSelectorPosition ();
		}
	}

	private void ShowBubbleContent ()
	{
		for (i = 0; i < bubblesInOval.Length; i ++) {
			bubblesInOval [i].PlayShowThenIdleAnimations ();
		}
	}

	public void RunLogic (Action<string> listener) 
	{
		onLogicComplete = listener;
		for (i = 0; i < selectionOptions.Length; i ++) {
			selectionOptions [i].Run ();
		}
	}

	private void OptionSelected (SelectionOptionsData selectedOptionData) 
	{
		string result = string.Empty;
		// Stops at the first unselected option, so the listener fires only once all are set; for
		// example, selections named A and B give "A AND B".
		for (i = 0; i < selectionOptions.Length; i ++) {
			if (selectionOptions [i].isSelected) {
				result += selectionOptions [i].selectedObjectName;
				if (i < selectionOptions.Length - 1) {
					result += AND_STRING;
				}
			}
			else {
				return;
			}
		}
		if (onLogicComplete != null) {
			Debug.Log ("RESULT " + result);
			onLogicComplete (result);
		}
	}

	[Serializable]
	public class SelectionOptionsData
	{
		public bool isSelected {
			get {
				return selected != null;
			}
		}
		public string selectedObjectName {
			get {
				// Dereferences selected, so read it only when isSelected is true.
				return selected.name;
			}
		}

		public DraggableObject selector;
		public OptionData[] optionsData;
		private SpeechBubbleController draggableSpeechBubble;
		private Vector3 startPosition;
		private int i;

		private OnTriggerEnterEvent selected;

		private Action<SelectionOptionsData> onOptionSelected;

		public void Init (Action<SelectionOptionsData> optionSelectedListener)
		{
			draggableSpeechBubble = selector.GetComponent<SpeechBubbleController> ();
			onOptionSelected = optionSelectedListener;
			for (i = 0; i < optionsData.Length; i ++) {
				// Copies the counter because the lambda would otherwise read the shared field i
				// when the trigger fires, after the loop has moved it.
				int index = i;
				optionsData [i].onTriggerEnterEventLaucher.onTriggerEnter.AddListener (() => OptionSeleced (optionsData[index]));
			}
			selector.ToggleEnabledState (false);
			startPosition = selector.transform.localPosition;
		}

		public void Run ()
		{
			selector.ToggleEnabledState (true);
			// A drop that hits no option makes the bubble hide and reappear at its start position;
			// a previous selection is reset so its trigger can fire again.
			selector.AddListener (draggableSpeechBubble.HideAndShowAtStartPosition);
			if (selected != null) {
				selected.ResetTriggeredState ();
				selected = null;
			}
		}

		public void ResetSelectorPosition ()
		{
			selector.transfCach.localPosition = startPosition;
		}

		private void OptionSeleced (OptionData selectedOption)
		{
			selected = selectedOption.onTriggerEnterEventLaucher;
			selector.RemoveListener (draggableSpeechBubble.HideAndShowAtStartPosition);
			selector.ToggleEnabledState (false);
			// Snaps the selector onto the chosen option's stored position, dropping z, and then
			// reports this option to the owner.
			selector.SetLocalPosition ((Vector2)selectedOption.position); 
			if (onOptionSelected != null) {
				onOptionSelected (this);
			}
		}

		[Serializable]
		public class OptionData
		{
			public OnTriggerEnterEvent onTriggerEnterEventLaucher;
			public Vector3 position;
		}
	}
}
