/// <summary>
/// The side a dialogue line's speaker is on; LevelStoryBase places the head icon on the right for
/// RIGHT.
/// </summary>
public enum DD { LEFT, RIGHT }
