/// <summary>
/// A story that binds itself to the bottom text and starts its first line as soon as StartStory is
/// called.
/// </summary>
public class LevelStartStory : LevelStoryBase
{
	public override void StartStory()
	{
		base.StartStory();
		StartCoroutine(StartDialogue());
	}
}
