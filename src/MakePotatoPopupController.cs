/*
 * Runs a tool sequence on one potato armature. Awake hides every tool, and the tools are then
 * handed out one at a time in list order, each sliding in from 300 units right. Dropping a tool
 * snaps it onto its target, hides it, and loops a sound while the matching animation plays; it
 * then stops the sound and calls ShowNextTool. The list is consumed as tools appear, so after the
 * last tool's step the empty list triggers OnFinished, which closes the popup and reports to the
 * game view controller.
 */
using UnityEngine;
using DG.Tweening;
using Level4;
using System.Collections;
using System.Collections.Generic;
using Io.AutoGen;

public class MakePotatoPopupController : BasePopUp
{
	[Space]
	public RectTransform handTip;
	public Bone2D.Armature potatoArmature;
	public List<RectTransform> tools = new List<RectTransform>();

	private bool _isFinished;


	void Awake()
	{
		foreach(var t in tools){
			t.gameObject.SetActive(false);
		}
	}

	public void OnToolScarperHover(CollisionTriggerTool tool){
		tool.SetDragEnable(false);
		BlockLayer.Show("BlockLayer2");
		// The block layer is shown before the snap and removed only in the animation's completion
		// callback.
		tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position, 0.2f).SetRelative().OnComplete(()=>{
			tool.gameObject.SetActive(false);
			AudioManager.Instance.PlayMusic("rub");
			potatoArmature.PlayAnimation("2scraping_the_potato_skins", ()=>{
				AudioManager.Instance.StopMusicByPath("rub");
				BlockLayer.Remove();
				ShowNextTool();
			});
		});
	}

	public void OnToolKnifeHover(CollisionTriggerTool tool){
		tool.SetDragEnable(false);
		BlockLayer.Show("BlockLayer2");
		tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position, 0.2f).SetRelative().OnComplete(()=>{
			tool.gameObject.SetActive(false);
			AudioManager.Instance.PlayMusic("cut");
			potatoArmature.PlayAnimation("3Cut_the_potatoes", ()=>{
				AudioManager.Instance.StopMusicByPath("cut");
				potatoArmature.PlayAnimation("4dishes", ()=>{
					BlockLayer.Remove();
					ShowNextTool();
				});
			});
		});
	}

	public void OnToolAgotatorHover(CollisionTriggerTool tool){
		tool.SetDragEnable(false);
		BlockLayer.Show("BlockLayer2");
		tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position, 0.2f).SetRelative().OnComplete(()=>{
			tool.gameObject.SetActive(false);
			AudioManager.Instance.PlayMusic("mix");
			potatoArmature.PlayAnimation("5stir", ()=>{
				AudioManager.Instance.StopMusicByPath("mix");
				BlockLayer.Remove();
				ShowNextTool();
			});
		});
	}

	public void ShowNextTool(){
		AudioManager.Instance.PlaySoundEffect("tool_done");
		// With three tools, OnShow shows the first (two left) and each finished step shows the
		// next; the call after the third step finds the list empty and finishes.
		if(tools.Count == 0){
			OnFinished();
		}else{
			var tool = tools[0];
			// Offsetting and then tweening back by the same 300 makes the tool slide in to its
			// authored position.
			tool.anchoredPosition = tool.anchoredPosition + new Vector2(300,0);
			tool.gameObject.SetActive(true);
			tool.DOAnchorPosX(-300,0.5f).SetRelative();
			tools.RemoveAt(0);
		}
	}

	private void OnFinished()
	{
		_isFinished = true;
		Close();
		if(_isFinished){
			LevelPageManager.Instance.gameViewController.OnMakePotatoDone(this);
		}
	}

	protected override void OnUnlockContents (){

	}

	override protected IEnumerator Start(){
		checkViewLoaded = LevelPageManager.Instance.gameViewController;
		return base.Start();
	}

	override protected void OnStart(){
		base.OnStart();
	}

	override protected void OnShow(){
		base.OnShow();
		ShowNextTool();
		
	}

	override protected void OnClose(){
		base.OnClose();
	}
}
