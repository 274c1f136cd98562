/*
 * Plays a story of dialogue lines read from JSON. Start parses storyData into matching lists of
 * lines and sides. StartDialogue takes and plays the first line, and each tap, through Skip, moves
 * to the next until none remain. StartStory has to bind the bottom text to this story before taps
 * arrive. OnStoryEnd fires at most once, whether the lines run out or SkipAll is pressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelStoryBase : MonoBehaviour
{
	[Serializable]
	public class StoryData
	{
		/// <summary>
		/// datas[i] and direction[i] describe the same line, so the two JSON arrays need equal
		/// length.
		/// </summary>
		public List<SoundTimeLinePlayer.TimeLineData> datas = new List<SoundTimeLinePlayer.TimeLineData>();
		public List<DD> direction = new List<DD>();
	}

	public BottomText bottomText;
	public TextAsset storyData;
	public List<Sprite> headIcons = new List<Sprite>();
	public event Action OnStoryEnd;

	/// <summary>
	/// Built from headIcons keyed by sprite name and matched against each line's role.
	/// </summary>
	protected Dictionary<string, Sprite> headIconSprites = new Dictionary<string, Sprite>();
	protected List<SoundTimeLinePlayer.TimeLineData> _datas = new List<SoundTimeLinePlayer.TimeLineData>();
	protected List<DD> _direction = new List<DD>();
	/// <summary>
	/// The line count as read, kept while _datas shrinks.
	/// </summary>
	protected int _totalDialogueCount;
	private bool _finished;

	protected virtual void Start()
	{
		ReadData();
	}

	protected virtual void ReadData()
	{
		foreach (Sprite icon in headIcons)
			headIconSprites[icon.name] = icon;
		// The Level2 and Level3 finish stories have no lines.
		if (storyData == null)
			return;
		StoryData data = JsonUtility.FromJson<StoryData>(storyData.text);
		_datas = data.datas;
		_direction = data.direction;
		_totalDialogueCount = _datas.Count;
	}

	public virtual void StartStory()
	{
		bottomText.story = this;
	}

	protected virtual IEnumerator StartDialogue()
	{
		// Takes the front line off both lists; Skip checks the count first, because an empty list
		// throws here.
		SoundTimeLinePlayer.TimeLineData data = _datas[0];
		_datas.RemoveAt(0);
		bool right = _direction[0] == DD.RIGHT;
		_direction.RemoveAt(0);
		// An empty role keeps the head icon already shown; a role with no matching sprite throws.
		if (data.role != string.Empty)
			bottomText.headIcon.sprite = headIconSprites[data.role];
		// Sound effects are started at once with their own delays, before the line's own delay is
		// waited out.
		foreach (SoundTimeLinePlayer.SoundEffect s in data.soundEffects)
			AudioHelper.Instance.PlaySoundEffect(s.path, 1f, s.delay);
		if (data.delay > 0)
			yield return new WaitForSeconds(data.delay);
		// The callback shows the next-line tip; when it runs is up to AudioHelper.
		AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, right, () => bottomText.ShowNext());
	}

	protected IEnumerator DelayCall(float delay, Action callBack)
	{
		yield return new WaitForSeconds(delay);
		callBack();
	}

	public virtual void Skip()
	{
		// Stops this story's pending line, so a tap during a line's delay goes straight on to the
		// next line.
		StopAllCoroutines();
		if (_datas.Count > 0)
			StartCoroutine(StartDialogue());
		else
			OnStoryFinish();
	}

	public virtual void SkipAll()
	{
		StopAllCoroutines();
		// AudioHelper's coroutines are stopped too, so nothing it was running for the current line
		// carries on after the end.
		AudioHelper.Instance.StopAllCoroutines();
		OnStoryFinish();
	}

	protected virtual void OnStoryFinish()
	{
		// Guards against a second end from Skip and SkipAll.
		if (_finished)
			return;
		_finished = true;
		bottomText.HideText();
		OnStoryEnd?.Invoke();
	}
}
