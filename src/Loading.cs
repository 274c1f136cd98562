/*
 * Loads a scene by name straight away, replacing the current scene.
 */
using UnityEngine.SceneManagement;

public static class Loading
{
	public static void Create(string sceneName)
	{
		SceneManager.LoadScene(sceneName);
	}
}
