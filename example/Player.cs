/*
 * Drives the game one frame at a time through Host and keeps a log of milestones. Each Step moves
 * one host frame forward and then calls Observe, which compares what the game shows now with what
 * it saw before and prints only the changes: new story lines, tools newly complete, popups opened
 * or closed, the level-done particle starting, and scene changes. Tap, Drag, DragTool, Until and
 * ReadStory are all built on Step, so watching happens whenever the player waits. The static
 * fields keep this state across calls and levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

// A child with one finger: taps and drags through the host pointer, and prints what the game shows.
public static class Player
{
	public static List<string> log = new List<string>();
	/// <summary>
	/// HashSet.Add returns false on a repeat, so each tool is reported once; entries are never
	/// removed.
	/// </summary>
	static HashSet<UIToolCompleteCheck> _done = new HashSet<UIToolCompleteCheck>();
	static HashSet<BasePopUp> _popups = new HashSet<BasePopUp>();
	/// <summary>
	/// _line holds the story line now shown, or null when none is; ReadStory depends on it. _scene
	/// holds the last scene name printed.
	/// </summary>
	static string _line, _scene;
	static bool _levelDone;

	public static void Print(string milestone)
	{
		log.Add(milestone);
		Console.WriteLine(milestone);
	}

	static void Observe()
	{
		BottomText text = UnityEngine.Object.FindObjectOfType<BottomText>();
		// The line is null when there is no BottomText or its content is inactive.
		string line = text != null && text.content.activeSelf ? text.text.text : null;
		if (line != _line && line != null) Print("  story: " + line);
		_line = line;
		foreach (UIToolCompleteCheck tool in UnityEngine.Object.FindObjectsOfType<UIToolCompleteCheck>())
			if (tool.Complete && _done.Add(tool)) Print("  tool done: " + tool.name);
		BasePopUp[] popups = UnityEngine.Object.FindObjectsOfType<BasePopUp>();
		// The Add inside Where both records new popups and keeps only those, as the foreach runs.
		foreach (BasePopUp popup in popups.Where(p => _popups.Add(p)))
			Print("  popup opened: " + popup.name.Replace("(Clone)", ""));
		// ToList copies the closed popups first, because _popups is changed inside the loop.
		foreach (BasePopUp popup in _popups.Where(p => !popups.Contains(p)).ToList())
		{
			_popups.Remove(popup);
			Print("  popup closed: " + popup.name.Replace("(Clone)", ""));
		}
		GameObject particle = GameObject.Find("leveldone");
		bool levelDone = particle != null && particle.GetComponent<ParticleSystem>().isPlaying;
		// Printed only on the frame the particle starts playing.
		if (levelDone && !_levelDone) Print("  level complete, map level now " + UnlockManager.instance.GetUnlockMapLevel());
		_levelDone = levelDone;
		if (SceneManager.GetActiveScene().name != _scene) Print("scene: " + (_scene = SceneManager.GetActiveScene().name));
	}

	public static void Step(int frames = 1)
	{
		for (int i = 0; i < frames; i++)
		{
			Host.Step();
			Observe();
		}
	}

	/// <summary>
	/// Seconds become frames at 60 per second, rounded up: 0.5 is 30 frames and 2 is 120.
	/// </summary>
	public static void Wait(float seconds) => Step((int)Math.Ceiling(seconds * 60));

	public static void Until(Func<bool> done, string what, float maxSeconds = 30)
	{
		// Time is counted in game seconds from Time.deltaTime; done is checked before every frame,
		// and passing maxSeconds throws with what in the message.
		for (float t = 0; !done(); t += Time.deltaTime)
		{
			if (t > maxSeconds) throw new TimeoutException("stuck waiting for " + what);
			Step();
		}
	}

	public static void Tap(Vector3 point)
	{
		Host.Press(point);
		// The pointer is held down two frames, then released with two more frames to settle.
		Step(2);
		Host.Release();
		Step(2);
	}

	public static void Tap(Component c) => Tap(c.transform.position);
	public static void Tap(string name) => Tap(Find(name));
	public static Transform Find(string name) => GameObject.Find(name).transform;

	public static void TapEach(Transform target, int taps, float pause)
	{
		for (int i = 0; i < taps; i++)
		{
			Wait(pause);
			Tap(target);
		}
	}

	public static void Choose(int bar, int option)
	{
		Until(() => Scene.ui.secondBars[bar].activeSelf, "the second bar");
		// Taps the option child at that index, then the bar's Confirm child.
		Tap(Scene.ui.secondBars[bar].transform.GetChild(option));
		Tap(Scene.ui.secondBars[bar].transform.Find("Confirm"));
	}

	static void MoveTo(Vector3 to, int frames = 10)
	{
		Vector3 from = Input.mousePosition;
		for (int i = 1; i <= frames; i++)
		{
			// Moves linearly from the current pointer position and reaches the target exactly on
			// the last frame; with 10 frames each frame covers a tenth.
			Host.MoveTo(Vector3.Lerp(from, to, (float)i / frames));
			Step();
		}
	}

	public static void Drag(Vector3 from, Vector3 to, float hold = 0.2f)
	{
		Host.Press(from);
		Step();
		MoveTo(to);
		Wait(hold);
		Host.Release();
		Step(2);
	}

	// Picks the tool up, waits for any zoom, then brings its tip over each target in turn, staying there a while.
	public static void DragTool(Component tool, float hold, params Component[] targets)
	{
		// triggerPos is the tool's tip; each move puts the pointer where the tip, not the grab
		// point, lands on the target.
		Transform tip = tool.GetComponent<UGUIDrag>().triggerPos;
		Host.Press(tool.transform.position);
		Step();
		// A small 0.3 lift over three frames starts the drag before the real moves.
		MoveTo(tool.transform.position + new Vector3(0, 0.3f, 0), 3);
		Wait(0.5f);
		foreach (Component target in targets)
		{
			MoveTo(target.transform.position - (tip.position - Input.mousePosition));
			Wait(hold);
		}
		Host.Release();
		Step(2);
	}

	public static void DragTool(Component tool, params Component[] targets) => DragTool(tool, 0.3f, targets);

	// Waits for the current plate to settle so its tools can be reached.
	public static UIToolCompleteCheck Tool(List<UIToolCompleteCheck> tools, int index)
	{
		Until(() => ((RectTransform)tools[index].transform.parent).anchoredPosition.y == Scene.ui.plateShowY, "plate of " + tools[index].name);
		return tools[index];
	}

	public static void ReadStory()
	{
		Until(() => _line != null, "the story");
		while (_line != null)
		{
			Wait(1.2f);
			// The line is checked again after the wait because the story may have closed in the
			// meantime, and a tap then is not needed.
			if (_line != null) Tap(Scene.bottomText.content.transform);
		}
	}

	// After "level complete" the present popup hands a present, or the map comes at once.
	public static void TakePresentToMap()
	{
		// Up to 60 s for either the present popup or the map page.
		Until(() => _popups.Any(p => p is PresentPopupController) || _scene == "MapPage", "the present or the map", 60);
		if (_scene != "MapPage")
		{
			Wait(0.5f);
			Print("  present: " + GameObject.Find("Present").GetComponent<UnityEngine.UI.Image>().sprite.name);
			Tap("Take");
		}
		Until(() => _scene == "MapPage", "the map page");
	}
}
