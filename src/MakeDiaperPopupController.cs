/*
 * Popup whose done button marks it finished and closes it. Only then does closing pass the popup,
 * with its painter, pattern, base display and sticker container, to the game view's
 * OnMakeDiaperDone. Start waits for that view to finish preloading.
 */
using Level4;
using UnityEngine;
using UnityEngine.UI;

public class MakeDiaperPopupController : BasePopUp
{
	[Space]
	public RenderTexturePainter mainPaint;
	public SpriteRenderer pattern;
	public SpriteRenderer baseDisplay;
	public Transform stickerContainer;
	public Button doneButton;
	private bool _isFinished;

	void Awake()
	{
		doneButton.onClick.AddListener(() =>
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
			LevelPageManager.Instance.gameViewController.OnMakeDiaperDone(this);
	}
}
