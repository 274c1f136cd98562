/*
 * Drives a level's shared UI. Bottom plates slide in and out one at a time by index, and each
 * second bar closes itself on Confirm. Two looping hand hints show where to tap or drag. A
 * progress bar follows Messenger events. The listeners are added in Start and removed in OnDestroy
 * with the same method delegates. DOTween completion callbacks call back into TapHand and MoveHand
 * to keep the hand hints looping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GameUIController : MonoBehaviour
{
	// The scene places the plates at plateHideY; they slide, never deactivate.
	public Transform bottomPlatesParent;
	public float plateShowY = 0f;
	public float plateHideY = -300f;
	public float plateSlideTime = 0.5f;
	[Space]
	public List<GameObject> secondBars = new List<GameObject>();
	[Space]
	public Transform handClickTip;
	public Transform handTip;
	[Space]
	public GameObject progressIndicator;
	public Image progressFill;

	/// <summary>
	/// Index of the current plate among the BottomPlates children; it only ever increases, so
	/// plates show in sibling order.
	/// </summary>
	private int _plateIndex;
	/// <summary>
	/// Key of the last progress update; animation events reuse it.
	/// </summary>
	private string _progressKey;
	/// <summary>
	/// Kept so each MoveHand pass can restart the same path.
	/// </summary>
	private Vector3 _handFrom, _handTo;
	private float _handTime;

	void Start()
	{
		foreach (GameObject bar in secondBars)
			bar.transform.Find("Confirm").GetComponent<Button>().onClick.AddListener(() => bar.SetActive(false));
		Messenger.AddListener<string>("event_show_progress_indicator", OnShowProgress);
		Messenger.AddListener<string, float>("event_set_progress_indicator_progress", OnSetProgress);
		Messenger.AddListener<float, float, float>("event_animation_progress", OnAnimationProgress);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener<string>("event_show_progress_indicator", OnShowProgress);
		Messenger.RemoveListener<string, float>("event_set_progress_indicator_progress", OnSetProgress);
		Messenger.RemoveListener<float, float, float>("event_animation_progress", OnAnimationProgress);
	}

	public IEnumerator ShowUI()
	{
		// Slides the current plate up and waits for the slide time, so a caller yielding on this
		// resumes once the plate has arrived.
		SlidePlate(plateShowY);
		yield return new WaitForSeconds(plateSlideTime);
	}

	public void ShowNextPlate()
	{
		// Hides the current plate before advancing: with three plates, after two calls plate 2 is
		// up and plates 0 and 1 are down.
		HidePlate();
		_plateIndex++;
		SlidePlate(plateShowY);
	}

	public void HidePlate()
	{
		SlidePlate(plateHideY);
	}

	private void SlidePlate(float y)
	{
		// Past the last plate the call does nothing, so ShowNextPlate on the final plate only
		// hides it.
		if (_plateIndex < bottomPlatesParent.childCount)
			((RectTransform)bottomPlatesParent.GetChild(_plateIndex)).DOAnchorPosY(y, plateSlideTime).SetEase(Ease.OutBack);
	}

	public void ShowSecondBar(int index = 0)
	{
		// A bar closes only through its own Confirm button.
		secondBars[index].SetActive(true);
	}

	public void ShowHandClickTip(Vector3 position)
	{
		handClickTip.gameObject.SetActive(true);
		handClickTip.position = position;
		TapHand();
	}

	private void TapHand()
	{
		handClickTip.localScale = Vector3.one;
		// Shrinks to 0.8 over 0.4 s after a 0.2 s pause; on completion TapHand resets the scale
		// and starts again, until the tween is killed.
		handClickTip.DOScale(0.8f, 0.4f).SetDelay(0.2f).OnComplete(TapHand);
	}

	public void HideHandClickTip()
	{
		// Ends the looping tween chain before the hand is hidden.
		handClickTip.DOKill();
		handClickTip.gameObject.SetActive(false);
	}

	public void ShowHandTip(Vector3 from, Vector3 to, float time)
	{
		_handFrom = from;
		_handTo = to;
		_handTime = time;
		// Killing first means a second call replaces the old path instead of running two loops at
		// once.
		handTip.DOKill();
		handTip.gameObject.SetActive(true);
		MoveHand();
	}

	public void ShowHandTip(Vector3 at)
	{
		// Default drag hint: from (1, 1, 0) the hand moves to (1.5, 0.5, 0) in 0.8 s.
		ShowHandTip(at, at + new Vector3(0.5f, -0.5f, 0), 0.8f);
	}

	private void MoveHand()
	{
		handTip.position = _handFrom;
		// Each pass jumps back to _handFrom, pauses 0.3 s, moves, and calls itself again on
		// completion.
		handTip.DOMove(_handTo, _handTime).SetDelay(0.3f).OnComplete(MoveHand);
	}

	public void HideHandTip()
	{
		handTip.DOKill();
		handTip.gameObject.SetActive(false);
	}

	public void ShowConnectBeltPopup(Transform from)
	{
		// Each of these opens the popup prefab of the same name from Resources under the Canvas.
		BasePopUp.Show<ConnectBeltPopupController>("ConnectBeltPopup");
	}

	public void ShowMakeMilkPopup(Transform from)
	{
		BasePopUp.Show<MakeMilkPopupController>("MakeMilkPopup");
	}

	public void ShowMakePotatoPopup(Transform from)
	{
		BasePopUp.Show<MakePotatoPopupController>("MakePotatoPopup");
	}

	public void ShowMakeDiaperPopup(Transform from)
	{
		BasePopUp.Show<MakeDiaperPopupController>("MakeDiaperPopup");
	}

	public void ShowFoldDiaperPopup(Transform from)
	{
		BasePopUp.Show<FoldDiaperPopupController>("FoldDiaperPopup");
	}

	public void UnlockToolsAndDecoras()
	{
		// Hides every object named Lock under the plates and under the second bars, inactive ones
		// included.
		DropLocks(bottomPlatesParent);
		foreach (GameObject bar in secondBars)
			DropLocks(bar.transform);
	}

	public void UnlockLevels()
	{
		// Covers everything under this controller's own transform.
		DropLocks(transform);
	}

	private static void DropLocks(Transform root)
	{
		foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
			if (t.name == "Lock")
				t.gameObject.SetActive(false);
	}

	private void OnShowProgress(string key)
	{
		// Resets to 0 only when the key changes or the indicator is hidden, so showing the same
		// running progress again keeps its fill.
		if (key != _progressKey || !progressIndicator.activeSelf)
			OnSetProgress(key, 0);
	}

	private void OnSetProgress(string key, float progress)
	{
		_progressKey = key;
		progressFill.fillAmount = progress;
		// The indicator stays visible below 1 and hides at 1: a fill of 0.5 shows it, a fill of 1
		// hides it.
		progressIndicator.SetActive(progress < 1);
	}

	private void OnAnimationProgress(float from, float to, float seconds)
	{
		OnSetProgress(_progressKey, from);
		// Tweens the fill through OnSetProgress, so the indicator hides when the tween reaches 1;
		// the current key is applied on every step.
		DOTween.To(() => progressFill.fillAmount, x => OnSetProgress(_progressKey, x), to, seconds);
	}
}
