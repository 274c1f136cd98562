/*
 * Stores progress in PlayerPrefs through one shared instance: the unlocked map level, which
 * defaults to 1, a count of completed levels, and two flags that read as true only when stored as
 * 1.
 */
using UnityEngine;

public class UnlockManager
{
	public static UnlockManager instance = new UnlockManager();

	public int GetUnlockMapLevel()
	{
		return PlayerPrefs.GetInt("UnlockMapLevel", 1);
	}

	public void SetMapLevel(int level)
	{
		PlayerPrefs.SetInt("UnlockMapLevel", level);
	}

	public void SaveLvCompleteCount()
	{
		// Starts from 0 when the key is absent, so the first call stores 1.
		PlayerPrefs.SetInt("LvCompleteCount", PlayerPrefs.GetInt("LvCompleteCount", 0) + 1);
	}

	// Purchase flags: no store here, so nothing in the program sets them.
	public bool GetUnlockAllContent()
	{
		return PlayerPrefs.GetInt("UnlockAllContent", 0) == 1;
	}

	public bool GetUnlockFullVersion()
	{
		return PlayerPrefs.GetInt("UnlockFullVersion", 0) == 1;
	}
}
