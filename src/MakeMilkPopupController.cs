/*
 * Runs a two-step milk-making popup in which dropped tools trigger chained armature animations.
 * Awake shifts both tools 500 units right, and OnShow slides the spoon back in. The spoon's drop
 * sequence ends by sliding the thermos in, and the thermos's drop sequence ends in OnFinished. The
 * _isFinished flag set there is what makes OnClose report completion to the game view controller,
 * so the thermos step can only follow the spoon step.
 */
using UnityEngine;
using DG.Tweening;
using Level4;
using Io.AutoGen;
using Crosstales;

public class MakeMilkPopupController : BasePopUp
{

	[Space]
	public RectTransform handTip;
	public RectTransform toolSpoon;
	public RectTransform toolThermos;
	public Bone2D.Armature milkBottleArmatue;
	public Bone2D.Armature powerBottleArmatue;
	private bool _isFinished;

	void Awake()
	{
		// Zero-duration relative tweens act as an instant +500 offset, which the later -500 slides
		// undo to reach the authored position.
		toolSpoon.DOAnchorPosX(500,0).SetRelative();
		toolThermos.DOAnchorPosX(500,0).SetRelative();
	}

	public void OnSpoonHoverPowder(CollisionTriggerTool tool){
		var sourcePoint = tool.currentCollider.transform;
		sourcePoint.Find("UIArrow").gameObject.SetActive(false);
		var targetArm = sourcePoint.parent.GetComponentInChildren<Bone2D.Armature>();

		tool.SetDragEnable(false);

		// Moves by the gap between the target collider and the tool's trigger point, so that point
		// lands on the target; a target at (2,1) and a trigger at (1.5,0.5) give a (0.5,0.5)
		// shift.
		tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position, 0.2f).SetRelative();
		AudioManager.Instance.PlaySoundEffect("powder");
		var toolArm = tool.GetComponentInChildren<Bone2D.Armature>();
		toolArm.PlayAnimation("3dig_the_milk");
		// Each later step starts from the completion callback of the one before, so the powder
		// digging must end before the bottle opens and the spoon moves above it.
		targetArm.PlayAnimation("3dig_the_milk", ()=>{
			milkBottleArmatue.PlayAnimation("2open");
			tool.transform.DOScale(Vector3.one,0.5f);
			tool.transform.DOMove(milkBottleArmatue.transform.position + new Vector3(0.2f,2f ,0), 0.5f).OnComplete(()=>{
				toolArm.PlayAnimation("4put_the_milk", ()=>{
					tool.transform.DOMoveX(-5f,0.7f).SetEase(Ease.InBack).OnComplete(()=>{
						Destroy(tool.gameObject);
					}).SetRelative();
					powerBottleArmatue.PlayAnimation("4standby", ()=>{
						powerBottleArmatue.transform.DOMoveX(5,0.7f).SetEase(Ease.InBack).OnComplete(()=>{
							Destroy(powerBottleArmatue.gameObject);
						}).SetRelative();
						toolThermos.gameObject.SetActive(true);
						toolThermos.DOAnchorPosX(-500,0.5f).SetRelative().SetEase(Ease.OutBack);

					});
				});
				// Starts as soon as the spoon arrives, alongside the spoon's own pouring
				// animation.
				milkBottleArmatue.PlayAnimation("3put_milk_powder");
			});
		});
	}

	public void OnThermosHoverMilkBottle(CollisionTriggerTool tool){
		BlockLayer.Show("BlockLayer2");
		var sourcePoint = tool.currentCollider.transform;
		sourcePoint.Find("UIArrow").gameObject.SetActive(false);
		var targetArm = sourcePoint.parent.GetComponentInChildren<Bone2D.Armature>();
		var toolArm = tool.GetComponentInChildren<Bone2D.Armature>();

		// Added to the snap offset so the tilted thermos ends 0.5 right of and 3 above the contact
		// point.
		Vector3 targetDistance = new Vector3(0.5f,3,0);

		tool.SetDragEnable(false);
		tool.transform.DORotate(new Vector3(0, 0, 45), 0.5f);
		tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position + targetDistance, 0.5f).SetRelative().OnComplete(()=>{
			AudioManager.Instance.PlaySoundEffect("pour_soap");
			toolArm.PlayAnimation("2hold_water");
			targetArm.PlayAnimation("4hold_water", ()=>{
				targetArm.PlayAnimation("5put_lid_on", () => {
					AudioManager.Instance.PlaySoundEffect("shake");
					targetArm.PlayAnimation("6shaking", () => {
						OnFinished();
						BlockLayer.Remove();
					});
				});
			});
			// The thermos leaves on its own timer, in parallel with the bottle's lid and shaking
			// animations.
			tool.transform.DOMoveX(0.2f,1f).SetRelative().OnComplete(()=>{
				tool.transform.DOMoveX(-5f,0.7f).SetEase(Ease.InBack).OnComplete(()=>{
					Destroy(tool.gameObject);
				}).SetRelative();
			});
		});
	}

	private void OnFinished()
	{
		_isFinished = true;
		Close();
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
		toolSpoon.gameObject.SetActive(true);
		toolSpoon.DOAnchorPosX(-500,0.5f).SetRelative().SetEase(Ease.OutBack);
	}

	override protected void OnClose(){
		base.OnClose();
		if(_isFinished){
			LevelPageManager.Instance.gameViewController.OnMakeMilkDone();
		}
	}
}
