/*
 * Builds the feeding and measuring level, whose tools may be used in any order, together with four
 * popups, and plays it through. Build lays out a baby armature with mouth, spoon-mouth and diaper
 * targets, a hidden potato bowl, a ruler whose mark slides up and a scale whose weight slides
 * sideways. Milk, potato and scale are click tools that call click handlers on the view. The
 * potato spoon is an extra hidden tool that the view keeps as potatoSpoonTool. The belt, milk,
 * potato and diaper popups each get a controller and their own tools, built by PopupTool and
 * UiTarget. Play buckles the belt, uses each tool, moves the ruler and scale marks with Slide, and
 * taps through the ending story.
 */
using System;
using System.Linq;
using UnityEngine;
using Level4;
using static Scene;

// Feeding and measuring: seat belt, milk, mashed potato, diaper, ruler and scale, then the ending story.
public static class Level4Scene
{
	public static void Build()
	{
		GameObject gameView = Common<LevelPageManager>(2);
		var view = gameView.Add<GameViewController>();
		// Tools are not forced into order here, so Play can use them as it likes.
		view.useToolInOrder = false;
		view.container = Obj("Container", gameView.transform).transform;
		view.bg = Sprite("Bg", view.container).transform;
		view.blackMask = Sprite("BlackMask", gameView.transform);
		Transform baby = Obj("Baby", view.container).transform;
		view.chair = Obj("Chair", baby).transform;
		foreach (string strap in new[] { "seat_belts_1", "seat_belts_2" })
			Sprite(strap, view.chair).transform.localScale = new Vector3(1, 0, 1);
		view.mainArmature = Arm("MainArmature", baby, 0, 0, "1standby", "2eat", "3happy", "4standby_stand", "7standby_with_dirty_diaper", "8throw_the_diaper");
		Transform body = view.mainArmature.transform;
		Collider2D mouth = Target("MouthTarget", body, 0, 1.5f);
		// The spoon-mouth target is in the same place as the mouth target but starts inactive. It
		// is the spoon's second target, and Play reaches it through the stored transform rather
		// than by name, so it is found whether or not it is active at the time.
		Collider2D spoonMouth = Target("PotatoSpoonMouthTarget", body, 0, 1.5f, active: false);
		view.potatoSpoonMouthTarget = spoonMouth.transform;
		Collider2D diaperTarget = Target("DiaperTarget", body, 0, -0.5f);
		// The diaper starts inactive, at the same offset as DiaperTarget, and holds the same base,
		// pattern, paint and sticker parts as the popup's diaper area.
		view.diaper = Obj("Diaper", body, 0, -0.5f, false).transform;
		Sprite("BaseDisplay", view.diaper);
		Sprite("Pattern", view.diaper);
		Obj("Paint", view.diaper).Add<RenderTexturePainter>();
		Obj("StickerContainer", view.diaper);

		view.potatoBowlArmature = Arm("PotatoBowl", view.container, -2, -1, "7eat_mashed_potatoes");
		// The bowl starts at zero scale.
		view.potatoBowlArmature.transform.localScale = Vector3.zero;
		Collider2D bowl = Target("PotatoSpoonBowlTarget", view.potatoBowlArmature.transform, 0, 0);

		Collider2D rulerTarget = Target("RulerTarget", view.container, 2.5f, 0);
		Transform ruler = Obj("Ruler", rulerTarget.transform, 0, -2).transform;
		// The ruler starts with zero height.
		ruler.localScale = new Vector3(1, 0, 1);
		GameObject mark = Obj("Mark", ruler);
		mark.Add<BoxCollider2D>().size = new Vector2(1, 0.3f);
		var rulerMark = mark.Add<RulerMarkControl>();
		(rulerMark.minPosY, rulerMark.maxPosY, rulerMark.finishPosY) = (0, 3.5f, 2.5f);

		view.scaleArmature = Arm("ScaleArmature", view.container, -2.5f - 7.68f, -1.5f, "1standby");
		// The weight starts at local x -1.5 on the beam, which is its minPosX.
		GameObject weight = Obj("Weight", Obj("Beam", view.scaleArmature.transform, 0, 0.5f).transform, -1.5f);
		weight.Add<BoxCollider2D>().size = Vector2.one * 0.4f;
		var scaleMark = weight.Add<ScaleMarkControl>();
		(scaleMark.minPosX, scaleMark.maxPosX, scaleMark.finishPosX) = (-1.5f, 1.5f, 0.8f);

		Transform[] plates = ui.bottomPlatesParent.Cast<Transform>().ToArray();
		CollisionTriggerTool milk = Tool(plates[0], "MilkBottle", -200, view, "OnTool1Hover", mouth);
		Arm("MilkArmature", milk.transform, 0, 0, "7nursing");
		// Potato and scale get no target collider; they are used by clicking.
		CollisionTriggerTool potato = Tool(plates[0], "Potato", 0, view, "OnTool2Hover");
		Tool(plates[0], "DiaperTool", 200, view, "OnTool3Hover", diaperTarget);
		Tool(plates[1], "Thermometer", -200, view, "OnTool4Hover", rulerTarget);
		CollisionTriggerTool scale = Tool(plates[1], "Scale", 0, view, "OnTool5Hover");
		// For each click tool, clickTool is set and its onClick calls the named handler on the
		// view. Play waits for tools[0].clickTool to turn false as the sign that the milk is
		// ready.
		foreach (var (tool, click) in new[] { (milk, "OnTool1Click"), (potato, "OnTool2Click"), (scale, "OnTool5Click") })
		{
			tool.GetComponent<UIToolCompleteCheck>().clickTool = true;
			tool.onClick.AddPersistentListener(view, click);
		}
		// The spoon sits at the potato's place with the same hover handler, aims at the bowl and
		// then the spoon mouth, and starts inactive; Play waits for it to become active.
		CollisionTriggerTool spoon = Tool(plates[0], "PotatoSpoon", 0, view, "OnTool2Hover", bowl, spoonMouth);
		Arm("SpoonArmature", spoon.transform, 0, 0, "2get_mashed_potatoes", "3eat_mashed_potatoes2");
		spoon.gameObject.SetActive(false);
		view.potatoSpoonTool = (RectTransform)spoon.transform;

		GameObject beltPopup = Prefab("ConnectBeltPopup");
		var belt = beltPopup.Add<ConnectBeltPopupController>();
		belt.container = Obj("Container", beltPopup.transform).transform;
		belt.socket = Ui("Socket", belt.container, 0, -100);
		// The buckle is tappable through UITouchScale; Play taps it as soon as it is shown.
		belt.buckle = Ui("Buckle", belt.container, -200, 100, 100, true).gameObject.Add<UITouchScale>();

		GameObject milkPopup = Prefab("MakeMilkPopup");
		var makeMilk = milkPopup.Add<MakeMilkPopupController>();
		makeMilk.container = Obj("Container", milkPopup.transform).transform;
		makeMilk.powerBottleArmatue = Arm("PowderArmature", makeMilk.container, -250, 0, "3dig_the_milk", "4standby");
		makeMilk.milkBottleArmatue = Arm("MilkBottleArmature", makeMilk.container, 0, 0, "2open", "3put_milk_powder", "4hold_water", "5put_lid_on", "6shaking");
		// The spoon aims at PowderTarget on the powder armature, and the thermos aims at
		// BottleTarget on the milk bottle armature; Play uses them in that order.
		makeMilk.toolSpoon = PopupTool(makeMilk, "Spoon", "OnSpoonHoverPowder", UiTarget("PowderTarget", makeMilk.powerBottleArmatue.transform), "3dig_the_milk", "4put_the_milk");
		makeMilk.toolThermos = PopupTool(makeMilk, "Thermos", "OnThermosHoverMilkBottle", UiTarget("BottleTarget", makeMilk.milkBottleArmatue.transform), "2hold_water");

		GameObject potatoPopup = Prefab("MakePotatoPopup");
		var makePotato = potatoPopup.Add<MakePotatoPopupController>();
		makePotato.container = Obj("Container", potatoPopup.transform).transform;
		makePotato.potatoArmature = Arm("PotatoArmature", makePotato.container, -150, 0, "2scraping_the_potato_skins", "3Cut_the_potatoes", "4dishes", "5stir");
		// The scraper, knife and stirrer all share this one 80-unit circle on the potato armature.
		Collider2D potatoTarget = makePotato.potatoArmature.gameObject.Circle(80);
		foreach (var (name, hover) in new[] { ("Scraper", "OnToolScarperHover"), ("Knife", "OnToolKnifeHover"), ("Stirrer", "OnToolAgotatorHover") })
			makePotato.tools.Add(PopupTool(makePotato, name, hover, potatoTarget));

		GameObject diaperPopup = Prefab("MakeDiaperPopup");
		var makeDiaper = diaperPopup.Add<MakeDiaperPopupController>();
		makeDiaper.container = Obj("Container", diaperPopup.transform).transform;
		// The diaper's sprites use world units, in front of the scene's colliders.
		Transform area = Obj("DiaperArea", makeDiaper.container).transform;
		area.localScale = Vector3.one * 100;
		area.localPosition = new Vector3(0, 0, -200);
		makeDiaper.baseDisplay = Sprite("BaseDisplay", area);
		makeDiaper.pattern = Sprite("Pattern", area);
		GameObject paint = Obj("MainPaint", area);
		// The paint collider is 3 by 2 before the area's scale; Play draws one diagonal stroke
		// across it.
		paint.Add<BoxCollider2D>().size = new Vector2(3, 2);
		makeDiaper.mainPaint = paint.Add<RenderTexturePainter>();
		makeDiaper.stickerContainer = Obj("StickerContainer", area).transform;
		for (int i = 0; i < 3; i++)
			Sprite("Sticker" + i, makeDiaper.stickerContainer, 2.5f, 1 - i).gameObject.Circle(0.4f).gameObject.Add<SpriteDrag>();
		makeDiaper.doneButton = Button("DoneButton", makeDiaper.container, 300, -200);

		view.startStory = Story<LevelStartStory>("StartStory", gameView.transform, "Level4Start");
		view.finishStory = Story<LevelFinishStory>("FinishStory", gameView.transform, "Level4Finish");
		Arm("FinishBaby", view.finishStory.transform, -1, 0, "1full", "2burp");
		Arm("FinishMom", view.finishStory.transform, 1, 0, "3hug", "4wave");
		for (int i = 1; i <= 2; i++)
			Obj("FinishTouch" + i, view.finishStory.transform, 2 * i - 3, 1).Circle().gameObject.Add<SpriteTouch>();
	}

