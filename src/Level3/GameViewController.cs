/*
 * Runs a level's treatment scene. Dragging a tool onto a body target calls one of the hover
 * handlers. Each handler locks dragging, tweens the tool onto the target, runs armature animations
 * or a tap-count step, then calls SetToolDone. SetToolDone recounts finished tools in the list
 * gathered in Start, shows the next plate every third completion, unlocks the next tool in ordered
 * mode and shows the finish blood once every tool is done. OnTool5Hover stores the target armature
 * in _bloodBagArmature and OnTool6Hover drives it, so tool 5's handler must run before tool 6's.
 * The zoom methods kill running tweens on the container and background before retargeting them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Level3
{
	/// <summary>
	/// Hover handlers are public so tool triggers can call them with the CollisionTriggerTool whose
	/// currentCollider is the target being treated.
	/// </summary>
	public class GameViewController : BaseView
    {
		[Header("是否按顺序使用工具")]
		public bool useToolInOrder;
		[Space]
		public Transform container;
		public Transform bg;
		[Space]
		public LevelStartStory startStory;
		public LevelFinishStory finishStory;
		public GameObject finishBlood;
		[Space]
		public Bone2D.Armature mainArmature;
		SpriteRenderer _swapTarget;

		[Space]
		public List<UIToolCompleteCheck> tools = new List<UIToolCompleteCheck>();

		/// <summary>
		/// Set by OnTool5Hover from the target's armature and reused by OnTool6Hover; it stays null
		/// until tool 5 has been applied.
		/// </summary>
		Bone2D.Armature _bloodBagArmature;
		/// <summary>
		/// Receives the blood in OnToolHoverBloodBag: it slides 600 left, its Target/Blood child
		/// grows, then it becomes touchable once the injector has gone back.
		/// </summary>
		public RectTransform bloodGlassTool;
		public RectTransform bloodInjectorPlate;

		/// <summary>
		/// Plays the start story; when it ends, the caller's callback runs first and then
		/// ShowMainArmature.
		/// </summary>
		public void ShowStory(Action callBack)
		{
			AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0);
			startStory.StartStory();
			startStory.OnStoryEnd += () =>
			{
				callBack.Invoke();
				ShowMainArmature();
			};
		}

		void Start ()
		{
			// Walks the direct children of the bottom plates parent and adds their tools in
			// hierarchy order, which is the order that ordered mode follows.
			foreach (Transform t in LevelPageManager.Instance.uiController.bottomPlatesParent)
			{
				foreach (UIToolCompleteCheck tool in t.GetComponentsInChildren<UIToolCompleteCheck>())
				{
					tools.Add(tool);
				}
			}
		}

		protected override void PreLoadComplete()
		{
			base.PreLoadComplete();
		}

		public void ZoomInBody ()
		{
			// Killing first stops an earlier zoom tween on the container from fighting the new
			// scale and move; the background is left alone here.
			container.DOKill();
			container.DOScale(1.3f, 0.4f).SetEase(Ease.OutQuart);
			container.DOLocalMove(new Vector3(-0.31f,2.64f,0f), 0.4f).SetEase(Ease.OutQuart);
		}

		public void ZoomInHead ()
		{
			container.DOKill();
			bg.DOKill();
			float time = 0.8f;
			Ease ease = Ease.OutQuad;

			container.DOScale(1.4f, time).SetEase(ease);
			container.DOLocalMove(new Vector3(0.2f,-3.2f,0f), time).SetEase(ease);

			// The background zooms less than the container (1.27 against 1.4) with the same time
			// and ease.
			bg.DOScale(1.27f, time).SetEase(ease);
			bg.DOLocalMove(new Vector3(0.1f,-0.7f,0f), time).SetEase(ease);
		}

		public void ZoomOut ()
		{
			container.DOKill();
			bg.DOKill();
			float time = 0.6f;
			Ease ease = Ease.InOutQuad;

			container.DOScale(1f, time).SetEase(ease);
			container.DOLocalMove(Vector3.zero, time).SetEase(ease);

			bg.DOScale(1f, time).SetEase(ease);
			bg.DOLocalMove(Vector3.zero, time).SetEase(ease);
		}

		void ShowMainArmature ()
		{
		}

		#region tool show
		/// <summary>
		/// Sets the named sorting layer on every SpriteRenderer under p, p included.
		/// </summary>
		void SetSortingLayer (Transform p, string layerName)
		{
			foreach (SpriteRenderer r in p.GetComponentsInChildren<SpriteRenderer>())
			{
				r.sortingLayerName = layerName;
			}
		}

		/// <summary>
		/// The tool flies onto the target and disappears, then the player taps the target's BALL1
		/// slot four times. Each of the first three taps plays animation 1 and then loops back to
		/// 0. The fourth tap plays animation 2, sparkles, and sends the tool home 1 s later, where
		/// SetToolDone runs.
		/// </summary>
		public void OnTool1Hover (CollisionTriggerTool tool)
		{
			Transform currentTarget = tool.currentCollider.transform;
			currentTarget.Find("Arrow").gameObject.SetActive(false);
			tool.SetDragEnable(false);
			// The block layer covers input during the 0.7 s fly-in and is removed once the tap
			// listener is attached.
			BlockLayer.Show("BlockLayer2");

			// vOffset runs from the tool's trigger point to the target, so a relative move by it
			// puts the trigger point on the target; the cast to Vector2 drops z.
			Vector3 vOffset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
			Vector3 currentTargetPos = currentTarget.position;

			Messenger.DispatchEvent ("event_show_progress_indicator", tool.name);
			tool
				.transform.DOMove((Vector2)vOffset, 0.7f).SetRelative()
				.OnComplete(() =>
				{
					tool.transform.localScale = Vector3.zero;

					// touchCount is captured by the listener, so it carries across taps for this
					// use of the tool.
					int touchCount = 0;
					var arm = currentTarget.GetComponentInChildren<Bone2D.Armature>();
					var touch = arm.transform.Find("slots/BALL1").GetComponentInChildren<SpriteTouch>();
					arm.transform.localScale = Vector3.one;
					// The hand tip is shown from the zero-duration tween's OnComplete rather than
					// inline.
					arm.transform.DOScale(Vector3.one, 0f)
						.OnComplete(() => {
							LevelPageManager.Instance.uiController.ShowHandClickTip(touch.transform.position);
						});

					BlockLayer.Remove();

					touch.onClick.AddListener(() => {
						// touch is disabled while an animation plays, so taps in that time are
						// ignored until animation 1's callback turns it back on.
						if (!touch.enabled)
						{
							return;
						}
						AudioManager.Instance.PlaySoundEffect("pulse");


						LevelPageManager.Instance.uiController.HideHandClickTip();
						touch.enabled = false;
						touchCount += 1;
						// Progress rises in quarters: taps 1 to 4 send 0.25, 0.5, 0.75 and 1.
						float p = touchCount / 4f;
						Debug.Log(p);
						Messenger.DispatchEvent ("event_set_progress_indicator_progress", tool.name, p);
						if (touchCount >= 4)
						{
							arm.PlayAnimationByIndex(2, () => {
								LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTargetPos;
								LevelPageManager.Instance.quanpingsmallParticle.Play ();
								AudioManager.Instance.PlaySoundEffect ("UI/shiny");

								tool.SetDragEnable(true);
								tool.drager.backEffect = UGUIDrag.DragBackEffect.TweenScale;
								StartCoroutine(DelayCallBack(1f, () => {
									tool.drager.BackPosition();
									SetToolDone(tool.gameObject);
								}));
								tool.RemoveCurrentCollider(() => {}, true);
							});
						}
						else
						{
							arm.PlayAnimationByIndex(1, () => {
								arm.PlayAnimationByIndex(0, 0.2f);
								touch.enabled = true;
							});
						}
					});
				});
		}

		/// <summary>
		/// There is no tap step: after the fly-in the tool's own armature plays animation 1 and the
		/// tool is sent back 1 s later. The block layer stays up until its return tween ends, which
		/// also marks it done.
		/// </summary>
		public void OnTool2Hover (CollisionTriggerTool tool)
		{
			Transform currentTarget = tool.currentCollider.transform;
			Vector3 currentTargetPos = currentTarget.position;
			tool.SetDragEnable(false);
			currentTarget.Find("Arrow").gameObject.SetActive(false);
			Bone2D.Armature arm = tool.GetComponentInChildren<Bone2D.Armature>();
			BlockLayer.Show("BlockLayer2");

			Vector3 vOffset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
			tool.transform.DOMove((Vector2)vOffset, 0.7f).SetRelative().OnComplete(() => {
				AudioManager.Instance.PlaySoundEffect ("heart_beat");
				AudioManager.Instance.PlaySoundEffect("heart_beat", 1f, 1.8f);
				arm.PlayAnimationByIndex(1, () => {
					LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTargetPos;
					LevelPageManager.Instance.quanpingsmallParticle.Play ();
					AudioManager.Instance.PlaySoundEffect ("UI/shiny");

					tool.SetDragEnable(true);
					tool.drager.OnTweenOverAction += (obj) =>
					{
						BlockLayer.Remove();
						SetToolDone(tool.gameObject);
					};
					StartCoroutine(DelayCallBack(1f, () => {
						tool.drager.BackPosition();
					}));
				});
			});
		}

		/// <summary>
		/// The tool doubles in size while flying in and is then hidden. The target armature is
		/// shown at 1.1 scale, and its SpriteTouch takes four taps; touch comes back 0.1 s after
		/// each of the first three.
		/// </summary>
		public void OnTool3Hover(CollisionTriggerTool tool)
		{
			Transform currentTarget = tool.currentCollider.transform;
			currentTarget.Find("Arrow").gameObject.SetActive(false);
			tool.SetDragEnable(false);
			BlockLayer.Show("BlockLayer2");

			Vector3 vOffset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
			Vector3 currentTargetPos = currentTarget.position;
			tool.transform.DOScale (Vector3.one * 2f, 0.5f);
			tool
				.transform.DOMove((Vector2)vOffset, 0.7f).SetRelative()
				.OnComplete(() =>
					{
						tool.transform.localScale = Vector3.zero;
						Bone2D.Armature arm = currentTarget.GetComponentInChildren<Bone2D.Armature>();
						arm.transform.localScale = Vector3.one * 1.1f;
						var touch = arm.GetComponent<SpriteTouch>();
						BlockLayer.Remove();

						int touchCount = 0;
						touch.onClick.AddListener(() => {
							if (!touch.enabled)
							{
								return;
							}
							touchCount += 1;
							touch.enabled = false;
							LevelPageManager.Instance.uiController.HideHandClickTip();
							AudioManager.Instance.PlaySoundEffect ("bandage");

							Messenger.DispatchEvent ("event_set_progress_indicator_progress", tool.name, touchCount / 4f);
							// After the fourth tap, touch is never re-enabled, so the count cannot
							// go past 4.
							if (touchCount == 4)
							{
									arm.PlayAnimationByIndex(1, () => {
										LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTargetPos;
										LevelPageManager.Instance.quanpingsmallParticle.Play ();
										AudioManager.Instance.PlaySoundEffect ("UI/shiny");
										SetToolDone(tool.gameObject);
										});
							}
							else
							{
								StartCoroutine(DelayCallBack(0.1f, () =>
			                        {
									touch.enabled = true;
				                        }));
							}
						});
						// The tip and progress indicator show only after the listener is attached,
						// at the position the target had when the hover began.
						LevelPageManager.Instance.uiController.ShowHandClickTip(currentTargetPos);
						Messenger.DispatchEvent ("event_show_progress_indicator", tool.name);
					});
		}

		/// <summary>
		/// Each call raises the target's alpha by 0.01 and reports that alpha as progress. Starting
		/// from 0, roughly 98 calls reach the 0.98 threshold. There alpha snaps to 1, and the tool
		/// is sent back and marked done when its return tween ends.
		/// </summary>
		public void OnTool4Hover (CollisionTriggerTool tool)
		{
			Transform currentTarget = tool.currentCollider.transform;
			currentTarget.Find("Arrow").gameObject.SetActive(false);
			SpriteRenderer target = currentTarget.GetComponent<SpriteRenderer>();
			Color color = target.color;
			color.a += 0.01f;
			float p = color.a / 1f;
			Messenger.DispatchEvent ("event_set_progress_indicator_progress", tool.name, p);

			_swapTarget = target;

			// At 0.98 or more, alpha is forced to 1 so the sprite ends fully opaque.
			if (color.a >= 0.98f)
			{
				color.a = 1f;
				tool.RemoveCurrentCollider(() => {
					tool.drager.BackPosition();
					tool.drager.OnTweenOverAction += (obj) =>
		          {
						tool.StopSounds();
						SetToolDone(tool.gameObject);
		          };
				}, false);
				LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
				LevelPageManager.Instance.quanpingsmallParticle.Play ();
				AudioManager.Instance.PlaySoundEffect ("UI/shiny");
			}

			// Color is a struct, so the edited copy must be written back on every call, the
			// snapped value of 1 included.
			target.color = color;
		}

		/// <summary>
		/// The tool turns to -75 degrees, shrinks to half size and flies to the target offset by
		/// (0.25, 0.63). It then hides, and the target's armature plays animation 2; the end of
		/// that animation marks the tool done.
		/// </summary>
		public void OnTool5Hover (CollisionTriggerTool tool)
		{
			Transform currentTarget = tool.currentCollider.transform;
			currentTarget.Find("Arrow").gameObject.SetActive(false);
			_bloodBagArmature = currentTarget.GetComponentInChildren<Bone2D.Armature>();
			tool.SetDragEnable(false);
			BlockLayer.Show("BlockLayer2");

			Vector3 vOffset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;

			tool.transform.DORotate(new Vector3(0, 0, -75), 0.7f);
			tool.transform.DOScale(Vector3.one * 0.5f, 0.7f);
			tool
				.transform.DOMove((Vector2)vOffset + new Vector2(0.25f, 0.63f), 0.7f).SetRelative()
				.OnComplete(() =>
					{
						tool.transform.localScale = Vector3.zero;
						AudioManager.Instance.PlaySoundEffect ("inject");
						_bloodBagArmature.PlayAnimationByIndex(2, () =>
						{
							SetToolDone(tool.gameObject);
						});
						_bloodBagArmature.transform.localScale = Vector3.one;
						BlockLayer.Remove();
						LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
						LevelPageManager.Instance.quanpingsmallParticle.Play();
						AudioManager.Instance.PlaySoundEffect("UI/shiny");
				});
		}

		/// <summary>
		/// Reuses the armature saved by tool 5. Animation 3 is started and frozen at speed 0, and a
		/// tap on the target resumes it. 1.5 s after the animation ends the armature is hidden, and
		/// 1 s later the tool is marked done.
		/// </summary>
		public void OnTool6Hover (CollisionTriggerTool tool)
		{
			Transform currentTarget = tool.currentCollider.transform;
			currentTarget.Find("Arrow").gameObject.SetActive(false);
			tool.SetDragEnable(false);
			BlockLayer.Show("BlockLayer2");

			Vector3 vOffset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
			AudioManager.Instance.PlaySoundEffect ("bandage");
			tool.transform.DOMove((Vector2)vOffset, 0.7f).SetRelative().OnComplete(() => {
				BlockLayer.Remove();

				Messenger.DispatchEvent ("event_show_progress_indicator", tool.name);
				tool.transform.localScale = Vector3.zero;

				SpriteTouch touch = currentTarget.GetComponentInChildren<SpriteTouch>();
				// Enabling the collider only now makes the target tappable only after the tool has
				// arrived.
				touch.GetComponent<Collider2D>().enabled = true;

				_bloodBagArmature.PlayAnimationByIndex(3);
				_bloodBagArmature.animator.speed = 0;
				touch.onClick.AddListener(() => {
					AudioManager.Instance.PlaySoundEffect ("inject");

					LevelPageManager.Instance.uiController.HideHandClickTip();
					Messenger.DispatchEvent ("event_animation_progress", 0f, 1f, 2f);
					_bloodBagArmature.animator.speed = 1;
					_bloodBagArmature.PlayAnimationByIndex(3, () => {
						StartCoroutine(DelayCallBack(1.5f, () => {
							_bloodBagArmature.gameObject.SetActive(false);
							LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
							LevelPageManager.Instance.quanpingsmallParticle.Play();
							AudioManager.Instance.PlaySoundEffect("UI/shiny");
							StartCoroutine(DelayCallBack(1f, () => {
								SetToolDone(tool.gameObject);
							}));
						}));
					});
					// All listeners are removed inside the first tap, so later taps do nothing.
					touch.onClick.RemoveAllListeners();
				});
				LevelPageManager.Instance.uiController.ShowHandClickTip(touch.transform.position);
				
			});
		}

		/// <summary>
		/// Opens FindBloodGame stretched to fill this view (zero offsets match the parent rect) and
		/// hands it the shared particle. On done or on exit it shrinks and is destroyed; only done
		/// also calls OnGameDone.
		/// </summary>
		void ShowBloodTestGame()
		{
			AudioManager.Instance.PlaySoundEffect("Vo/75");
			FindBloodGame findBloodGame = BasePopUp.Show<FindBloodGame>("FindBloodGame", transform);
			RectTransform rt = findBloodGame.GetComponent<RectTransform>();
			rt.offsetMin = Vector2.zero;
			rt.offsetMax = Vector2.zero;
			findBloodGame.particle = LevelPageManager.Instance.quanpingsmallParticle;
			findBloodGame.OnFindBloodGameDone += () =>
			{
				findBloodGame.transform.DOScale(Vector3.zero, 0.7f).SetEase(Ease.InBack)
				.OnComplete(() =>
				{
					OnGameDone();
					GameObject.Destroy(findBloodGame.gameObject);
				})
					.SetDelay(0.5f);
				// StopGame runs at once; the shrink begins 0.5 s later.
				findBloodGame.StopGame();
			};

			findBloodGame.OnFindBloodGameExit += () =>
			{
				findBloodGame.transform.DOScale(Vector3.zero, 0.7f).SetEase(Ease.InBack)
					.OnComplete(() =>
						{
							GameObject.Destroy(findBloodGame.gameObject);
						});
			};
			findBloodGame.StartGame();
		}

		/// <summary>
		/// An injector step driven by TouchTool taps, with animIndex counting the taps. On taps 1
		/// to 4 the animation plays and touch returns. When tap 5's animation ends, the tool lifts,
		/// bloodGlassTool slides 600 left and the tool moves above the glass. After tap 11, the
		/// tool returns, the glass unlocks and the plate slides 768 right.
		/// </summary>
		public void OnToolHoverBloodBag (CollisionTriggerTool tool)
		{
			tool.SetDragEnable(false);

			RectTransform rtTool = tool.GetComponent<RectTransform>();

			var arm = tool.GetComponentInChildren<Bone2D.Armature>();

			// animIndex is captured by the listener and its callbacks, so it lasts between taps.
			int animIndex = 0;

			Vector3 vOffset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
			TouchTool touchTool = tool.GetComponent<TouchTool>();
			touchTool.OnTouchDown.AddListener(() =>
			{
				LevelPageManager.Instance.uiController.HideHandClickTip();

				touchTool.SetTouchEnable(false);

				animIndex += 1;
				// Tap 5's callback sets animIndex to 6, so the next tap advances it to 7. Taps
				// give 7, 8, 9, 10, 11, and each grows the blood by 0.2, so Target/Blood gains 1.0
				// in scale overall.
				if (animIndex > 5)
				{
					bloodGlassTool.Find("Target/Blood").DOScale(Vector2.one * 0.2f, 0.7f).SetRelative();
					AudioManager.Instance.PlaySoundEffect("drop", 1f, 0.3f);
				}
				AudioManager.Instance.PlaySoundEffect("inject");
				arm.PlayAnimationByIndex(animIndex, () =>
				{
					if (animIndex == 5)
					{
						animIndex = 6;
						// The tool is lifted 60 and moved to last sibling so it draws in front of
						// the glass.
						rtTool.DOAnchorPosY(60f, 0.7f).SetRelative().OnComplete(() =>
	                    {
							rtTool.SetAsLastSibling();
                                });
						bloodGlassTool.DOAnchorPosX(-600, 0.7f).SetRelative().OnComplete(() =>
						{
							tool.transform.DOMove(bloodGlassTool.transform.position + new Vector3(0,1.8f,0), 0.5f).SetEase(Ease.InOutQuad)
								.OnComplete(() =>
								{
									touchTool.SetTouchEnable(true);
                                 	LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.position);
								});
						});
					}
					else if (animIndex > 5)
					{
						if (animIndex == 11)
						{
							rtTool.DOAnchorPosY(60f, 0.5f).SetRelative().OnComplete(
								() =>
								{
									tool.drager.BackPosition();
									tool.drager.OnTweenOverAction += (obj) =>
									{
										// The glass becomes touchable only after the injector has
										// finished returning.
										bloodGlassTool.GetComponent<UIToolCompleteCheck>().SetTouchEnable(true);

										bloodInjectorPlate.DOAnchorPosX(768, 0.6f).SetRelative();

										LevelPageManager.Instance.uiController.ShowHandTip(bloodGlassTool.transform.position,
																						  bloodGlassTool.transform.position + new Vector3(0.5f,3.5f,0f), 3f);
									};
									LevelPageManager.Instance.quanpingsmallParticle.transform.position = bloodGlassTool.position;
									LevelPageManager.Instance.quanpingsmallParticle.Play();
									AudioManager.Instance.PlaySoundEffect("UI/shiny");
								});
						}
						else
						{
							touchTool.SetTouchEnable(true);
						}
					}
					else
					{
						touchTool.SetTouchEnable(true);
					}
				}, 0f);
			});
			// The tool turns to 145 degrees while flying in. After landing it goes behind its
			// siblings and drops 60 before touch is enabled.
			tool.transform.DORotate(new Vector3(0, 0, 145), 0.5f);
			tool.transform.DOMove((Vector2)vOffset, 0.5f).SetRelative().OnComplete(() =>
                {
					rtTool.SetAsFirstSibling();
					rtTool.DOAnchorPosY(-60f, 0.7f).SetRelative().OnComplete(() => 
					{
						touchTool.SetTouchEnable(true);
						LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.position);
		      		});
				}
			);
			tool.RemoveCurrentCollider(() => {}, true);
		}

		/// <summary>
		/// The microscope flies in rotated and at 0.7 scale, opens the blood-test popup and is sent
		/// back 0.5 s later. This path never calls SetToolDone; the popup's done event completes
		/// the level.
		/// </summary>
		public void OnToolHoverMicroscope(CollisionTriggerTool tool)
		{
			tool.SetDragEnable(false);
			BlockLayer.Show("BlockLayer2");

			Vector3 vOffset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;

			tool.transform.DORotate(new Vector3 (-58, -40, -20), 0.7f);
			tool.transform.DOScale (Vector3.one * 0.7f, 0.7f);
			tool
				.transform.DOMove((Vector2)vOffset, 0.7f).SetRelative()
				.OnComplete(() =>
					{
						BlockLayer.Remove();
						ShowBloodTestGame();

						StartCoroutine(DelayCallBack(0.5f, () =>
						       {
									tool.SetDragEnable(true);
									tool.drager.BackPosition();
						}));
	});
		}

		/// <summary>
		/// Disables the tool's drag and raycasts. After 0.2 s it sends OnComplete to the tool's
		/// components, restores raycasts and recounts which tools report Complete.
		/// </summary>
		void SetToolDone (GameObject t)
		{
			LevelPageManager.Instance.PlayRandomSoundImmediately();
			var toolTrigger = t.GetComponent<CollisionTriggerTool>();
			if (toolTrigger)
			{
				toolTrigger.SetDragEnable(false);
			}

			var img = t.GetComponent<Image>();
			if (img)
			{
				img.raycastTarget = false;
			}

			StartCoroutine(DelayCallBack(0.2f, () => {
				t.SendMessage("OnComplete");
				if (img)
				{
					img.raycastTarget = true;
				}
				int completeCount = 0;
				foreach (UIToolCompleteCheck tool in tools)
				{
					if (tool.Complete)
					{
						completeCount += 1;
					}
				}

				// Every third completion shows the next plate: counts 3, 6 and 9 pass, and so does
				// a count of 0.
				if (completeCount % 3 == 0)
				{
					LevelPageManager.Instance.uiController.ShowNextPlate();
				}

				// With seven tools, the seventh completion starts the finish. Otherwise ordered
				// mode enables the tool whose index equals the count, e.g. index 2 after two
				// completions. That is the next unfinished tool only when tools finish in list
				// order.
				if (tools.Count == completeCount)
				{
					StartCoroutine(StartFinishStory());
				}
				else if (useToolInOrder)
				{
					UIToolCompleteCheck nextTool = tools[completeCount];
					nextTool.SetTouchEnable(true);
				}
			}));
		}

		/// <summary>
		/// Waits 0.8 s, then shows the finish blood.
		/// </summary>
		IEnumerator StartFinishStory ()
		{
			yield return new WaitForSeconds(0.8f);
			finishBlood.gameObject.SetActive(true);
		}

		/// <summary>
		/// Called from the blood-test popup's done handler to mark the level complete.
		/// </summary>
		public void OnGameDone()
		{
			LevelPageManager.Instance.SetLevelComplete();
		}
		#endregion
    }
}
