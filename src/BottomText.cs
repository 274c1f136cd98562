/*
 * Shows one dialogue line at a time for whichever story last set itself as story. A tap on the
 * panel asks that story for its next line, and the skip button ends the story. story is only read
 * when a click arrives, so it has to be set before the first one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Stays active (AudioHelper finds it by type); showing and hiding switch `content`.
public class BottomText : MonoBehaviour, IPointerClickHandler
{
	public GameObject content;
	public Image headIcon;
	public Text text;
	public GameObject nextTip;
	public Button skipButton;
	[HideInInspector]
	public LevelStoryBase story;

	void Awake()
	{
		skipButton.onClick.AddListener(() => story.SkipAll());
	}

	public void ShowText(string value, bool right)
	{
		content.SetActive(true);
		nextTip.SetActive(false);
		text.text = value;
		Vector3 p = headIcon.transform.localPosition;
		// Keeps the head icon's distance and only picks its side: an x of -400 becomes 400 when
		// right is true.
		p.x = right ? Mathf.Abs(p.x) : -Mathf.Abs(p.x);
		headIcon.transform.localPosition = p;
	}

	public void ShowNext()
	{
		nextTip.SetActive(true);
	}

	public void HideText()
	{
		content.SetActive(false);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		story.Skip();
	}
}
