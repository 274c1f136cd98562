/*
 * Builds the crying-baby level's scene objects and then plays it through as a child would. Build
 * creates the view, its armatures and drop targets, then puts eight tools on three bottom plates,
 * each tied to a hover handler on the view and to the collider or colliders it must reach. Play
 * reads the opening story and then uses the tools in plate order, waiting on each tool's Complete
 * flag before the next. The syringe is the only two-stage tool: it is filled at the bottle, then
 * used on a target that starts inactive.
 */
using System.Linq;
using Bone2D;
using UnityEngine;
using Level2;
using static Scene;

// The crying baby: pacifier, pulse, wipe, needle, drip, syringe, second wipe and bandage.
public static class Level2Scene
{
	public static void Build()
	{
		GameObject gameView = Common<LevelPageManager>(3, 3, 3);
		var view = gameView.Add<GameViewController>();
		// Tools must be used in turn, and Play's first drag checks this by trying the pulse tool
		// before the pacifier.
		view.useToolInOrder = true;
		view.container = Obj("Container", gameView.transform).transform;
		view.bg = Sprite("Bg", view.container).transform;
		view.mainArmature = Arm("MainArmature", view.container, 0, 0, "animation", "1standby2");
		Slot(view.mainArmature.transform, "blood", 1);

		view.babyCryContainer = Obj("BabyCry", view.container, 0, 1).transform;
		view.babyCryBg = Obj("BabyCryBg", view.babyCryContainer).transform;
		Sprite("CryBg", view.babyCryBg);
		view.babyCryArmature = Arm("BabyCryArmature", view.babyCryContainer, 0, 0, "1cry", "6cure_2");
		Slot nipple = Slot(view.babyCryArmature.transform, "nipple", 3);
		Collider2D nippleTarget = Target("NippleTarget", nipple.transform.GetChild(0), 0, 0);

		Collider2D pulseTarget = Target("PulseTarget", view.container, -2, 1);
		Armature pulse = Arm("PulseArmature", pulseTarget.transform, 0, 0, "1standby", "2pulse");
		// The pulse armature starts at zero scale; Play taps it only after the pulse tool has been
		// dropped and a second has passed.
		pulse.transform.localScale = Vector3.zero;
		// The circle collider and SpriteTouch make the armature tappable; Play taps it by the name
		// PulseArmature.
		pulse.gameObject.Circle().gameObject.Add<SpriteTouch>();
		Collider2D wipeTarget = Target("WipeTarget", view.container, 2, 1);
		// The wipe target gets a sprite renderer with a clear color, so it has a renderer but
		// draws nothing.
		wipeTarget.gameObject.Add<SpriteRenderer>().color = Color.clear;
		Collider2D needleTarget = Target("NeedleTarget", view.container, -2, -1);
		Arm("Infusion", needleTarget.transform, 0, 0, "2needle", "4animation").transform.localScale = Vector3.zero;
		Collider2D dripTarget = Target("DripTarget", view.container, -1, -2);
		Collider2D bottleTarget = Target("BottleTarget", view.container, 3, -1);
		// The inject target starts inactive and is kept on the view; Play takes
		// view.injectTarget.activeSelf as the sign that the syringe is full.
		Collider2D injectTarget = Target("InjectTarget", view.container, 1, -1, active: false);
		view.injectTarget = injectTarget.gameObject;
		Collider2D wipeTarget2 = Target("WipeTarget2", view.container, 2, -2);
		wipeTarget2.gameObject.Add<SpriteRenderer>().color = Color.clear;
		Collider2D bandageTarget = Target("BandageTarget", view.container, 0, -2);
		bandageTarget.gameObject.Add<SpriteRenderer>().color = Color.clear;
		view.clock = Arm("Clock", view.container, 6.35f, 3, "1standby", "2run", "3jitter");
		view.yaoping = Ui("YaoPing", ui.transform, 480, 0);

		Transform[] plates = ui.bottomPlatesParent.Cast<Transform>().ToArray();
		// Play reaches these tools as tools[0] to tools[7], in the same order as these calls.
		Tool(plates[0], "Pacifier", -200, view, "OnTool1Hover", nippleTarget);
		Tool(plates[0], "Pulse", 0, view, "OnTool2Hover", pulseTarget);
		Tool(plates[0], "Wipe", 200, view, "OnTool3Hover", wipeTarget).hoverSound = "wipe";
		Tool(plates[1], "Needle", -200, view, "OnTool4Hover", needleTarget);
		Tool(plates[1], "Drip", 0, view, "OnTool5Hover", dripTarget);
		// The syringe has two colliders: the bottle first, then the inject target.
		CollisionTriggerTool syringe = Tool(plates[1], "Syringe", 200, view, "OnTool6Hover", bottleTarget, injectTarget);
		syringe.gameObject.Add<TouchTool>();
		// Range(0, 11) gives eleven animation names, syringe0 to syringe10.
		Arm("SyringeArmature", syringe.transform, 0, 0, Enumerable.Range(0, 11).Select(i => "syringe" + i).ToArray());
		// Whenever the syringe is held, the begin and end drag events call ShowYaoPing and
		// HideYaoPing on the view.
		syringe.drager.onBeginDrag.AddPersistentListener(view, "ShowYaoPing");
		syringe.drager.onEndDrag.AddPersistentListener(view, "HideYaoPing");
		Tool(plates[2], "Wipe2", -200, view, "OnTool7Hover", wipeTarget2).hoverSound = "wipe";
		Tool(plates[2], "Bandage", 0, view, "OnTool8Hover", bandageTarget);
		// The checks are collected across all plates in plate order, and the true argument
		// includes inactive children; Skip(1) leaves touch on only the first one, the pacifier.
		foreach (UIToolCompleteCheck check in plates.SelectMany(p => p.GetComponentsInChildren<UIToolCompleteCheck>(true)).Skip(1))
			check.touchEnable = false;
		// Play later picks option 1 on bar 0 after the pacifier and on bar 1 after the bandage.
		WireBar(0, view, "OnChangeNipple", "OnNippleConfirmed");
		WireBar(1, view, "OnChangeWoundPlast", "OnWoundPlastConfirmed");

		view.startStory = Story<LevelStartStory>("StartStory", gameView.transform, "Level2Start");
		view.finishStory = Story<LevelFinishStory>("FinishStory", gameView.transform, null);
	}

