/*
 * Runs a tap-to-fold popup. Tapping a touchable part of the armature sets its slot's displayIndex
 * to -1, sets a partner slot's displayIndex to 0, and drops the part from the pending list. When
 * none remain, the armature shrinks away, the finished sprite grows and fades in, and the popup
 * closes and reports to the game view controller. Awake gathers the targets, so it must run before
 * OnShow places the hand hint on the first one.
 */
using UnityEngine;
using DG.Tweening;
using Level5;
using Io.AutoGen;
using System.Collections;
using Bone2D;
using System.Collections.Generic;
using Crosstales;

public class FoldDiaperPopupController : BasePopUp
{
	[Space]
	public RectTransform handClickTip;
	public SpriteRenderer diaperDone;
	private Armature _diaperArmature;
	/// <summary>
	/// Targets still waiting to be tapped; when this reaches zero the finish sequence starts.
	/// </summary>
	private List<UITouchScale> _diaperTouchList = new List<UITouchScale>();

	void Awake()
	{
		_diaperArmature = container.Find("Content").GetComponentInChildren<Armature>();
		var touchsList = _diaperArmature.GetComponentsInChildren<UITouchScale>();
		foreach(var touch in touchsList){
			touch.onTouchClick.AddListener(()=>{
				OnDiaperClick(touch);
			});
			_diaperTouchList.Add(touch);
		}
		diaperDone = container.Find("Content/DiaperDone").GetComponent<SpriteRenderer>();
	}

	private void OnDiaperClick(UITouchScale touch){
		// Random.Range with ints excludes the upper bound, so the clip is "diaper1" or "diaper2".
		AudioManager.Instance.PlaySoundEffect("diaper" + UnityEngine.Random.Range(1,3));
		Slot s = touch.transform.parent.GetComponent<Slot>();
		s.displayIndex = -1;
		var name = touch.transform.parent.name + "_s";
		// The partner is found by name, so a parent named "flap" looks up "slots/flap_s".
		var partnerSlot = _diaperArmature.transform.Find("slots/"+ name).GetComponent<Slot>();
		partnerSlot.displayIndex = 0;
		_diaperTouchList.Remove(touch);
		// Destroys only the touch component, so the part stays in the scene but can't be tapped
		// again.
		Destroy(touch);
		handClickTip.gameObject.SetActive(false);
		if(_diaperTouchList.Count == 0){
			BlockLayer.Show("BlockLayer2");
			// The scale is captured before zeroing so that the tween grows the sprite back to its
			// authored size.
			var scale = diaperDone.transform.localScale;
			_diaperArmature.transform.DOScale(Vector3.zero, 0.5f);
			diaperDone.transform.localScale = Vector3.zero;
			diaperDone.transform.DOScale(scale, 0.5f);

			diaperDone.DOFade(1, 0.5f).OnComplete(()=>{
				BlockLayer.Remove();
				OnFinished();
			});
		}

	}

	private void OnFinished()
	{
		Close();
		LevelPageManager.Instance.gameViewController.OnFoldDiaperDone(this);
	}

	protected override void OnUnlockContents (){
	}

	override protected System.Collections.IEnumerator Start(){
		checkViewLoaded = LevelPageManager.Instance.gameViewController;
		return base.Start();
	}

	override protected void OnStart(){
		base.OnStart();
	}

	override protected void OnShow(){
		base.OnShow();
		handClickTip.transform.position = _diaperTouchList[0].transform.position;
		handClickTip.gameObject.SetActive(true);
	}

	override protected void OnClose(){
		base.OnClose();
	}
}
