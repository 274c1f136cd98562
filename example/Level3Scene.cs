/*
 * Builds the blood-test level and plays it through. Build lays out targets and armatures, puts six
 * tools on two plates, and makes every one of them zoom the view in when dragged and out when
 * dropped; only the first tool starts touchable. Two more tools stand apart from the plates. One
 * is a blood glass on the UI, aimed at the microscope. The other is a blood injector on its own
 * plate, aimed at a finish bag that starts hidden. A FindBloodGame prefab with five cell buttons
 * comes last. Play uses the plate tools in order, draws blood into the glass, takes it to the
 * microscope and taps every cell.
 */
using System.Linq;
using Bone2D;
using UnityEngine;
using UnityEngine.UI;
using Level3;
using static Scene;

// The blood test: pulse, stethoscope, bandage, wipe, blood bag, injection, then the blood draw and the cell game.
public static class Level3Scene
{
	public static void Build()
	{
		GameObject gameView = Common<LevelPageManager>(2);
		var view = gameView.Add<GameViewController>();
		view.useToolInOrder = true;
		view.container = Obj("Container", gameView.transform).transform;
		// The background is a child of the game view itself, not of the container.
		view.bg = Sprite("Bg", gameView.transform).transform;
		view.mainArmature = Arm("MainArmature", view.container);

		Collider2D pulseTarget = Target("PulseTarget", view.container, -2, 1);
		Armature pulse = Arm("PulseArmature", pulseTarget.transform, 0, 0, "0standby", "1beat", "2done");
		pulse.transform.localScale = Vector3.zero;
		// Only the first child of the BALL1 slot gets the collider and SpriteTouch; Play taps
		// BALL1 four times, 1.3 s apart.
		Slot(pulse.transform, "BALL1", 1).transform.GetChild(0).gameObject.Circle().gameObject.Add<SpriteTouch>();
		Collider2D heartTarget = Target("HeartTarget", view.container, 0, 1);
		Collider2D bandageTarget = Target("BandageTarget", view.container, 2, 1);
		Armature bandage = Arm("BandageArmature", bandageTarget.transform, 0, 0, "0standby", "1stick");
		bandage.transform.localScale = Vector3.zero;
		bandage.gameObject.Circle().gameObject.Add<SpriteTouch>();
		Collider2D wipeTarget = Target("WipeTarget", view.container, -2, -1);
		wipeTarget.gameObject.Add<SpriteRenderer>().color = Color.clear;
		Collider2D bagTarget = Target("BloodBagTarget", view.container, 0, -1);
		Arm("BloodBag", bagTarget.transform, 0, 0, "0", "1", "2hang", "3inject").transform.localScale = Vector3.zero;
		Collider2D injectionTarget = Target("InjectionTarget", view.container, 2, -1);
		// InjectionTouch sits 0.3 below the injection target, and its 0.3 circle starts disabled;
		// Play taps it once after dropping the injection tool.
		Obj("InjectionTouch", injectionTarget.transform, 0, -0.3f).Add<SpriteTouch>().gameObject.Circle(0.3f).enabled = false;

		// finishBlood is created inactive; Play waits up to 60 s for it to become active before
		// drawing blood.
		view.finishBlood = Obj("FinishBlood", view.container, 0, 2, false);
		// The FinishBloodBag circle is the blood injector's target.
		Collider2D finishBag = Obj("FinishBloodBag", view.finishBlood.transform).Circle();
		Collider2D microscope = Target("Microscope", view.container, -3, 0);

		Transform[] plates = ui.bottomPlatesParent.Cast<Transform>().ToArray();
		CollisionTriggerTool[] tools =
		{
			Tool(plates[0], "PulseTool", -200, view, "OnTool1Hover", pulseTarget),
			Tool(plates[0], "Stethoscope", 0, view, "OnTool2Hover", heartTarget),
			Tool(plates[0], "BandageTool", 200, view, "OnTool3Hover", bandageTarget),
			Tool(plates[1], "WipeTool", -200, view, "OnTool4Hover", wipeTarget),
			Tool(plates[1], "BloodBagTool", 0, view, "OnTool5Hover", bagTarget),
			Tool(plates[1], "InjectionTool", 200, view, "OnTool6Hover", injectionTarget),
		};
		Arm("StethoscopeArmature", tools[1].transform, 0, 0, "0standby", "1listen");
		tools[3].hoverSound = "wipe";
		foreach (CollisionTriggerTool tool in tools)
		{
			// All six plate tools share these zoom handlers.
			tool.drager.onBeginDrag.AddPersistentListener(view, "ZoomInBody");
			tool.drager.onEndDrag.AddPersistentListener(view, "ZoomOut");
			// Touch is enabled only for tools[0], the pulse tool.
			tool.GetComponent<UIToolCompleteCheck>().touchEnable = tool == tools[0];
		}

		// The glass is placed on the UI at 700 with touch off; Play waits until its touchEnable
		// turns true, which it reads as the blood being drawn.
		CollisionTriggerTool glass = Tool(ui.transform, "BloodGlass", 700, view, "OnToolHoverMicroscope", microscope);
		glass.GetComponent<UIToolCompleteCheck>().touchEnable = false;
		Obj("Blood", Obj("Target", glass.transform).transform);
		view.bloodGlassTool = (RectTransform)glass.transform;
		view.bloodInjectorPlate = Ui("BloodInjectorPlate", ui.transform, 500, 100, 150);
		CollisionTriggerTool injector = Tool(view.bloodInjectorPlate, "BloodInjector", 0, view, "OnToolHoverBloodBag", finishBag);
		injector.gameObject.Add<TouchTool>();
		// Range(0, 12) gives twelve animation names, draw0 to draw11.
		Arm("InjectorArmature", injector.transform, 0, 0, Enumerable.Range(0, 12).Select(i => "draw" + i).ToArray());

		GameObject game = Prefab("FindBloodGame", 0.01f);
		var findBlood = game.Add<FindBloodGame>();
		findBlood.container = Obj("Container", game.transform).transform;
		findBlood.cellsParent = Obj("Cells", findBlood.container).transform;
		for (int i = 0; i < 5; i++)
			Button("Cell" + i, findBlood.cellsParent, -200 + 100 * i, 100 * (i % 2));
		findBlood.exitButton = Button("Exit", findBlood.container, 300, 300);

		view.startStory = Story<LevelStartStory>("StartStory", gameView.transform, "Level3Start");
		view.finishStory = Story<LevelFinishStory>("FinishStory", gameView.transform, null);
	}