	public static void Play()
	{
		var view = LevelPageManager.Instance.gameViewController;
		var tools = view.tools;
		Player.ReadStory();

		Player.Print("  (the pulse tool is tried before its turn: it stays on its plate)");
		Player.DragTool(Player.Tool(tools, 1), Player.Find("PulseTarget"));
		Player.DragTool(tools[0], Player.Find("NippleTarget"));
		Player.Choose(0, 1);
		Player.Until(() => tools[0].Complete, "the pacifier");

		Player.DragTool(tools[1], Player.Find("PulseTarget"));
		Player.Wait(1);
		Player.TapEach(Player.Find("PulseArmature"), 4, 0.2f);
		Player.Until(() => tools[1].Complete, "the pulse");

		// The wipe is held two seconds over its target, not the default 0.3.
		Player.DragTool(tools[2], 2f, Player.Find("WipeTarget"));
		Player.Until(() => tools[2].Complete, "the wipe");

		Player.DragTool(Player.Tool(tools, 3), Player.Find("NeedleTarget"));
		Player.Until(() => tools[3].Complete, "the needle");
		Player.DragTool(tools[4], Player.Find("DripTarget"));
		Player.Until(() => tools[4].Complete, "the drip");

		// To fill the syringe, it is dropped on the bottle and tapped five times 1.2 s apart. The
		// second stage starts only when the inject target is active, and the injection is given 60
		// s.
		Player.DragTool(tools[5], Player.Find("BottleTarget"));
		Player.Wait(2);
		Player.TapEach(tools[5].transform, 5, 1.2f);
		Player.Until(() => view.injectTarget.activeSelf, "the filled syringe");
		Player.Wait(1);
		Player.DragTool(tools[5], Player.Find("InjectTarget"));
		Player.Wait(1.2f);
		Player.TapEach(tools[5].transform, 5, 1.2f);
		Player.Until(() => tools[5].Complete, "the injection", 60);

		// Player.Tool waits for the third plate to come into place before the second wipe is
		// picked up.
		Player.DragTool(Player.Tool(tools, 6), 2f, Player.Find("WipeTarget2"));
		Player.Until(() => tools[6].Complete, "the second wipe");
		Player.DragTool(tools[7], Player.Find("BandageTarget"));
		Player.Choose(1, 1);
	}
}
