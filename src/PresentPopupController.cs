/*
 * Popup that shows the present at the index saved in PlayerPrefs. Taking it advances the index,
 * marks all presents as got once the index reaches the end of the list, and loads MapPage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PresentPopupController : BasePopUp
{
	private const string IndexKey = "PresentIndex", AllGotKey = "AllPresentGot";

	public static bool AllPresentGot => PlayerPrefs.GetInt(AllGotKey, 0) == 1;

	[Space]
	public List<Sprite> presents = new List<Sprite>();
	public Image presentImage;
	public Button takeButton;

	void Awake()
	{
		takeButton.onClick.AddListener(OnTake);
	}

	protected override void OnStart()
	{
		base.OnStart();
		presentImage.sprite = presents[PlayerPrefs.GetInt(IndexKey, 0)];
	}

	private void OnTake()
	{
		int next = PlayerPrefs.GetInt(IndexKey, 0) + 1;
		PlayerPrefs.SetInt(IndexKey, next);
		// With four presents, the fourth take saves index 4 and sets AllPresentGot.
		if (next >= presents.Count)
			PlayerPrefs.SetInt(AllGotKey, 1);
		Loading.Create("MapPage");
	}

	protected override void OnUnlockContents() { }
}