	public static void Play()
	{
		var view = LevelPageManager.Instance.gameViewController;
		var tools = view.tools;
		Player.ReadStory();

		Player.DragTool(Player.Tool(tools, 0), Player.Find("PulseTarget"));
		Player.Wait(0.5f);
		Player.TapEach(Player.Find("BALL1"), 4, 1.3f);
		Player.Until(() => tools[0].Complete, "the pulse");

		Player.Print("  (the stethoscope is dropped off the heart: it goes back to its plate)");
		// The stethoscope is first dropped on the microscope, the wrong target, and only then on
		// the heart.
		Player.DragTool(tools[1], Player.Find("Microscope"));
		Player.Wait(1);
		Player.DragTool(tools[1], Player.Find("HeartTarget"));
		Player.Until(() => tools[1].Complete, "the stethoscope");

		Player.DragTool(tools[2], Player.Find("BandageTarget"));
		Player.TapEach(Player.Find("BandageArmature"), 4, 0.8f);
		Player.Until(() => tools[2].Complete, "the bandage");

		Player.DragTool(Player.Tool(tools, 3), 2f, Player.Find("WipeTarget"));
		Player.Until(() => tools[3].Complete, "the wipe");
		Player.DragTool(tools[4], Player.Find("BloodBagTarget"));
		Player.Until(() => tools[4].Complete, "the blood bag");
		Player.DragTool(tools[5], Player.Find("InjectionTarget"));
		Player.TapEach(Player.Find("InjectionTouch"), 1, 0.5f);
		Player.Until(() => view.finishBlood.activeSelf, "the finish blood", 60);
		Player.Print("  finish blood shown");

		// The injector is found by name, not through view.tools. It is dropped on the bag and
		// tapped in two rounds of five, with two seconds between them.
		Player.DragTool(Player.Find("BloodInjector"), Player.Find("FinishBloodBag"));
		Player.Wait(1);
		Player.TapEach(Player.Find("BloodInjector"), 5, 1.2f);
		Player.Wait(2);
		Player.TapEach(Player.Find("BloodInjector"), 5, 1.2f);
		Player.Until(() => view.bloodGlassTool.GetComponent<UIToolCompleteCheck>().touchEnable, "the blood glass");
		Player.Print("  blood drawn into the glass");
		Player.DragTool(view.bloodGlassTool, Player.Find("Microscope"));
		// The game exists only once the glass reaches the microscope, so Play waits for an
		// instance of it before looking for its cells.
		Player.Until(() => Object.FindObjectOfType<FindBloodGame>() != null, "the blood-cell game");
		Player.Wait(1);
		// Every Button under cellsParent is tapped, in hierarchy order.
		foreach (Button cell in Object.FindObjectOfType<FindBloodGame>().cellsParent.GetComponentsInChildren<Button>())
			Player.Tap(cell);
		Player.Print("  every blood cell found");
	}
}
