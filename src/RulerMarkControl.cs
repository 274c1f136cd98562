/*
 * Lets the player drag a mark vertically between minPosY and maxPosY. On release, the mark is
 * accepted if it lies within maxCheckError of finishPosY, which raises OnFinished and disables the
 * collider; otherwise dragging resumes. Touch handlers are attached to the shared input manager in
 * Start, but they react only to a pressed object whose name matches this one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System;

public class RulerMarkControl : MonoBehaviour
{
	public float maxPosY;
	public float minPosY;
	public float finishPosY;

	public float maxCheckError = 0.2f;
	/// <summary>
	/// Set on release; it stays true after success, so later touches are ignored.
	/// </summary>
	private bool isOnCheckBalance;

	public event Action OnFinished;
	[HideInInspector]
	public Collider2D markCollider;

	void Awake()
	{
		markCollider = this.GetComponent<Collider2D>();
		StopWork();
	}

	void Start()
	{
		SpriteLayerInputManager.Instance.OnTouchDown += OnDown;
		SpriteLayerInputManager.Instance.OnTouchMove += OnMove;
		SpriteLayerInputManager.Instance.OnTouchUp += OnUp;
	}

	public void StartWork(){
		markCollider.enabled = true;
		Level4.LevelPageManager.Instance.uiController.ShowHandTip(transform.position, transform.position + new Vector3(0, 1.5f,0), 2);
		// Zero duration and not relative, so local z is set to -3 at once.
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
		float deltaY = ent.delta.y + transform.localPosition.y;
		// Out-of-range moves are dropped rather than clamped: at y 1.9 with a max of 2, a 0.2 step
		// would reach 2.1 and is ignored.
		if(deltaY > maxPosY || deltaY < minPosY){
			return;
		}

		transform.DOLocalMoveY(ent.delta.y, Time.deltaTime).SetRelative();
		
		
	}

	void CheckIfFinished()
	{
		if(Mathf.Abs(transform.localPosition.y - finishPosY) < maxCheckError){
			StopWork();
			if(OnFinished != null){
				OnFinished();
			}
		}else{
			isOnCheckBalance = false;
		}
	}


}
