/*
 * Builds the bath level, whose tools may be used in any order, together with a diaper-folding
 * popup, and plays it through. The baby is a draggable object whose collider starts disabled; its
 * pick and drop events go to the view, and Play carries it right to the tub and back. The foam and
 * shower tools are special tool types that report through onDone instead of a hover handler. The
 * diaper is a click tool that opens the fold popup. Play unwraps the baby with four taps, then
 * uses the tools in list order and picks options on two second bars.
 */
using System.Linq;
using Bone2D;
using UnityEngine;
using Level5;
using static Scene;

// The bath: unwrap, bath (body wash, foam, rinse), wipe, nails, powder, folded diaper and clothes.
public static class Level5Scene
{
	/// <summary>
	/// These name the diaper parts; each one gets a touch slot and a folded partner slot in the
	/// fold popup.
	/// </summary>
	static readonly string[] _parts = { "Left", "Right", "Bottom" };

	public static void Build()
	{
		GameObject gameView = Common<LevelPageManager>(3, 3, 3);
		var view = gameView.Add<GameViewController>();
		view.useToolInOrder = false;
		view.container = Obj("Container", gameView.transform).transform;
		view.bg = Sprite("Bg", view.container).transform;
		// The tub is 4.71 to the right on the background: the first pick slides it under the baby.
		Collider2D tubTarget = Target("TubTarget", view.bg, 4.71f + 1.5f, -1.5f);
		view.waterParticle = Obj("Water", tubTarget.transform).Add<ParticleSystem>();

		GameObject baby = Obj("Baby", view.container, -1, 0.5f);
		// The 1.5 circle starts disabled; CarryBaby waits for it to be enabled before dragging.
		baby.Circle(1.5f).enabled = false;
		var drag = baby.Add<SpriteDrag>();
		drag.onPick.AddPersistentListener(view, "OnBabyPickEvent");
		drag.onDrop.AddPersistentListener(view, "OnBabyDropEvent");
		view.mainArmature = Arm("MainArmature", baby.transform, 0, 0, "1standby", "3standby_without_package", "6clean_water", "8standby_with_clothes", "9happy_with_clothes2");
		Transform arm = view.mainArmature.transform;
		// The armature gets its own tappable circle; Play taps MainArmature four times to unwrap
		// the baby.
		arm.gameObject.Circle(1.5f).gameObject.Add<SpriteTouch>();
		Slot(arm, "Package_up_1", 4);
		Slot(arm, "Package_down_1", 3);
		Slot(arm, "hair", 2).displayIndex = 1;
		Slot(arm, "diapers", 3);
		// Both dirt targets have a 0.3 radius and are the towel's two targets; Play holds the
		// towel 2.6 s over each.
		Collider2D[] dirt = { Target("Dirt1", Slot(arm, "dirt_1", 1).transform, -0.5f, 0.9f, 0.3f), Target("Dirt2", Slot(arm, "dirt_2", 1).transform, 0.5f, 0.9f, 0.3f) };
		Collider2D body = Target("BodyTarget", arm, 0, 0, 1);
		Transform hand = Obj("Hand", arm, 1.2f, 0.2f).transform;
		Collider2D nail = Target("NailTarget", hand, 0, 0, 0.3f);
		// The nail target also carries a HandleTarget; Play holds the clipper over it for 5.8 s.
		nail.gameObject.Add<HandleTarget>();
		Slot(hand, "nail", 5);
		Collider2D powderTarget = Target("PowderTarget", arm, 0, -0.6f);
		Collider2D clothesTarget = Target("ClothesTarget", arm, -0.3f, -0.3f);

		Transform[] plates = ui.bottomPlatesParent.Cast<Transform>().ToArray();
		CollisionTriggerTool bodyWash = Tool(plates[0], "BodyWash", -200, view, "OnTool1Hover", tubTarget);
		Armature bottle = Arm("BodyWashArmature", bodyWash.transform, 0, 0, "1standby_1", "2move_lip_1", "3use_1", "4after_use_1");
		Slot(bottle.transform, "Shower_gel_1", 3);
		Slot(bottle.transform, "lip_1", 3);
		// Foam and shower have no hover handler and call OnTool2Done and OnTool3Done through
		// onDone.
		Tool<FoamTool>(plates[0], "Foam", 0, view, null, body).onDone.AddPersistentListener(view, "OnTool2Done");
		Tool<FoamCleanTool>(plates[0], "Shower", 200, view, null, body).onDone.AddPersistentListener(view, "OnTool3Done");
		Tool(plates[1], "Towel", -200, view, "OnTool4Hover", dirt).hoverSound = "wipe";
		Tool(plates[1], "NailClipper", 0, view, "OnTool5Hover", nail);
		CollisionTriggerTool powder = Tool(plates[1], "Powder", 200, view, "OnTool6Hover", powderTarget);
		Slot(Arm("PowderArmature", powder.transform, 0, 0, "1standby_1", "2use_1", "4after_use_1").transform, "baby_powder_1", 3);
		// The diaper has no target; clicking it calls OnTool7Click.
		CollisionTriggerTool diaper = Tool(plates[2], "Diaper", -200, view, null);
		diaper.GetComponent<UIToolCompleteCheck>().clickTool = true;
		diaper.onClick.AddPersistentListener(view, "OnTool7Click");
		Tool(plates[2], "Clothes", 0, view, "OnTool8Hover", clothesTarget);
		WireBar(0, view, "OnChangeBodyWash", "OnBodyWashConfirmed");
		WireBar(1, view, "OnChangeBabyPowder", "OnBabyPowderConfirmed");

		view.startStory = Story<LevelStartStory>("StartStory", gameView.transform, "Level5Start");
		view.finishStory = Story<LevelFinishStory>("FinishStory", gameView.transform, "Level5Finish");
		// The pool armature becomes the finish story's mainArmature but is a child of the view's
		// container.
		view.finishStory.mainArmature = Arm("PoolArmature", view.container, 3, 1, "1open_door", "2peek", "3jump_in", "4splash", "5swim", "6wave");

		// The fold popup (UI units): each part a tappable slot with its folded partner "<part>_s", the finished diaper hidden.
		GameObject prefab = Prefab("FoldDiaperPopup");
		var fold = prefab.Add<FoldDiaperPopupController>();
		fold.container = Obj("Container", prefab.transform).transform;
		Transform content = Obj("Content", fold.container).transform;
		Transform diaperArm = Arm("DiaperArmature", content).transform;
		for (int i = 0; i < _parts.Length; i++)
		{
			// The touches stand at x -150, 0 and 150 for Left, Right and Bottom, each 120 in size;
			// Play taps them 0.3 s apart in hierarchy order.
			Ui("Touch", Slot(diaperArm, _parts[i], 0).transform, -150 + 150 * i, 0, 120, true).gameObject.Add<UITouchScale>();
			// In each partner slot, the first child of display 1 starts hidden.
			Slot(diaperArm, _parts[i] + "_s", 1).transform.GetChild(0).gameObject.SetActive(false);
		}
		SpriteRenderer done = Sprite("DiaperDone", content);
		done.transform.localScale = Vector3.one * 100;
		// The finished diaper is scaled by 100 and starts fully clear.
		done.color = Color.clear;
		// The hand tip starts inactive; Play waits for it before tapping the parts.
		fold.handClickTip = Ui("HandClickTip", fold.container, active: false);
	}