	// A popup's drop point: a collider with the UI arrow that points at it.
	static Collider2D UiTarget(string name, Transform parent)
	{
		// The target object sits 100 above its parent, and its arrow 60 above that.
		GameObject go = Obj(name, parent, 0, 100);
		Ui("UIArrow", go.transform, 0, 60, 40);
		return go.Circle(50);
	}

	/// <summary>
	/// Places a popup tool at 300 in the popup's container, aimed at one target and hovering into
	/// the named handler on the popup. It adds an armature only when animation names are given and
	/// leaves the tool inactive.
	/// </summary>
	static RectTransform PopupTool(BasePopUp popup, string name, string hover, Collider2D target, params string[] anims)
	{
		CollisionTriggerTool tool = Tool(popup.container, name, 300, popup, hover, target);
		if (anims.Length > 0) Arm(name + "Armature", tool.transform, 0, 0, anims);
		tool.gameObject.SetActive(false);
		return (RectTransform)tool.transform;
	}

	/// <summary>
	/// Waits until an active object of that name exists, since GameObject.Find does not return
	/// inactive ones, then waits 0.6 s before returning it.
	/// </summary>
	static Transform Shown(string name)
	{
		Player.Until(() => GameObject.Find(name) != null, name);
		Player.Wait(0.6f);
		return Player.Find(name);
	}

