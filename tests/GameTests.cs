using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	// The scene as Unity would load it from the map page, woken and started.
	static void Load(string level)
	{
		Program.Start();
		SceneManager.LoadScene(level);
		Player.Step(2);
	}

	static Transform Find(string name) => GameObject.Find(name).transform;

	static bool Shown(Transform plate) => ((RectTransform)plate).anchoredPosition.y == Scene.ui.plateShowY;

	[Theory]
	[InlineData("Level2", null)]
	[InlineData("Level3", null)]
	[InlineData("Level4", "Well done! You took great care of the baby.")]
	[InlineData("Level5", "Bye-bye!")]
	public void Each_level_plays_from_its_story_to_the_map_page(string level, string lastEndingLine)
	{
		Program.Start();
		Program.Play(level);

		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
		int complete = Player.log.FindIndex(l => l.StartsWith("  level complete"));
		Assert.True(complete > 0);
		if (lastEndingLine != null)
			Assert.InRange(Player.log.IndexOf("  story: " + lastEndingLine), 0, complete);
	}

	[Fact]
	public void Done_tools_unlock_the_next_in_order_open_a_plate_every_third_and_end_the_level()
	{
		Load("Level2");
		var view = Level2.LevelPageManager.Instance.gameViewController;
		var tools = view.tools;
		Player.Tap(Scene.bottomText.skipButton);
		tools[0].SendMessage("OnComplete");
		tools[1].SendMessage("OnComplete");
		tools[2].SetTouchEnable(true);
		Player.DragTool(Player.Tool(tools, 2), 2f, Find("WipeTarget"));
		Player.Until(() => tools[2].Complete, "the wipe");
		Player.Wait(0.6f);

		Assert.True(Shown(Scene.ui.bottomPlatesParent.GetChild(1)));
		Assert.False(Shown(Scene.ui.bottomPlatesParent.GetChild(0)));
		Assert.True(tools[3].touchEnable);
		Assert.False(tools[4].touchEnable);

		foreach (UIToolCompleteCheck tool in tools.Skip(3).Take(4))
			tool.SendMessage("OnComplete");
		var bandage = tools[7].GetComponent<CollisionTriggerTool>();
		bandage.currentCollider = Find("BandageTarget").GetComponent<Collider2D>();
		view.OnTool8Hover(bandage);
		Player.Wait(2);
		Assert.Equal(1, UnlockManager.instance.GetUnlockMapLevel());
		view.OnWoundPlastConfirmed();
		Player.Until(() => UnlockManager.instance.GetUnlockMapLevel() == 3, "the level end");
	}

	[Fact]
	public void A_tool_dropped_off_its_target_goes_back_to_its_plate_undone()
	{
		Load("Level2");
		Player.Tap(Scene.bottomText.skipButton);
		UIToolCompleteCheck pacifier = Player.Tool(Level2.LevelPageManager.Instance.gameViewController.tools, 0);
		Vector3 home = pacifier.transform.position;
		int returned = 0;
		pacifier.GetComponent<UGUIDrag>().OnTweenOverAction += go => returned++;

		Player.Drag(home, home + new Vector3(3, 5, 0));
		Player.Wait(0.5f);

		Assert.Equal(1, returned);
		Assert.Equal(home, pacifier.transform.position);
		Assert.False(pacifier.Complete);
	}

	[Fact]
	public void Four_taps_unwrap_the_baby_who_is_then_carried_to_the_bath_and_back()
	{
		Load("Level5");
		var view = Level5.LevelPageManager.Instance.gameViewController;
		Player.Tap(Scene.bottomText.skipButton);
		Transform baby = Find("Baby");
		var up = view.mainArmature.transform.Find("slots/Package_up_1").GetComponent<Bone2D.Slot>();
		var down = view.mainArmature.transform.Find("slots/Package_down_1").GetComponent<Bone2D.Slot>();
		float bgX = view.bg.localPosition.x;

		for (int i = 0; i < 3; i++) Player.Tap(view.mainArmature);
		Assert.Equal((3, 1), (up.displayIndex, down.displayIndex));
		Player.Tap(view.mainArmature);
		Assert.Equal((-1, -1), (up.displayIndex, down.displayIndex));
		Player.Wait(1.1f);
		Player.Drag(baby.position, baby.position + new Vector3(4.5f, 0, 0));
		Player.Wait(1);
		Assert.Equal(bgX - 4.71f, view.bg.localPosition.x, 3);
		Assert.True(Shown(Scene.ui.bottomPlatesParent.GetChild(0)));
		Assert.False(baby.GetComponent<Collider2D>().enabled);

		view.OnTool3Done(view.tools[2].GetComponent<FoamCleanTool>());
		Player.Drag(baby.position, baby.position - new Vector3(4.5f, 0, 0));
		Player.Wait(1);
		Assert.Equal(bgX, view.bg.localPosition.x, 3);
		Assert.True(view.tools[2].Complete);
	}

	[Fact]
	public void RemoveCurrentCollider_calls_back_only_when_no_target_is_left()
	{
		Program.Start();
		var tool = new GameObject("Tool").AddComponent<CollisionTriggerTool>();
		Collider2D first = new GameObject("First").AddComponent<CircleCollider2D>(), second = new GameObject("Second").AddComponent<CircleCollider2D>();
		tool.targets.AddRange(new[] { first, second });
		int calls = 0;

		tool.currentCollider = first;
		tool.RemoveCurrentCollider(() => calls++);
		Assert.Equal(0, calls);
		Assert.True(first.enabled);
		tool.currentCollider = second;
		tool.RemoveCurrentCollider(() => calls++, true);
		Assert.Equal(1, calls);
		Assert.False(second.enabled);
	}

	[Fact]
	public void The_story_goes_on_at_a_tap_and_ends_once_at_skip()
	{
		Load("Level2");
		int ends = 0;
		Level2.LevelPageManager.Instance.gameViewController.startStory.OnStoryEnd += () => ends++;
		Player.Until(() => Scene.bottomText.content.activeSelf, "the first line");
		string first = Scene.bottomText.text.text;

		Player.Tap(Scene.bottomText.content.transform);
		Player.Step(2);
		Assert.NotEqual(first, Scene.bottomText.text.text);
		Player.Tap(Scene.bottomText.skipButton);
		Player.Tap(Scene.bottomText.skipButton);
		Player.Wait(0.6f);

		Assert.Equal(1, ends);
		Assert.False(Scene.bottomText.content.activeSelf);
		Assert.True(Shown(Scene.ui.bottomPlatesParent.GetChild(0)));
	}

	[Theory]
	[InlineData(5, null, true)]
	[InlineData(1, "UnlockFullVersion", false)]
	[InlineData(1, "AllPresentGot", false)]
	public void A_completed_level_never_lowers_the_map_and_hands_a_present_unless_all_are_taken_or_bought(int mapLevel, string flag, bool present)
	{
		Load("Level2");
		UnlockManager.instance.SetMapLevel(mapLevel);
		if (flag != null) PlayerPrefs.SetInt(flag, 1);

		Level2.LevelPageManager.Instance.SetLevelComplete();
		Player.Wait(2.5f);

		Assert.Equal(System.Math.Max(mapLevel, 3), UnlockManager.instance.GetUnlockMapLevel());
		Assert.Equal(present, Object.FindObjectOfType<PresentPopupController>() != null);
		Assert.Equal(present ? "Level2" : "MapPage", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void The_blood_cell_game_reports_done_when_every_cell_is_found_and_exit_at_its_button()
	{
		Load("Level3");
		FindBloodGame game = BasePopUp.Show<FindBloodGame>("FindBloodGame", Find("GameView"));
		game.particle = Level3.LevelPageManager.Instance.quanpingsmallParticle;
		int done = 0, exits = 0;
		game.OnFindBloodGameDone += () => done++;
		game.OnFindBloodGameExit += () => exits++;
		game.StartGame();
		Player.Wait(0.5f);
		var cells = game.cellsParent.GetComponentsInChildren<UnityEngine.UI.Button>();

		foreach (var cell in cells.Skip(1)) Player.Tap(cell);
		Assert.Equal(0, done);
		game.StopGame();
		Player.Tap(cells[0]);
		Assert.Equal(0, done);
		game.StartGame();
		Player.Tap(cells[0]);
		Assert.Equal(1, done);
		Player.Tap(game.exitButton);
		Assert.Equal(1, exits);
	}

	[Fact]
	public void The_block_layer_holds_every_tap_while_it_is_shown()
	{
		Load("Level2");
		Player.Until(() => Scene.bottomText.content.activeSelf, "the story");
		BlockLayer.Show("BlockLayer2");
		Player.Tap(Scene.bottomText.skipButton);
		Assert.True(Scene.bottomText.content.activeSelf);

		BlockLayer.Remove();
		Player.Step();
		Player.Tap(Scene.bottomText.skipButton);
		Assert.False(Scene.bottomText.content.activeSelf);
	}
}
