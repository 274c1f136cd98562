/*
 * Plays the game end to end on the engine classes in UnityEngine. Each test starts the program and
 * loads a level scene. It then drives the scene with taps, drags and direct calls of the game's
 * callbacks. Finally it checks the active scene, the log, the unlocked map level, the popups or
 * object poses. Time.time moves only through Engine.Frame, by a fixed 1/60 s each, so every timed
 * wait lasts the same number of frames on every run. Parallel runs are turned off because the
 * engine keeps its hierarchy, coroutines, destroy queue and clock in static fields that every test
 * shares.
 */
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

	/// <summary>
	/// Compares the y as plain floats with no tolerance, so the plate must land exactly on
	/// plateShowY. The cast throws if the child is not a RectTransform.
	/// </summary>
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
		// Requiring complete > 0, and not >= 0, also demands at least one log line before the
		// completion line. IndexOf gives -1 for a missing ending line, which fails the inclusive
		// 0..complete range, so the line must appear no later than the completion.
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
		// SendMessage with no value calls each component's zero-argument OnComplete, marking tools
		// 0 and 1 done without dragging them.
		tools[0].SendMessage("OnComplete");
		tools[1].SendMessage("OnComplete");
		// Tool 2 is switched on directly. The wipe is then done by a real two-second drag onto
		// WipeTarget.
		tools[2].SetTouchEnable(true);
		Player.DragTool(Player.Tool(tools, 2), 2f, Player.Find("WipeTarget"));
		Player.Until(() => tools[2].Complete, "the wipe");
		Player.Wait(0.6f);

		// Three done tools open the second plate. Plate 1 is shown while plate 0 is not, and only
		// the fourth tool, not the fifth, becomes touchable.
		Assert.True(Shown(Scene.ui.bottomPlatesParent.GetChild(1)));
		Assert.False(Shown(Scene.ui.bottomPlatesParent.GetChild(0)));
		Assert.True(tools[3].touchEnable);
		Assert.False(tools[4].touchEnable);

		// Skip(3).Take(4) completes tools 3 to 6, leaving tool 7. That tool is put on
		// BandageTarget by setting its currentCollider before the hover callback.
		foreach (UIToolCompleteCheck tool in tools.Skip(3).Take(4))
			tool.SendMessage("OnComplete");
		var bandage = tools[7].GetComponent<CollisionTriggerTool>();
		bandage.currentCollider = Player.Find("BandageTarget").GetComponent<Collider2D>();
		view.OnTool8Hover(bandage);
		Player.Wait(2);
		// The map level is still 1 two seconds after the hover. It reaches 3 only after
		// OnWoundPlastConfirmed.
		Assert.Equal(1, UnlockManager.instance.GetUnlockMapLevel());
		view.OnWoundPlastConfirmed();
		Player.Until(() => UnlockManager.instance.GetUnlockMapLevel() == 3, "the level end");
	}

	[Fact]
	public void A_tap_on_the_filled_syringe_at_the_arm_plays_only_the_injection()
	{
		Load("Level2");
		var view = Level2.LevelPageManager.Instance.gameViewController;
		Player.Tap(Scene.bottomText.skipButton);
		foreach (UIToolCompleteCheck tool in view.tools.Take(2))
			tool.SendMessage("OnComplete");
		view.tools[2].SetTouchEnable(true);
		Player.DragTool(Player.Tool(view.tools, 2), 2f, Player.Find("WipeTarget"));
		Player.Until(() => view.tools[2].Complete, "the wipe");
		Player.DragTool(Player.Tool(view.tools, 3), Player.Find("NeedleTarget"));
		Player.Until(() => view.tools[3].Complete, "the needle");
		Player.DragTool(view.tools[4], Player.Find("DripTarget"));
		Player.Until(() => view.tools[4].Complete, "the drip");
		UIToolCompleteCheck syringe = view.tools[5];
		Player.DragTool(syringe, Player.Find("BottleTarget"));
		Player.Wait(2);
		// The syringe, already dropped on BottleTarget, is tapped through TapEach until
		// injectTarget becomes active.
		Player.TapEach(syringe.transform, 5, 1.2f);
		Player.Until(() => view.injectTarget.activeSelf, "the filled syringe");
		Player.Wait(1);
		Player.DragTool(syringe, Player.Find("InjectTarget"));
		Player.Wait(1.2f);

		Player.Tap(syringe);
		// Assert.Single with a predicate fails on zero matches and on two. A second inject sound
		// from the same tap would therefore fail, as would none.
		Assert.Single(AudioManager.Instance.gameObject.GetComponents<AudioSource>(), s => s.clip.name == "inject");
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

		// The drop point is 3 right and 5 up from the pacifier's plate position. Half a second
		// later the tween-over event must have fired once, and the pose must equal home within
		// Vector3's 1e-5 tolerance.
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
		Transform baby = Player.Find("Baby");
		var up = view.mainArmature.transform.Find("slots/Package_up_1").GetComponent<Bone2D.Slot>();
		var down = view.mainArmature.transform.Find("slots/Package_down_1").GetComponent<Bone2D.Slot>();
		float bgX = view.bg.localPosition.x;

		for (int i = 0; i < 3; i++) Player.Tap(view.mainArmature);
		// Each of the first three taps steps the package slots, leaving them at display indices 3
		// and 1. The fourth tap hides both, shown as -1.
		Assert.Equal((3, 1), (up.displayIndex, down.displayIndex));
		Player.Tap(view.mainArmature);
		Assert.Equal((-1, -1), (up.displayIndex, down.displayIndex));
		Player.Wait(1.1f);
		Player.Drag(baby.position, baby.position + new Vector3(4.5f, 0, 0));
		Player.Wait(1);
		// Dragging the baby 4.5 to the right moves the background by -4.71, checked to 3 decimals.
		// It also shows the first plate and disables the baby's collider.
		Assert.Equal(bgX - 4.71f, view.bg.localPosition.x, 3);
		Assert.True(Shown(Scene.ui.bottomPlatesParent.GetChild(0)));
		Assert.False(baby.GetComponent<Collider2D>().enabled);

		// OnTool3Done is called directly with the foam tool. Dragging the baby 4.5 back must then
		// return the background to its start and leave tool 2 complete.
		view.OnTool3Done(view.tools[2].GetComponent<FoamCleanTool>());
		Player.Drag(baby.position, baby.position - new Vector3(4.5f, 0, 0));
		Player.Wait(1);
		Assert.Equal(bgX, view.bg.localPosition.x, 3);
		Assert.True(view.tools[2].Complete);
	}

	// Holds the thing and moves the finger by `by` over some frames, then lets go.
	static void Slide(Transform thing, Vector3 by, int frames)
	{
		Host.Press(thing.position);
		Player.Step();
		for (int i = 1; i <= frames; i++)
		{
			// Each frame adds by/frames to the current mouse position. For example, (0,1,0) over
			// 20 frames moves 0.05 per frame, so the finger ends at the press point plus by.
			Host.MoveTo(Input.mousePosition + by / frames);
			Player.Step();
		}
		Host.Release();
		Player.Step(2);
	}

	static Level4.GameViewController LoadLevel4()
	{
		Load("Level4");
		Player.Tap(Scene.bottomText.skipButton);
		// Every Level4 test below starts from the state this leaves: the story is skipped, the
		// Buckle has been tapped and tool 0 has been looked up.
		Player.Until(() => GameObject.Find("Buckle") != null, "the belt");
		Player.Wait(0.6f);
		Player.Tap("Buckle");
		var view = Level4.LevelPageManager.Instance.gameViewController;
		Player.Tool(view.tools, 0);
		return view;
	}

	[Fact]
	public void The_ruler_mark_drops_moves_out_of_range_lets_a_miss_try_again_and_finishes_once()
	{
		var mark = LoadLevel4().container.GetComponentInChildren<RulerMarkControl>();
		// The asserted local y values (0, then 1) are measured with the mark's parent at unit
		// scale.
		mark.transform.parent.localScale = Vector3.one;
		int finished = 0;
		mark.OnFinished += () => finished++;
		mark.StartWork();
		Player.Step();

		// A 5-unit jump within one frame leaves the mark at y 0. The same distance spread as 1
		// over 20 frames, 0.05 per frame, carries it to y 1 without finishing.
		Slide(mark.transform, new Vector3(0, 5, 0), 1);
		Assert.Equal(0, mark.transform.localPosition.y, 3);
		Slide(mark.transform, new Vector3(0, 1, 0), 20);
		Assert.Equal(1, mark.transform.localPosition.y, 2);
		Assert.Equal(0, finished);
		Assert.True(mark.markCollider.enabled);

		// A further 1.45 over 30 frames finishes the mark once and turns its collider off. The
		// later slide back by 0.1 must not finish it again.
		Slide(mark.transform, new Vector3(0, 1.45f, 0), 30);
		Player.Step(2);
		Assert.Equal(1, finished);
		Assert.False(mark.markCollider.enabled);
		Slide(mark.transform, new Vector3(0, -0.1f, 0), 5);
		Assert.Equal(1, finished);
	}

	[Fact]
	public void The_scale_beam_tilts_by_where_the_weight_is_let_go_and_finishes_at_its_mark()
	{
		var view = LoadLevel4();
		var weight = view.scaleArmature.GetComponentInChildren<ScaleMarkControl>();
		Transform beam = weight.transform.parent;
		int finished = 0;
		weight.OnFinished += () => finished++;
		weight.StartWork();
		Player.Step();

		Slide(weight.transform, new Vector3(1.5f, 0, 0), 30);
		Player.Wait(0.6f);
		// After the 1.5 slide the beam reads half of 79.38, about 39.69 degrees. After 0.9 more it
		// must read 79.38 × (1 − 2.3/3), about 18.52, a value worked at 2.3 although the slides
		// sum to 2.4.
		Assert.Equal(79.38f * 0.5f, beam.localEulerAngles.z, 1);
		Assert.Equal(0, finished);

		Slide(weight.transform, new Vector3(0.9f, 0, 0), 30);
		Player.Wait(0.6f);
		Assert.Equal(79.38f * (1 - 2.3f / 3), beam.localEulerAngles.z, 1);
		Assert.Equal(1, finished);
		Assert.False(weight.markCollider.enabled);
	}

	[Fact]
	public void An_ending_line_with_an_interaction_waits_for_the_tap_on_its_object()
	{
		var story = LoadLevel4().finishStory;
		// GameObject.Find returns only active objects, so Null here means no active FinishTouch1
		// exists yet.
		Assert.Null(GameObject.Find("FinishTouch1"));
		story.StartStory();
		Player.Wait(3);
		Assert.False(Scene.bottomText.content.activeSelf);
		Assert.True(GameObject.Find("FinishTouch1") != null);

		// The tap on the interaction object moves the text on to "My tummy is full!" and removes
		// the object from the active scene.
		Player.Tap("FinishTouch1");
		Player.Wait(0.5f);
		Assert.Equal("My tummy is full!", Scene.bottomText.text.text);
		Assert.Null(GameObject.Find("FinishTouch1"));
	}

	[Fact]
	public void An_interaction_object_two_lines_use_moves_the_dialogue_on_at_each_tap()
	{
		Program.Start();
		SceneManager.LoadScene("Level4");
		Player.Step();
		var story = Level4.LevelPageManager.Instance.gameViewController.finishStory;
		// The scene is loaded with a single step so that storyData can be replaced by the
		// Level4FinishTouchedTwice asset before the story is started.
		story.storyData = Resources.Load<TextAsset>("Stories/Level4FinishTouchedTwice");
		Transform touch = Player.Find("FinishTouch1");
		Player.Step(2);
		Player.Tap(Scene.bottomText.skipButton);
		story.StartStory();

		for (int line = 0; line < 2; line++)
		{
			// The same object must become active again for the second line. Each tap moves the
			// dialogue on, ending on the closing line.
			Player.Until(() => touch.gameObject.activeSelf, "the interaction object");
			Player.Tap(touch);
		}
		Player.Wait(0.5f);
		Assert.Equal("Well done! You took great care of the baby.", Scene.bottomText.text.text);
	}

	[Fact]
	public void The_milk_popup_reports_only_a_finished_milk_and_gives_water_only_after_powder()
	{
		var view = LoadLevel4();
		Player.Tap(view.tools[0]);
		Player.Wait(1);
		var popup = Object.FindObjectOfType<MakeMilkPopupController>();
		// The spoon is offered and the thermos is not, since no powder has been added yet.
		Assert.True(popup.toolSpoon.gameObject.activeSelf);
		Assert.False(popup.toolThermos.gameObject.activeSelf);

		// Closing before the milk is finished leaves no popup after 1.5 s, and tool 0 stays
		// clickable.
		popup.Close();
		Player.Wait(1.5f);
		Assert.Null(Object.FindObjectOfType<MakeMilkPopupController>());
		Assert.True(view.tools[0].clickTool);
	}

	[Fact]
	public void The_potato_popup_hands_scraper_knife_and_stirrer_in_turn_then_the_spoon()
	{
		var view = LoadLevel4();
		Player.Tap(view.tools[1]);
		var popup = Object.FindObjectOfType<MakePotatoPopupController>();
		foreach (string tool in new[] { "Scraper", "Knife", "Stirrer" })
		{
			Player.Until(() => GameObject.Find(tool) != null, tool);
			Player.Wait(0.6f);
			// At each stage exactly one CollisionTriggerTool is in the popup's container, so the
			// tools come one at a time.
			Assert.Single(popup.container.GetComponentsInChildren<CollisionTriggerTool>());
			Player.DragTool(Player.Find(tool), Player.Find("PotatoArmature"));
		}
		// After the stirrer the spoon tool becomes active, and tool 1 is hidden.
		Player.Until(() => view.potatoSpoonTool.gameObject.activeSelf, "the spoon");
		Assert.False(view.tools[1].gameObject.activeSelf);
	}

	[Fact]
	public void Level4_opens_with_the_baby_getting_up_as_the_black_mask_fades()
	{
		Load("Level4");
		var view = Level4.LevelPageManager.Instance.gameViewController;
		Player.Wait(0.5f);
		// Half a second in, the mask is partly faded and the container is still turned.
		Assert.InRange(view.blackMask.color.a, 0.1f, 0.99f);
		Assert.NotEqual(0, view.container.eulerAngles.z);

		Player.Wait(3);
		Assert.Equal(0, view.blackMask.color.a, 3);
		// % 360 accepts any whole turn, because the engine's Transform sums z angles without
		// wrapping them. localScale is compared with Vector3's 1e-5 tolerance.
		Assert.Equal(0, view.container.eulerAngles.z % 360, 3);
		Assert.Equal(Vector3.one, view.container.localScale);
	}

	[Fact]
	public void Level5_clothes_before_the_bath_still_find_the_diaper_slot()
	{
		Load("Level5");
		var view = Level5.LevelPageManager.Instance.gameViewController;
		var clothes = view.tools[7].GetComponent<CollisionTriggerTool>();
		// No bath is done first. Only the hover is simulated, by setting currentCollider to
		// ClothesTarget's collider before OnTool8Hover.
		clothes.currentCollider = Player.Find("ClothesTarget").GetComponent<Collider2D>();

		view.OnTool8Hover(clothes);
		Player.Wait(1.5f);

		Assert.True(view.tools[7].Complete);
	}

	[Fact]
	public void RemoveCurrentCollider_calls_back_only_when_no_target_is_left()
	{
		Program.Start();
		var tool = new GameObject("Tool").AddComponent<CollisionTriggerTool>();
		Collider2D first = new GameObject("First").AddComponent<CircleCollider2D>(), second = new GameObject("Second").AddComponent<CircleCollider2D>();
		tool.targets.AddRange(new[] { first, second });
		int calls = 0;

		// With two targets, removing the first calls nothing and keeps its collider enabled.
		// Removing the second, with true as the extra argument, calls back once and disables it.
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
		// Skip is tapped twice, and OnStoryEnd must still fire exactly once.
		Player.Tap(Scene.bottomText.skipButton);
		Player.Tap(Scene.bottomText.skipButton);
		Player.Wait(0.6f);

		Assert.Equal(1, ends);
		Assert.False(Scene.bottomText.content.activeSelf);
		Assert.True(Shown(Scene.ui.bottomPlatesParent.GetChild(0)));
	}

	[Theory]
	[InlineData(9, null)]
	[InlineData(1, "UnlockAllContent")]
	[InlineData(1, "UnlockFullVersion")]
	[InlineData(1, "AllPresentGot")]
	public void A_completed_level_never_lowers_the_map_and_hands_presents_until_bought_or_all_taken(int mapLevel, string flag)
	{
		Load("Level5");
		UnlockManager.instance.SetMapLevel(mapLevel);
		if (flag != null) PlayerPrefs.SetInt(flag, 1);
		PlayerPrefs.SetInt("PresentIndex", 3);

		Level5.LevelPageManager.Instance.SetLevelComplete();
		Player.Wait(2.5f);

		// Completing Level5 raises the map level to at least 6. From 9 it stays 9, and from 1 it
		// becomes 6.
		Assert.Equal(System.Math.Max(mapLevel, 6), UnlockManager.instance.GetUnlockMapLevel());
		// The present popup opens only when none of the three flags is set.
		Assert.Equal(flag == null, Player.log.Contains("  popup opened: PresentPopup"));
		if (flag == null)
		{
			// The last of the four presents: the next completion goes straight to the map.
			Player.Wait(0.5f);
			Player.Tap("Take");
			// Reloading Level5 and completing it again must not open a second popup, so the count
			// over the whole log stays 1.
			SceneManager.LoadScene("Level5");
			Player.Step(2);
			Level5.LevelPageManager.Instance.SetLevelComplete();
			Player.Wait(2.5f);
			Assert.Equal(1, Player.log.Count(l => l == "  popup opened: PresentPopup"));
		}
		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void The_made_diaper_carries_the_popups_painting_and_fixed_copies_of_its_stickers()
	{
		var view = LoadLevel4();
		Player.DragTool(view.tools[2], Player.Find("DiaperTarget"));
		Player.Until(() => GameObject.Find("DoneButton") != null, "the diaper popup");
		Player.Wait(0.6f);
		var popup = Object.FindObjectOfType<MakeDiaperPopupController>();
		Transform sticker = Player.Find("Sticker1"), paint = popup.mainPaint.transform;
		Player.Drag(sticker.position, sticker.position + new Vector3(-1.5f, 0.5f, 0));
		Vector3 placed = sticker.localPosition;
		Player.Drag(paint.position - new Vector3(1, 0.5f, 0), paint.position + new Vector3(1, 0.5f, 0));
		var painting = popup.mainPaint.canvasMat.mainTexture;

		Player.Tap(popup.doneButton);
		Player.Until(() => view.tools[2].Complete, "the diaper");

		// Assert.Same requires the very texture object the popup painted on, not a copy. The three
		// stickers must keep the dragged local position on the second and carry neither Collider2D
		// nor SpriteDrag.
		Assert.Same(painting, view.diaper.GetComponentInChildren<RenderTexturePainter>().canvasMat.mainTexture);
		var stickers = view.diaper.Find("StickerContainer").GetComponentsInChildren<SpriteRenderer>();
		Assert.Equal(3, stickers.Length);
		Assert.Equal(placed, stickers[1].transform.localPosition);
		Assert.All(stickers, s => Assert.True(s.GetComponent<Collider2D>() == null && s.GetComponent<SpriteDrag>() == null));
	}

	[Fact]
	public void The_blood_cell_game_reports_done_when_every_cell_is_found_and_exit_at_its_button()
	{
		Load("Level3");
		FindBloodGame game = BasePopUp.Show<FindBloodGame>("FindBloodGame", Player.Find("GameView"));
		game.particle = Level3.LevelPageManager.Instance.quanpingsmallParticle;
		int done = 0, exits = 0;
		game.OnFindBloodGameDone += () => done++;
		game.OnFindBloodGameExit += () => exits++;
		game.StartGame();
		Player.Wait(0.5f);
		var cells = game.cellsParent.GetComponentsInChildren<UnityEngine.UI.Button>();

		// Tapping every cell but the first does not finish the game. After StopGame a tap on the
		// first is ignored, and only after StartGame again does it report done once.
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
		// While BlockLayer2 is shown, the skip tap leaves the story text visible. After Remove and
		// one step, the same tap hides it.
		Player.Tap(Scene.bottomText.skipButton);
		Assert.True(Scene.bottomText.content.activeSelf);

		BlockLayer.Remove();
		Player.Step();
		Player.Tap(Scene.bottomText.skipButton);
		Assert.False(Scene.bottomText.content.activeSelf);
	}
}
