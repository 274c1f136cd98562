/*
 * Level 3's finish story; it adds nothing to LevelStoryBase and exists as its own type in this
 * namespace.
 */
namespace Level3
{
	public class LevelFinishStory : LevelStoryBase
	{
	}
}
