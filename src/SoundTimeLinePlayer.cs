/*
 * Declares serializable records for one timeline step: a file path, text, a delay, sound effects
 * that each have their own delay, and named interaction, animations and role.
 */
using System;
using System.Collections.Generic;

public static class SoundTimeLinePlayer
{
	[Serializable]
	public class TimeLineData
	{
		public string filePath = "";
		public string text = "";
		public float delay;
		public List<SoundEffect> soundEffects = new List<SoundEffect>();
		public string interaction = "";
		public string animation = "";
		public string endAnimation = "";
		public string role = "";
	}

	[Serializable]
	public class SoundEffect
	{
		public string path = "";
		public float delay;
	}
}