	static void CarryBaby(float dx)
	{
		// Drags the baby sideways by dx and holds it there 0.3 s before release. It first waits
		// until the baby's collider is enabled, then waits one second after the drop.
		Transform baby = Player.Find("Baby");
		Player.Until(() => baby.GetComponent<Collider2D>().enabled, "the baby to be carried");
		Player.Drag(baby.position, baby.position + new Vector3(dx, 0, 0), 0.3f);
		Player.Wait(1);
	}

	public static void Play()
	{
		var view = LevelPageManager.Instance.gameViewController;
		var tools = view.tools;
		Player.ReadStory();

		for (int i = 0; i < 4; i++)
		{
			Player.Wait(0.3f);
			Player.Tap(Player.Find("MainArmature"));
		}
		// 4.5 to the right carries the baby to the tub, and -4.5 after the rinse carries it back.
		CarryBaby(4.5f);

		Player.Print("  (the body wash is dropped beside the tub: it goes back to its plate)");
		// The body wash is first let go at a point away from the tub, then dropped on it after
		// half a second.
		Player.Drag(Player.Tool(tools, 0).transform.position, new Vector3(-3, 2, 0));
		Player.Wait(0.5f);
		Player.DragTool(tools[0], Player.Find("TubTarget"));
		Player.Choose(0, 1);
		Player.Until(() => tools[0].Complete, "the body wash", 60);

		Player.DragTool(tools[1], 1.8f, Player.Find("BodyTarget"));
		Player.Until(() => tools[1].Complete, "the foam");
		// The shower is held only 0.5 s; the baby is carried back before waiting for the rinse to
		// complete.
		Player.DragTool(tools[2], 0.5f, Player.Find("BodyTarget"));
		CarryBaby(-4.5f);
		Player.Until(() => tools[2].Complete, "the rinse");

		Player.DragTool(Player.Tool(tools, 3), 2.6f, Player.Find("Dirt1"), Player.Find("Dirt2"));
		Player.Until(() => tools[3].Complete, "the wipe");
		Player.DragTool(tools[4], 5.8f, Player.Find("NailTarget"));
		Player.Until(() => tools[4].Complete, "the nails");
		Player.DragTool(tools[5], Player.Find("PowderTarget"));
		Player.Choose(1, 1);
		Player.Until(() => tools[5].Complete, "the powder", 60);

		Player.Tap(Player.Tool(tools, 6));
		FoldDiaperPopupController fold = null;
		// fold is assigned inside the condition, so it holds the popup once Until returns.
		Player.Until(() => (fold = Object.FindObjectOfType<FoldDiaperPopupController>()) != null && fold.handClickTip.gameObject.activeSelf, "the fold popup");
		foreach (UITouchScale part in fold.GetComponentsInChildren<UITouchScale>())
		{
			Player.Wait(0.3f);
			Player.Tap(part);
		}
		Player.Until(() => tools[6].Complete, "the folded diaper");
		Player.DragTool(tools[7], Player.Find("ClothesTarget"));
		Player.Until(() => tools[7].Complete, "the clothes");
		Player.ReadStory();
	}
}
