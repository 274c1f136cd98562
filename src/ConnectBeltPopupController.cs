/*
 * Popup in which a tap on the buckle slides it onto the socket over half a second and then closes
 * the popup. Only a completed slide reports OnBeltConnected to the game view on close. Start waits
 * for that view to finish preloading.
 */
using DG.Tweening;
using Level4;
using UnityEngine;

public class ConnectBeltPopupController : BasePopUp
{
	[Space]
	public UITouchScale buckle;
	public Transform socket;
	private bool _isFinished;

	void Awake()
	{
		buckle.onTouchClick.AddListener(OnBuckleClick);
	}

	private void OnBuckleClick()
	{
		Transform tongue = buckle.transform;
		// Removing the UITouchScale component means later taps no longer reach this handler; the
		// transform itself stays and is what moves.
		Destroy(buckle);
		AudioManager.Instance.PlaySoundEffect("UI/button");
		tongue.DOMove(socket.position, 0.5f).OnComplete(() =>
		{
			_isFinished = true;
			Close();
		});
	}

	protected override void OnUnlockContents() { }

	protected override System.Collections.IEnumerator Start()
	{
		checkViewLoaded = LevelPageManager.Instance.gameViewController;
		return base.Start();
	}

	protected override void OnClose()
	{
		base.OnClose();
		if (_isFinished)
			LevelPageManager.Instance.gameViewController.OnBeltConnected();
	}
}
