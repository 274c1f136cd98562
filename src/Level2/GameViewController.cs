/*
 * Runs a level in which tools dragged from bottom UI plates are applied to targets in the scene.
 * Each OnToolNHover handler plays its own tween and animation sequence and then reports completion
 * through SetToolDone. Start gathers every UIToolCompleteCheck under the bottom plate containers
 * into tools. SetToolDone counts the completed entries in that list to decide when to show the
 * next plate, unlock the next tool or start the finish story. Fields pass state between handlers:
 * the nipple slot, the infusion armature and the woundplast renderer are set by one tool's hover
 * and used by later calls. Most handlers show a block layer while the tool tweens onto its target
 * and remove it when the tween ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Level2
{
    public class GameViewController : BaseView
    {
        /// <summary>
        /// When set, SetToolDone enables touch on tools[doneNum] after each completion, so tools
        /// unlock one at a time in list order.
        /// </summary>
        [Header("是否按顺序使用工具")]
        public bool useToolInOrder;
        [Space] public Transform container;
        public Transform bg;
        [Space]
        public Transform babyCryContainer;
        public Transform babyCryBg;
        public Bone2D.Armature babyCryArmature;
        [Space]
        public LevelStartStory startStory;
        public LevelFinishStory finishStory;
        [Space]
        public Bone2D.Armature mainArmature;
        /// <summary>
        /// Set in OnTool1Hover from the hovered collider's parent Slot. OnChangeNipple and
        /// OnNippleConfirmed use it without a null check, so they must run after tool 1 has
        /// hovered.
        /// </summary>
        private Bone2D.Slot _nippleSlot;
        private SpriteRenderer _swapTarget;
        /// <summary>
        /// ShowYaoPing and HideYaoPing slide this along X. OnTool6Hover sets it to null after the
        /// fifth tap of its first branch, and from then on both methods return early.
        /// </summary>
        public RectTransform yaoping;
        /// <summary>
        /// Found by OnTool4Hover. OnTool5Hover and OnTool6Hover use it without a null check, so
        /// tool 4 must be applied before tools 5 and 6.
        /// </summary>
        private Bone2D.Armature _infusionArmature;
        /// <summary>
        /// OnTool6Hover compares the hovered collider's name with this object's name to choose its
        /// injection branch. The other branch activates this object once its five taps finish.
        /// </summary>
        public GameObject injectTarget;
        /// <summary>
        /// Used only at the end of tool 6's injection: it slides in to local X 0, plays 2run and
        /// then 3jitter, and slides back out to local X 6.35.
        /// </summary>
        public Bone2D.Armature clock;
        /// <summary>
        /// Set by OnTool8Hover. OnChangeWoundPlast checks it for null, but OnWoundPlastConfirmed
        /// reads its transform directly.
        /// </summary>
        private SpriteRenderer _woundplast;
        [Space]
        public List<UIToolCompleteCheck> tools = new List<UIToolCompleteCheck>();
        /// <summary>
        /// Stops the looping baby_cry music that StartGame starts, so it does not keep playing
        /// after the view is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            AudioManager.Instance.StopMusicByPath("baby_cry");
        }

        private void Awake()
        {
        }

        /// <summary>
        /// Starts the opening story and registers a story-end handler that runs callBack and then
        /// StartGame. callBack is invoked without a null check, so callers must pass one.
        /// </summary>
        public void ShowStory(Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            startStory.StartStory();
            startStory.OnStoryEnd += () =>
            {
                callBack.Invoke();
                StartGame();
            };
        }

        // Start is called before the first frame update
        void Start()
        {
            // Walks each direct child of the UI controller's bottom plates parent and appends
            // every UIToolCompleteCheck found beneath it. Calling this more than once would add
            // duplicates to the count in SetToolDone.
            foreach (Transform uiPlateContainer in LevelPageManager.Instance.uiController.bottomPlatesParent)
            {
                foreach (UIToolCompleteCheck toolCompleteCheck in uiPlateContainer.GetComponentsInChildren<UIToolCompleteCheck>())
                {
                    tools.Add(toolCompleteCheck);
                }
            }
        }

        public void StartGame()
        {
            // Starts the crying loop. OnChangeNipple and OnDestroy stop it by the same path.
            AudioManager.Instance.PlayMusic("baby_cry", 1f, true, false);
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }

        /// <summary>
        /// Scale and move run together over 0.4 s with the same ease. No callback is offered,
        /// unlike the other zoom methods.
        /// </summary>
        public void ZoomInBody()
        {
            container.DOScale(1.5f, 0.4f).SetEase(Ease.InOutSine);
            container.DOLocalMove(new Vector3(-0.31f, 2.64f, 0), 0.4f).SetEase(Ease.InOutSine);
        }

        /// <summary>
        /// The callback is attached only to the move tween. Both tweens last 0.4 s, so it fires
        /// when the zoom as a whole has finished.
        /// </summary>
        public void ZoomInHead(Action callBack = null)
        {
            container.DOScale(1.8f, 0.4f).SetEase(Ease.InOutSine);
            container.DOLocalMove(new Vector3(-0.5f, -2.6f, 0), 0.4f).SetEase(Ease.InOutSine).OnComplete(() =>
            {
                if (callBack != null)
                    callBack();
            });
        }

        /// <summary>
        /// Returns the container to scale 1 and local origin, the state the two zoom-in methods
        /// start from.
        /// </summary>
        public void ZoomOut(Action callBack = null)
        {
            container.DOScale(1f, 0.4f).SetEase(Ease.InOutSine);
            container.DOLocalMove(Vector3.zero, 0.4f).SetEase(Ease.InOutSine).OnComplete(() =>
            {
                if (callBack != null)
                    callBack();
            });
        }

        private void ShowMainArmature()
        {
        }

        /// <summary>
        /// Places the tool on the nipple target and opens the second bar for picking a replacement.
        /// Completion is deferred to OnNippleConfirmed, so this handler never calls SetToolDone.
        /// </summary>
        public void OnTool1Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            _nippleSlot = currentTarget.GetComponentInParent<Bone2D.Slot>();

            BlockLayer.Show("BlockLayer2");
            // Offset from the tool's trigger point to the collider. Moving by it relatively lands
            // the trigger point on the collider: a collider at (2, 1) and a trigger point at (0.5,
            // 0.5) give a move of (1.5, 0.5). The Vector2 cast drops z, so depth is unchanged.
            Vector3 offset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            tool.transform.DOScale(Vector3.one * 1.5f, 0.5f);
            tool.transform.DOMove((Vector2)offset, 0.7f).SetRelative().OnComplete(() =>
            {
                // Scaling to zero hides the tool in place. One second later drag is re-enabled and
                // the tool is sent back to its start.
                tool.transform.localScale = Vector3.zero;
                StartCoroutine(DelayCallBack(1f, () =>
                {
                    tool.SetDragEnable(true);
                    tool.drager.BackPosition();
                }));
                // Pairs with the BlockLayer.Show call made before the tween, so input is blocked
                // only while the tool travels.
                BlockLayer.Remove(0);
                LevelPageManager.Instance.uiController.ShowSecondBar();
                AudioManager.Instance.PlaySoundEffect("Vo/36");
            });
        }

        /// <summary>
        /// Silences the crying and plays the calmed animation, then picks the slot display whose
        /// index matches go's index in its parent. The option buttons must therefore be ordered
        /// like the slot's displays.
        /// </summary>
        public void OnChangeNipple(GameObject go)
        {
            AudioManager.Instance.StopMusicByPath("baby_cry");
            babyCryArmature.PlayAnimation("6cure_2");
            int displayIndex = go.GetIndexInParent();
            _nippleSlot.displayIndex = displayIndex;
        }

        /// <summary>
        /// Plays the particle and shiny sound at the chosen nipple, then after 1 s zooms and
        /// rotates the crying-baby view over 2 s while its background moves and scales over 1 s.
        /// </summary>
        public void OnNippleConfirmed()
        {
            LevelPageManager.Instance.quanpingsmallParticle.transform.position = _nippleSlot.transform.position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            StartCoroutine(DelayCallBack(1f, () =>
            {
                babyCryContainer.DOScale(new Vector3(2, 2, 1), 2);
                babyCryContainer.DOLocalRotate(new Vector3(0, 0, -37.8f), 2, RotateMode.Fast);
                babyCryContainer.DOLocalMove(new Vector3(0.8f, 9.1f, 0), 2);
                babyCryBg.DOLocalMove(new Vector3(-1.24f, 2.85f, -1), 1);
                babyCryBg.DOScale(new Vector3(1.8f, 1.8f, 1), 1).OnComplete(() =>
                {
                    // Runs when the 1 s background scale ends, while the 2 s container tweens are
                    // still going. The baby armature and background sprite fade to clear over 0.5
                    // s, and tools[0] is marked done at that moment.
                    DOTween.To(() => babyCryArmature.color, c => babyCryArmature.color = c, Color.clear, 0.5f);
                    SpriteRenderer bgSpr = babyCryBg.GetComponentInChildren<SpriteRenderer>();
                    DOTween.To(() => bgSpr.color, c => bgSpr.color = c, Color.clear, 0.5f);
                    SetToolDone(tools[0].gameObject);
                });
            }));
        }

        /// <summary>
        /// Same placement as tool 1, lifted 0.2 higher. On arrival the target's armature becomes a
        /// tap target that needs four taps.
        /// </summary>
        public void OnTool2Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);

            BlockLayer.Show("BlockLayer2");
            Vector3 offset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            tool.transform.DOScale(Vector3.one * 1.5f, 0.5f);
            tool.transform.DOMove((Vector2)offset + new Vector2(0f, 0.2f), 0.7f).SetRelative().OnComplete(() =>
            {
                tool.transform.localScale = Vector3.zero;
                Bone2D.Armature arm = currentTarget.GetComponentInChildren<Bone2D.Armature>();
                arm.transform.localScale = Vector3.one * 0.7f;
                SpriteTouch touch = arm.GetComponent<SpriteTouch>();
                BlockLayer.Remove(0);
                // The counter is captured per call, so each hover gets its own four-tap sequence.
                int touchCount = 0;
                touch.onClick.AddListener(() =>
                {
                    LevelPageManager.Instance.uiController.HideHandClickTip();
                    // Taps that arrive while touch is disabled between taps are ignored, though
                    // the hand tip is still hidden.
                    if (!touch.enabled)
                        return;

                    touchCount++;
                    touch.enabled = false;
                    AudioManager.Instance.PlaySoundEffect("pulse");

                    // Progress is taps over four: 1 tap gives 0.25, 2 gives 0.5, and 4 gives 1.
                    Messenger.DispatchEvent("event_set_progress_indicator_progress", tool.name, touchCount / 4f);
                    if (touchCount == 4)
                    {
                        // On the fourth tap the armature's animation index 1 plays. Then the main
                        // armature plays "animation" and the blood slot fades from clear to white
                        // over 2 s before the idle pose, particle and completion.
                        arm.PlayAnimationByIndex(1, () =>
                        {
                            mainArmature.PlayAnimation("animation", 0.1f);
                            var slot = mainArmature.transform.Find("slots/blood").GetComponent<Bone2D.Slot>();
                            slot.displayIndex = 0;
                            var spriteRender = slot.GetComponentInChildren<SpriteRenderer>();
                            spriteRender.color = Color.clear;
                            DOTween.To(() => spriteRender.color, c => spriteRender.color = c, Color.white, 2).OnComplete(() =>
                            {
                                mainArmature.PlayAnimation("1standby2", 0.1f);
                                LevelPageManager.Instance.quanpingsmallParticle.transform.position = slot.transform.position;
                                LevelPageManager.Instance.quanpingsmallParticle.Play();
                                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                                SetToolDone(tool.gameObject);
                            });
                        }, 0);
                    }
                    else
                    {
                        // Re-enabling touch after 0.1 s spaces out the taps so one press cannot
                        // count twice.
                        StartCoroutine(DelayCallBack(0.1f, () => { touch.enabled = true; }));
                    }
                });
                // Shows the hand tip at the tap target and opens the progress indicator that the
                // dispatches above update.
                LevelPageManager.Instance.uiController.ShowHandClickTip(touch.transform.position);
                Messenger.DispatchEvent<string>("event_show_progress_indicator", tool.name);
            });
        }

        /// <summary>
        /// Fades the target in a little on each call: every call adds 0.01 to the sprite's alpha
        /// and reports that alpha as progress. Starting from 0, roughly 98 calls reach the
        /// threshold.
        /// </summary>
        public void OnTool3Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            SpriteRenderer swapTarget = currentTarget.GetComponent<SpriteRenderer>();
            Color color = swapTarget.color;
            color.a += 0.01f;
            float progress = color.a / 1f;
            Messenger.DispatchEvent("event_set_progress_indicator_progress", tool.name, progress);
            _swapTarget = swapTarget;

            // Near the top the alpha snaps to 1. The collider is removed, and its callback sends
            // the tool home. Once the return tween ends, sounds stop and the tool is marked done.
            if (color.a >= 0.98f)
            {
                color.a = 1;
                tool.RemoveCurrentCollider(() =>
                {
                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (obj) =>
                    {
                        tool.StopSounds();
                        SetToolDone(tool.gameObject);
                    };
                }, false);
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
            }

            // Written back on every call, including the final snap to 1.
            swapTarget.color = color;
        }

        /// <summary>
        /// Records the target's infusion armature for tools 5 and 6. The tool tilts to -27 degrees,
        /// shrinks to 0.7 and lands with an extra (-0.38, 0.63) offset from the trigger point.
        /// </summary>
        public void OnTool4Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            _infusionArmature = currentTarget.GetComponentInChildren<Bone2D.Armature>();
            tool.SetDragEnable(false);

            BlockLayer.Show("BlockLayer2");
            Vector3 offset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            tool.transform.DORotate(new Vector3(0, 0, -27f), 0.7f);
            tool.transform.DOScale(Vector3.one * 0.7f, 0.7f);
            tool.transform.DOMove((Vector2)offset + new Vector2(-0.38f, 0.63f), 0.7f).SetRelative().OnComplete(() =>
            {
                tool.transform.localScale = Vector3.zero;
                // Completion is tied to the end of the 2needle animation, not to the tween.
                _infusionArmature.PlayAnimation("2needle", () => { SetToolDone(tool.gameObject); }, 0);
                _infusionArmature.transform.localScale = Vector3.one;
                BlockLayer.Remove(0);
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
            });
        }

        /// <summary>
        /// Sets the 4animation state on the infusion armature and freezes it with animator speed 0.
        /// OnTool6Hover resets the speed to 1 at the end of the injection, so the animation resumes
        /// then.
        /// </summary>
        public void OnTool5Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);

            BlockLayer.Show("BlockLayer2");
            Vector3 offset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            tool.transform.DOMove((Vector2)offset, 0.7f).SetRelative().OnComplete(() =>
            {
                BlockLayer.Remove(0);
                AudioManager.Instance.PlaySoundEffect("place");

                tool.transform.localScale = Vector3.zero;
                _infusionArmature.PlayAnimation("4animation");
                _infusionArmature.animator.speed = 0;
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                // The 0.5 s delay lets the particle and sound start before completion triggers the
                // next plate or tool.
                StartCoroutine(DelayCallBack(0.5f, () => { SetToolDone(tool.gameObject); }));
            });
        }

        /// <summary>
        /// Handles two stages with the same tool. The first stage is tapped five times and then
        /// reveals injectTarget. Dragging onto injectTarget calls this again and takes the
        /// injection branch for five more taps.
        /// </summary>
        public void OnTool6Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            // Captured at hover time for the particle that plays after the final tap.
            Vector3 currentTargetPos = currentTarget.position;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);

            BlockLayer.Show("BlockLayer2");
            Vector3 offset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            Bone2D.Armature arm = tool.GetComponentInChildren<Bone2D.Armature>();
            TouchTool touchTool = tool.GetComponent<TouchTool>();

            if (currentTarget.name == injectTarget.name)
            {
                // Starts at 5 and is incremented before each play, so the five taps play indices 6
                // through 10 and follow on from the first stage's 1 through 5.
                int animIndex = 5;
                touchTool.OnTouchDown.AddListener(() =>
                {
                    LevelPageManager.Instance.uiController.HideHandClickTip();
                    touchTool.SetTouchEnable(false);
                    animIndex++;
                    AudioManager.Instance.PlaySoundEffect("inject");

                    // Touch stays off until each animation ends, so taps cannot overlap. Only the
                    // callback for index 10 ends the sequence.
                    arm.PlayAnimationByIndex(animIndex, () =>
                            {
                                if (animIndex == 10)
                                {
                                    tool.drager.BackPosition();
                                    tool.drager.OnTweenOverAction += (obj) =>
                                    {
                                        // After the tool has returned, the frozen infusion
                                        // animation resumes and the clock runs its sequence.
                                        // Completion waits for the clock's slide out at the end.
                                        _infusionArmature.animator.speed = 1f;
                                        clock.transform.DOLocalMoveX(0f, 0.7f).OnComplete(() =>
                                        {
                                            AudioManager.Instance.PlayMusic("clock_timer", 1f, true, false);
                                            clock.PlayAnimation("2run", () =>
                                            {
                                                AudioManager.Instance.StopMusicByPath("clock_timer");
                                                clock.PlayAnimation("3jitter", () =>
                                                {
                                                    clock.transform.DOLocalMoveX(6.35f, 0.7f).SetEase(Ease.InOutBack).OnComplete(() =>
                                                    {
                                                        tool.SetDragEnable(true);
                                                        SetToolDone(tool.gameObject);
                                                    });
                                                    // The infusion armature drops 0.5 relative and then
                                                    // slides to world X 7 alongside the clock's exit.
                                                    _infusionArmature.transform.DOMoveY(-0.5f, 0.5f).OnComplete(() =>
                                                    {
                                                        _infusionArmature.transform.DOMoveX(7f, 0.7f).SetEase(Ease.InOutBack);
                                                    }).SetRelative();
                                                }, 0);
                                            }, 0);
                                        });
                                    };
                                    LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTargetPos;
                                    LevelPageManager.Instance.quanpingsmallParticle.Play();
                                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                                }
                                else
                                {
                                    touchTool.SetTouchEnable(true);
                                }
                            }, 0
                        );
                });
                tool.transform.DOMove((Vector2)offset, 0.7f).SetRelative().OnComplete(() =>
                {
                    // Moves the infusion armature to the UI sorting layer before the tool settles
                    // 0.2 lower on it.
                    _infusionArmature.sortingLayerName = "UI";
                    tool.transform.DOMoveY(0.2f, 0.3f).SetRelative().OnComplete(() =>
                    {
                        BlockLayer.Remove(0);
                        touchTool.SetTouchEnable(true);
                        LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.position);
                    });
                });
            }
            else
            {
                // Counts from 0, so the taps play indices 1 through 5 and index 5 finishes this
                // stage.
                int animIndex = 0;
                touchTool.OnTouchDown.AddListener(() =>
                {
                    touchTool.SetTouchEnable(false);
                    LevelPageManager.Instance.uiController.HideHandClickTip();
                    animIndex++;
                    AudioManager.Instance.PlaySoundEffect("inject");

                    arm.PlayAnimationByIndex(animIndex, () =>
                            {
                                if (animIndex == 5)
                                {
                                    tool.SetDragEnable(true);
                                    tool.drager.BackPosition();
                                    // Reveals the injection target for the second stage. Clearing
                                    // yaoping disables Show/HideYaoPing. Removing this stage's
                                    // listener keeps it from also firing in the injection stage.
                                    injectTarget.SetActive(true);
                                    yaoping = null;
                                    // The injection leg adds its own tap listener.
                                    touchTool.OnTouchDown.RemoveAllListeners();
                                    // Sets the drager's dragChangeRotate to -20 and
                                    // dragChangeScale to 1.2 for the tool's next drag.
                                    tool.drager.dragChangeRotate = -20f;
                                    tool.drager.dragChangeScale = 1.2f;
                                }
                                else
                                {
                                    touchTool.SetTouchEnable(true);
                                }
                            }, 0
                        );
                });
                tool.transform.DOMove((Vector2)offset, 0.7f).SetRelative().OnComplete(() =>
                {
                    // Parenting to the target makes the following local tweens relative to it:
                    // rotate to 160 degrees, shift by (-1, 0.5), then lower by 0.8 before touch is
                    // enabled.
                    tool.transform.SetParent(currentTarget);
                    tool.transform.DOLocalRotate(new Vector3(0, 0, 160), 0.5f);
                    tool.transform.DOLocalMove(new Vector3(-1f, 0.5f, 0), 0.5f).SetRelative().OnComplete(() =>
                    {
                        tool.transform.DOLocalMoveY(-0.8f, 0.5f).SetRelative().OnComplete(() =>
                        {
                            BlockLayer.Remove(0);
                            touchTool.SetTouchEnable(true);
                            LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.position);
                        });
                    });
                });
            }
        }

        /// <summary>
        /// DOKill stops any running show or hide tween on yaoping before starting the slide to
        /// anchored X 180.
        /// </summary>
        public void ShowYaoPing()
        {
            if (yaoping == null)
                return;

            yaoping.DOKill();
            yaoping.DOAnchorPosX(180, 0.5f);
        }

        /// <summary>
        /// Mirrors ShowYaoPing, sliding to anchored X 480 after killing any running tween.
        /// </summary>
        public void HideYaoPing()
        {
            if (yaoping == null)
                return;

            yaoping.DOKill();
            yaoping.DOAnchorPosX(480, 0.5f);
        }

        /// <summary>
        /// Same alpha fade-in as OnTool3Hover, but the target renderer is not stored in a field.
        /// </summary>
        public void OnTool7Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            SpriteRenderer swapTarget = currentTarget.GetComponent<SpriteRenderer>();
            Color color = swapTarget.color;
            color.a += 0.01f;
            float progress = color.a / 1f;
            Messenger.DispatchEvent("event_set_progress_indicator_progress", tool.name, progress);

            if (color.a >= 0.98f)
            {
                color.a = 1;
                tool.RemoveCurrentCollider(() =>
                {
                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (obj) =>
                    {
                        tool.StopSounds();
                        SetToolDone(tool.gameObject);
                    };
                }, false);
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
            }

            swapTarget.color = color;
        }

        /// <summary>
        /// Records the woundplast renderer and tweens the tool onto it over 0.5 s while shrinking
        /// it to 0.6 and rotating it by -30 degrees. The scale tween's own callback also hides the
        /// tool.
        /// </summary>
        public void OnTool8Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            _woundplast = currentTarget.GetComponent<SpriteRenderer>();

            tool.SetDragEnable(false);
            BlockLayer.Show("BlockLayer2");
            tool.transform.DOScale(new Vector3(0.6f, 0.6f, 1), 0.5f).OnComplete(() => { tool.transform.localScale = Vector3.zero; });
            tool.transform.DORotate(new Vector3(0, 0, -30f), 0.5f).SetRelative();
            tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position, 0.5f)
                .SetRelative().OnComplete(() =>
                {
                    AudioManager.Instance.PlaySoundEffect("bandage");
                    // Making the target white shows the plaster. Completion waits for
                    // OnWoundPlastConfirmed after a choice in the second bar (index 1).
                    currentTarget.GetComponent<SpriteRenderer>().color = Color.white;
                    tool.transform.localScale = Vector3.zero;
                    BlockLayer.Remove(0);
                    LevelPageManager.Instance.uiController.ShowSecondBar(1);
                });
        }

        /// <summary>
        /// Copies the sprite of go's Icon child onto the plaster. Before tool 8 has hovered,
        /// _woundplast is null and the call does nothing.
        /// </summary>
        public void OnChangeWoundPlast(GameObject go)
        {
            if (_woundplast != null)
            {
                Image image = go.transform.Find("Icon").GetComponent<Image>();
                _woundplast.sprite = image.sprite;
            }
        }

        public void OnWoundPlastConfirmed()
        {
            // tools[7] is the eighth collected tool, assumed to be the plaster.
            SetToolDone(tools[7].gameObject);
            LevelPageManager.Instance.quanpingsmallParticle.transform.position = _woundplast.transform.position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
        }

        /// <summary>
        /// Marks a tool finished. Drag and raycasts are disabled at once, and after 0.2 s
        /// OnComplete is sent to the tool and the overall progress is counted again.
        /// </summary>
        private void SetToolDone(GameObject t)
        {
            LevelPageManager.Instance.PlayRandomSoundImmediately();
            CollisionTriggerTool collisionTrigger = t.GetComponent<CollisionTriggerTool>();
            if (collisionTrigger)
                collisionTrigger.SetDragEnable(false);

            var image = t.GetComponent<Image>();
            if (image)
                image.raycastTarget = false;

            StartCoroutine(DelayCallBack(0.2f, () =>
            {
                // Unity's SendMessage calls OnComplete on every component of the tool object,
                // which is expected to update the Complete flag counted below.
                t.SendMessage("OnComplete");

                if (image)
                    image.raycastTarget = true;

                // Recounted from scratch each time, so the result does not depend on the order in
                // which tools finish.
                int doneNum = 0;

                foreach (UIToolCompleteCheck check in tools)
                {
                    if (check.Complete) doneNum++;
                }

                // Fires on 3, 6, 9… completed tools, for example after the third tool is done.
                if (doneNum % 3 == 0)  //一行放置完毕 执行下一行OnComplete
                {
                    LevelPageManager.Instance.uiController.ShowNextPlate();
                }

                // With eight collected tools, the eighth completion starts the finish story.
                // Otherwise, in ordered mode, tools[doneNum] is the first unfinished tool: after
                // two are done, tools[2] is enabled.
                if (tools.Count == doneNum)
                {
                    StartCoroutine(StartFinishStory());
                }
                else if (useToolInOrder)
                {
                    UIToolCompleteCheck check = tools[doneNum];
                    check.SetTouchEnable(true);
                }
            }));
        }

        /// <summary>
        /// Hides the plate and waits 1 s. It then calls OnGameDone and subscribes OnGameDone to the
        /// finish story's end.
        /// </summary>
        private IEnumerator StartFinishStory()
        {
            LevelPageManager.Instance.uiController.HidePlate();
            yield return new WaitForSeconds(1);

            OnGameDone();
            finishStory.OnStoryEnd += OnGameDone;
        }

        /// <summary>
        /// Reports the level as complete through LevelPageManager.
        /// </summary>
        public void OnGameDone()
        {
            LevelPageManager.Instance.SetLevelComplete();
        }
    }
}