	// Holds the thing and moves the finger a little each frame, watching it, until it is where it should be.
	static void Slide(Transform thing, Vector3 step, Func<bool> there)
	{
		Host.Press(thing.position);
		Player.Step();
		// The loop stops as soon as there() holds, or after 600 frames; if the limit is reached it
		// still releases without error, and the Until that follows in Play reports the failure.
		for (int i = 0; i < 600 && !there(); i++)
		{
			// Each step is added to the current pointer position, so the move builds up frame by
			// frame.
			Host.MoveTo(Input.mousePosition + step);
			Player.Step();
		}
		Player.Wait(0.2f);
		Host.Release();
		Player.Step(2);
	}

	public static void Play()
	{
		var view = LevelPageManager.Instance.gameViewController;
		var tools = view.tools;
		Player.ReadStory();
		// Tapping the buckle is the first step, once the belt popup shows it.
		Player.Tap(Shown("Buckle"));

		// Tapping the milk bottle opens the milk popup, whose spoon and thermos are then used in
		// turn.
		Player.Tap(Player.Tool(tools, 0));
		Player.DragTool(Shown("Spoon"), Player.Find("PowderTarget"));
		Player.DragTool(Shown("Thermos"), Player.Find("BottleTarget"));
		Player.Until(() => !tools[0].clickTool, "the milk");
		Player.Wait(0.5f);
		Player.DragTool(tools[0], Player.Find("MouthTarget"));
		Player.Until(() => tools[0].Complete, "the feeding", 60);

		Player.Tap(tools[1]);
		foreach (string tool in new[] { "Scraper", "Knife", "Stirrer" })
			Player.DragTool(Shown(tool), Player.Find("PotatoArmature"));
		Player.Until(() => view.potatoSpoonTool.gameObject.activeSelf, "the potato spoon");
		// The spoon is held 1.5 s over the bowl and then over the mouth target.
		Player.DragTool(view.potatoSpoonTool, 1.5f, Player.Find("PotatoSpoonBowlTarget"), view.potatoSpoonMouthTarget);
		Player.Until(() => tools[1].Complete, "the potato", 60);

		Player.DragTool(tools[2], Player.Find("DiaperTarget"));
		// Finding the done button waits for the diaper popup; a sticker is moved and one stroke is
		// painted before done is tapped.
		Transform done = Shown("DoneButton");
		Transform sticker = Player.Find("Sticker1");
		Player.Drag(sticker.position, sticker.position + new Vector3(-1.5f, 0.5f, 0));
		Player.Drag(Player.Find("MainPaint").position + new Vector3(-1, -0.5f, 0), Player.Find("MainPaint").position + new Vector3(1, 0.5f, 0));
		Player.Tap(done);
		Player.Until(() => tools[2].Complete, "the diaper");

		Player.DragTool(Player.Tool(tools, 3), Player.Find("RulerTarget"));
		var rulerMark = view.container.GetComponentInChildren<RulerMarkControl>();
		Player.Until(() => rulerMark.markCollider.enabled, "the ruler");
		Player.Print("  (the ruler mark is let go too low: it stays to be moved again)");
		// The first slide lets go between 1 and the finish of 2.5, so the mark stays to be moved
		// again, and the second slide brings it to the finish.
		Slide(rulerMark.transform, new Vector3(0, 0.03f, 0), () => rulerMark.transform.localPosition.y > 1);
		Slide(rulerMark.transform, new Vector3(0, 0.03f, 0), () => Math.Abs(rulerMark.transform.localPosition.y - rulerMark.finishPosY) < 0.05f);
		Player.Until(() => tools[3].Complete, "the ruler");

		Player.Tap(tools[4]);
		var scaleMark = view.scaleArmature.GetComponentInChildren<ScaleMarkControl>();
		Player.Until(() => scaleMark.markCollider.enabled, "the scale");
		Slide(scaleMark.transform, new Vector3(0.03f, 0, 0), () => Math.Abs(scaleMark.transform.localPosition.x - scaleMark.finishPosX) < 0.05f);
		Player.Until(() => tools[4].Complete, "the scale");

		// Each finish touch is tapped after the story lines before it have been read.
		foreach (string touch in new[] { "FinishTouch1", "FinishTouch2" })
		{
			Player.ReadStory();
			Player.Tap(Shown(touch));
		}
		Player.ReadStory();
	}
}
