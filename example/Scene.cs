/*
 * Builds in code the objects a level scene needs, under the names the scripts later look up. Small
 * helpers make plain objects, UI images, sprites, colliders, drop targets, armatures, slots,
 * buttons with persistent calls, drag tools, registered prefabs and stories. Common creates the
 * parts every level shares and stores the GameUIController and BottomText in static fields. Common
 * therefore has to run before WireBar and Story, which read those fields. Positions are always
 * local to the parent given, and an object built inactive stays inactive until code activates it.
 */
using System.Collections.Generic;
using Bone2D;
using UnityEngine;
using UnityEngine.UI;

// What Unity's scene files would hold: objects under the names the scripts look up, their fields and
// persistent event calls. Art is a blank placeholder sprite.
public static class Scene
{
	/// <summary>
	/// Set by Common; WireBar reads its secondBars, so it is null until Common has run.
	/// </summary>
	public static GameUIController ui;
	/// <summary>
	/// Set by Common and handed to every story that Story builds.
	/// </summary>
	public static BottomText bottomText;

	/// <summary>
	/// Extension shorthand so a component can be added straight off the object that Obj returns.
	/// </summary>
	public static T Add<T>(this GameObject go) where T : Component => go.AddComponent<T>();

	public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, bool active = true)
	{
		var go = new GameObject(name);
		// worldPositionStays false makes x and y local to the parent; a null parent puts the
		// object at the scene root.
		go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, 0);
		go.SetActive(active);
		return go;
	}

	public static RectTransform Ui(string name, Transform parent, float x = 0, float y = 0, float size = 100, bool raycast = false, bool active = true)
	{
		// Every UI element carries an Image so it can show art and, with raycast true, receive
		// pointer input; size gives a square sizeDelta.
		var go = new GameObject(name, typeof(RectTransform), typeof(Image));
		var rt = (RectTransform)go.transform;
		rt.SetParent(parent, false);
		rt.anchoredPosition = new Vector2(x, y);
		rt.sizeDelta = new Vector2(size, size);
		// raycast defaults to false, so decorative images leave clicks to whatever lies behind
		// them.
		go.GetComponent<Image>().raycastTarget = raycast;
		go.SetActive(active);
		return rt;
	}

	/// <summary>
	/// Loads by name from a Resources folder; returns null when no sprite of that name is there.
	/// </summary>
	public static Sprite Art(string name) => Resources.Load<Sprite>(name);

	public static SpriteRenderer Sprite(string name, Transform parent, float x = 0, float y = 0, bool active = true)
	{
		SpriteRenderer r = Obj(name, parent, x, y, active).Add<SpriteRenderer>();
		// The object's name doubles as the art name, so a slot display named "Eye_1" shows the
		// sprite "Eye_1".
		r.sprite = Art(name);
		return r;
	}

	public static CircleCollider2D Circle(this GameObject go, float radius = 0.5f)
	{
		var circle = go.Add<CircleCollider2D>();
		circle.radius = radius;
		return circle;
	}

	// A drop target: a collider with the arrow that points at it.
	public static Collider2D Target(string name, Transform parent, float x, float y, float radius = 0.5f, bool active = true)
	{
		GameObject go = Obj(name, parent, x, y, active);
		// The arrow is a child 0.6 units above the target's centre, so it moves and hides together
		// with the target.
		Sprite("Arrow", go.transform, 0, 0.6f);
		// Returns the collider rather than the object, because tools take colliders as their
		// targets.
		return go.Circle(radius);
	}

	public static Armature Arm(string name, Transform parent, float x = 0, float y = 0, params string[] anims)
	{
		GameObject go = Obj(name, parent, x, y);
		// The Animator is added first, so it already exists when the Armature component is added.
		go.Add<Animator>();
		var arm = go.Add<Armature>();
		arm.anims.AddRange(anims);
		return arm;
	}

	// A slot under "slots/": one child display each, the first shown.
	public static Slot Slot(Transform arm, string name, int displays)
	{
		// Reuses an existing "slots" child, so every slot of one armature shares a single
		// container; the first call creates it.
		Transform slots = arm.Find("slots") ?? Obj("slots", arm).transform;
		GameObject go = Obj(name, slots);
		// With displays 3 the children are name_0, name_1 and name_2, and only name_0 starts
		// active.
		for (int i = 0; i < displays; i++)
			Sprite(name + "_" + i, go.transform, active: i == 0);
		return go.Add<Slot>();
	}

	public static Button Button(string name, Transform parent, float x, float y, Object target = null, string method = null, object argument = null)
	{
		// Buttons are 80-unit squares with raycast on so they receive clicks.
		var button = Ui(name, parent, x, y, 80, true).gameObject.Add<Button>();
		if (method != null)
		{
			// A null argument selects the no-argument overload, so a button can never pass null as
			// its argument; a null method adds no call at all.
			if (argument == null) button.onClick.AddPersistentListener(target, method);
			else button.onClick.AddPersistentListener(target, method, argument);
		}
		return button;
	}

	// A plate tool: dragged by its image, its trigger point at its tip, reporting to the view's handlers.
	public static T Tool<T>(Transform plate, string name, float x, Object view, string hover, params Collider2D[] targets) where T : CollisionTriggerTool
	{
		RectTransform rt = Ui(name, plate, x, 0, 100, true);
		rt.gameObject.Add<UIToolCompleteCheck>();
		// A hidden 30-unit "Done" mark at the tool's top right, (30, 30) from its centre.
		Ui("Done", rt, 30, 30, 30, active: false);
		var drag = rt.gameObject.Add<UGUIDrag>();
		// TriggerPos sits 50 units up, at the tool's tip; CollisionTriggerTool tests its targets
		// against this point, not against the tool's centre.
		drag.triggerPos = Obj("TriggerPos", rt, 0, 50).transform;
		var tool = rt.gameObject.Add<T>();
		tool.drager = drag;
		// The colliders this tool can act on, in order; RemoveCurrentCollider shrinks this list as
		// targets are finished.
		tool.targets.AddRange(targets);
		// A null hover leaves onHover without a persistent call.
		if (hover != null) tool.onHover.AddPersistentListener(view, hover);
		return tool;
	}

	public static CollisionTriggerTool Tool(Transform plate, string name, float x, Object view, string hover, params Collider2D[] targets) =>
		Tool<CollisionTriggerTool>(plate, name, x, view, hover, targets);

	public static GameObject Prefab(string name, float scale = 1)
	{
		var go = new GameObject(name, typeof(RectTransform));
		// The object is created in the scene, scaled, and handed to Host.RegisterPrefab under its
		// own name.
		go.transform.localScale = Vector3.one * scale;
		Host.RegisterPrefab(name, go);
		return go;
	}

	// The second bar's options pass themselves to the view (their sibling index picks the display).
	public static void WireBar(int index, Object view, string change, string confirm)
	{
		// true includes inactive buttons, which matters because Common builds every bar inactive.
		foreach (Button button in ui.secondBars[index].GetComponentsInChildren<Button>(true))
			if (button.name == "Confirm") button.onClick.AddPersistentListener(view, confirm);
			else button.onClick.AddPersistentListener(view, change, button.gameObject);
	}

	public static T Story<T>(string name, Transform parent, string data) where T : LevelStoryBase
	{
		var story = Obj(name, parent).Add<T>();
		story.bottomText = bottomText;
		// A null data leaves storyData null, which ReadData treats as a story with no lines;
		// otherwise the TextAsset at Stories/<data> is loaded.
		story.storyData = data == null ? null : Resources.Load<TextAsset>("Stories/" + data);
		// ReadData keys these by sprite name, and each line's role has to match one of those keys.
		story.headIcons.AddRange(new[] { Art("Mom"), Art("Baby") });
		return story;
	}

	// What every level's scene holds: camera, particles, input, the Canvas with its plates, hands, progress
	// indicator and bottom text, the present popup, and the page manager; returns the empty "GameView".
	public static GameObject Common<TPage>(int plates, params int[] secondBarOptions) where TPage : GamePageManager
	{
		Obj("Main Camera", null, 0, 0).Add<Camera>();
		// The three particle systems are looked up later by these exact names.
		foreach (string particle in new[] { "leveldone", "tooldone_fullscreen", "tool_small" })
			Obj(particle).Add<ParticleSystem>();
		Obj("SpriteLayerInputManager").Add<SpriteLayerInputManager>();

		var canvas = new GameObject("Canvas", typeof(RectTransform));
		// A scale of 0.01 makes 100 UI units span one world unit.
		canvas.transform.localScale = Vector3.one * 0.01f;
		ui = canvas.Add<GameUIController>();
		ui.bottomPlatesParent = Obj("BottomPlates", canvas.transform, 0, -400).transform;
		// Each plate is a 700-unit square at plateHideY (-300 by default) under BottomPlates,
		// which sits at y -400; GameUIController slides the plates up one at a time by index.
		for (int i = 0; i < plates; i++)
			Ui("Plate" + i, ui.bottomPlatesParent, 0, ui.plateHideY, 700);
		// secondBarOptions[i] is the option count of bar i: {3} gives one bar with Option0,
		// Option1 and Option2 at x -200, -100 and 0, and Confirm at 250.
		for (int i = 0; i < secondBarOptions.Length; i++)
		{
			RectTransform bar = Ui("SecondBar" + i, canvas.transform, 0, -250, 600, active: false);
			for (int j = 0; j < secondBarOptions[i]; j++)
				Ui("Icon", Button("Option" + j, bar, -200 + 100 * j, 0).transform).GetComponent<Image>().sprite = Art("Option" + j);
			Button("Confirm", bar, 250, 0);
			ui.secondBars.Add(bar.gameObject);
		}
		// The hand hints and the progress indicator start hidden; GameUIController shows them on
		// request.
		ui.handClickTip = Ui("HandClickTip", canvas.transform, active: false);
		ui.handTip = Ui("HandTip", canvas.transform, active: false);
		ui.progressIndicator = Ui("ProgressIndicator", canvas.transform, 0, 350, active: false).gameObject;
		ui.progressFill = Ui("Fill", ui.progressIndicator.transform).GetComponent<Image>();

		bottomText = Obj("BottomText", canvas.transform).Add<BottomText>();
		// Content starts hidden, with raycast on so taps on it bubble up to BottomText's click
		// handler. The head icon sits at x -400, and ShowText mirrors it to the other side.
		bottomText.content = Ui("Content", bottomText.transform, 0, 430, 150, true, false).gameObject;
		bottomText.headIcon = Ui("HeadIcon", bottomText.content.transform, -400).GetComponent<Image>();
		bottomText.text = Obj("Text", bottomText.content.transform).Add<Text>();
		bottomText.nextTip = Ui("NextTip", bottomText.content.transform, 400, active: false).gameObject;
		// Skip sits under the Canvas rather than under Content, so hiding the text does not hide
		// it.
		bottomText.skipButton = Button("Skip", canvas.transform, 600, 430);

		GameObject present = Prefab("PresentPopup");
		var popup = present.Add<PresentPopupController>();
		popup.container = Obj("Container", present.transform).transform;
		popup.presentImage = Ui("Present", popup.container).GetComponent<Image>();
		popup.takeButton = Button("Take", popup.container, 0, -150);
		// Four present sprites, Present1 to Present4; PresentPopupController picks one by its
		// saved index.
		for (int i = 1; i <= 4; i++)
			popup.presents.Add(Art("Present" + i));

		// The level's own page manager type, with the praise voice lines it chooses from at
		// random.
		Obj("LevelPageManager").Add<TPage>().praiseSounds.AddRange(new[] { "Vo/good", "Vo/great", "Vo/wonderful" });
		// An empty object that the level's own builder fills with its view.
		return Obj("GameView");
	}
}
