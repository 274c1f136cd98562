using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// Does Unity's part: registers each level's scene, then plays the levels with one pointer.
public static class Program
{
	public static readonly Dictionary<string, (Action build, Action play)> levels = new Dictionary<string, (Action, Action)>
	{
		["Level2"] = (Level2Scene.Build, Level2Scene.Play),
		["Level3"] = (Level3Scene.Build, Level3Scene.Play),
		["Level4"] = (Level4Scene.Build, Level4Scene.Play),
		["Level5"] = (Level5Scene.Build, Level5Scene.Play),
	};

	public static void Start()
	{
		Host.Reset();
		Player.log.Clear();
		foreach (var level in levels)
			Host.RegisterScene(level.Key, level.Value.build);
	}

	// From the map page the player opens the level, plays it through and takes the present back to the map.
	public static void Play(string level)
	{
		SceneManager.LoadScene(level);
		Player.Step();
		levels[level].play();
		Player.TakePresentToMap();
	}

	public static void Main(string[] args)
	{
		Start();
		foreach (string level in args.Length > 0 ? args : new[] { "Level2", "Level3", "Level4", "Level5" })
			Play(level);
	}
}
