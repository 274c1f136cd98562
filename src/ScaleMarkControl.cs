/*
 * Horizontal counterpart of the ruler mark that also tilts its parent. On release, the parent
 * rotates to an angle derived from the mark's x position. If the mark was within 0.2 of
 * finishPosX, OnFinished fires once that rotation ends; otherwise input is released for another
 * try.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System;

public class ScaleMarkControl : MonoBehaviour
{
	public float maxPosX;
	public float minPosX;
	public float finishPosX;

	private bool isOnCheckBalance;
	private float baseAngle;

	public event Action OnFinished;
	[HideInInspector]
	public Collider2D markCollider;

	void Awake()
	{
		markCollider = this.GetComponent<Collider2D>();
		StopWork();
		// The parent's starting z angle, to which every computed tilt is added.
		baseAngle = transform.parent.localEulerAngles.z;
	}

	void Start()
	{
		SpriteLayerInputManager.Instance.OnTouchDown += OnDown;
		SpriteLayerInputManager.Instance.OnTouchMove += OnMove;
		SpriteLayerInputManager.Instance.OnTouchUp += OnUp;
	}

	public void StartWork(){
		markCollider.enabled = true;
		Level4.LevelPageManager.Instance.uiController.ShowHandTip(transform.position, transform.position + new Vector3(-0.5f, 0.5f,0), 2);
		transform.DOLocalMoveZ(-3,0);
	}

	public void StopWork(){
		markCollider.enabled = false;
	}

	private void OnDown(SpriteLayerInputManager.TouchEvent ent){
		if(ent.pressObject == null){
			return;
		}
		if(ent.pressObject.name != this.name){
			return;
		}
		if(isOnCheckBalance){
			return;
		}
		Level4.LevelPageManager.Instance.uiController.HideHandTip();
	}

	private void OnUp(SpriteLayerInputManager.TouchEvent ent){
		if(ent.pressObject == null){
			return;
		}
		if(ent.pressObject.name != this.name){
			return;
		}
		if(isOnCheckBalance){
			return;
		}
		isOnCheckBalance = true;
		CheckIfFinished();
	}


	private void OnMove(SpriteLayerInputManager.TouchEvent ent){
		if(ent.pressObject == null){
			return;
		}
		if(ent.pressObject.name != this.name){
			return;
		}
		if(isOnCheckBalance){
			return;
		}
		float deltaX = ent.delta.x + transform.localPosition.x;
		if(deltaX > maxPosX || deltaX < minPosX){
			return;
		}
		transform.DOLocalMoveX(ent.delta.x, Time.deltaTime).SetRelative();
		
	}

	void CheckIfFinished()
	{
		float angleMax = 79.38f;
		float length = maxPosX -minPosX;
		bool isFinished = false;
		float posX = 0;
		if(Mathf.Abs(transform.localPosition.x - finishPosX) < 0.2f){
			// Within 0.2 of the target, the angle is computed from finishPosX instead of the
			// actual x, so the final tilt is exact.
			posX = finishPosX;
			isFinished = true;
		}else{
			posX = transform.localPosition.x;
		}
		// The angle falls linearly from 79.38 at minPosX to 0 at maxPosX; for example, with min 0,
		// max 2 and x 0.5 it is 79.38*0.75 = 59.535, plus baseAngle.
		float deltaAngle = angleMax*(1-(posX - minPosX)/length);
		Debug.Log("deltaAngle: " + deltaAngle);
		transform.parent.DOLocalRotate(new Vector3(0,0,deltaAngle + baseAngle), 0.5f).SetEase(Ease.OutQuad).OnComplete(()=>{
			if(isFinished){
			StopWork();
			if(OnFinished != null){
				OnFinished();
			}
		}else{
			// Input is released only after the 0.5 s rotation, so drags during the tween are
			// ignored.
			isOnCheckBalance = false;
		}
		});
		
	}
}
