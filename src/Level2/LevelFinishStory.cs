/*
 * Level 2's finish story; it adds nothing to LevelStoryBase and exists as its own type in this
 * namespace.
 */
namespace Level2
{
    public class LevelFinishStory : LevelStoryBase
    {
    }
}
