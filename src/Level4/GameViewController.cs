/*
 * Runs one level's scene: it plays the opening camera and character animation, then turns each
 * tool's click or drop callback into armature animations, popups, sounds and particles. Start adds
 * the tools found under the UI bottom plates to the tools list. The code reaches into that list by
 * fixed index (0 milk, 1 potato, 2 diaper), and in ordered mode it unlocks tools by their list
 * position. Each interaction ends in SetToolDone, which counts completed tools, shows the next
 * plate on every third one and starts the finish story when all are done. ShowStory must run
 * before OnBeltConnected, because it stores the callback that OnBeltConnected invokes.
 */
using System.Collections;
using System.Collections.Generic;
using Bone2D;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Level4
{
    /// <summary>
    /// 第4关(2-5)逻辑主控制器
    /// </summary>
    public class GameViewController : BaseView
    {
        #region 属性字段声明

        /// <summary>
        /// When true, SetToolDone enables touch on the tool whose index equals the number
        /// completed, so the list order becomes the play order.
        /// </summary>
        [Header("是否按顺序使用工具")]
        public bool useToolInOrder = false;
        /// <summary>
        /// Any entries set in the inspector stay at the front, and Start appends the plate tools
        /// after them, so the fixed indexes 0–2 used below depend on this combined order.
        /// </summary>
        [Space]
        public List<UIToolCompleteCheck> tools = new List<UIToolCompleteCheck>();
        /// <summary>
        /// 游戏容器
        /// </summary>
        [Space]
        public Transform container;

        /// <summary>
        /// 开始Story，用来连接腰带
        /// </summary>
        [Space]
        public LevelStartStory startStory;
        /// <summary>
        /// Started by StartFinishStory after the last tool completes; OnGameDone is attached as its
        /// end handler.
        /// </summary>
        public LevelFinishStory finishStory;

        /// <summary>
        /// 主角骨骼动画
        /// </summary>
        [Space]
        public Armature mainArmature;
        /// <summary>
        /// 加载图遮罩
        /// </summary>
        public SpriteRenderer blackMask;
        /// <summary>
        /// ShowMainArmature sets this to scale 2 and tweens it back to 1 as part of the opening
        /// pull-back.
        /// </summary>
        public Transform bg;

        /// <summary>
        /// 安全带动画
        /// </summary>
        public Armature startArmature;
        /// <summary>
        /// Set by ShowStory and called by OnBeltConnected without a null check, so ShowStory has to
        /// run first.
        /// </summary>
        private System.Action _showStoryCallBack;

        /// <summary>
        /// 土豆碗动画
        /// </summary>
        public Armature potatoBowlArmature;
        /// <summary>
        /// Separate spoon object that OnMakePotatoDone shows after the potato popup; it stands in
        /// for tools[1] until feeding ends.
        /// </summary>
        public RectTransform potatoSpoonTool;
        /// <summary>
        /// Activated only after the spoon has scooped at the bowl target, which forces the
        /// bowl-then-mouth order.
        /// </summary>
        public Transform potatoSpoonMouthTarget;
        /// <summary>
        /// 尿片
        /// </summary>
        public Transform diaper;

        /// <summary>
        /// 宝宝椅
        /// </summary>
        public Transform chair;

        /// <summary>
        /// 卡尺 骨骼动画
        /// </summary>
        public Armature scaleArmature;
        #endregion

        #region Unity回调

        private void Awake()
        {
        }

        // Use this for initialization
        void Start()
        {
            // Collects completion checks plate by plate and appends them to tools, which fixes
            // their indexes.
            foreach (Transform t in LevelPageManager.Instance.uiController.bottomPlatesParent)
            {
                UIToolCompleteCheck[] results = t.GetComponentsInChildren<UIToolCompleteCheck>();
                foreach (UIToolCompleteCheck r in results)
                {
                    tools.Add(r);
                }
            }

        }

        #endregion

        /// <summary>
        /// Keeps the callback for OnBeltConnected, starts the opening story, and when that story
        /// ends opens the belt popup anchored to this transform.
        /// </summary>
        public void ShowStory(System.Action callBack)
        {
            _showStoryCallBack = callBack;
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            startStory.StartStory();
            startStory.OnStoryEnd += () =>
            {
                LevelPageManager.Instance.uiController.ShowConnectBeltPopup(transform);
            };
        }

        /// <summary>
        /// Once preloading is done, plays the opening intro.
        /// </summary>
        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
            ShowMainArmature();
        }

        /// <summary>
        /// 放大 用来平滑过渡，看起来像没开一样
        /// </summary>
        public void ZoomInBody()
        {
            // Scale and position use the same 0.4 s duration and easing so the framing moves as
            // one motion.
            container.DOScale(1.5f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(new Vector3(-0.31f, 2.64f, 0f), 0.4f).SetEase(Ease.OutQuart);

        }
        /// <summary>
        /// 放大，给头镜头
        /// </summary>
        public void ZoomInHead(System.Action callBack = null)
        {
            // The callback is attached only to the move tween; both tweens last 0.4 s, so it fires
            // when the framing has settled.
            container.DOScale(1.8f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(new Vector3(-0.5f, -2.6f, 0f), 0.4f).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                if (callBack != null)
                {
                    callBack();
                }
            });
        }

        /// <summary>
        /// 缩小，拿出尺子前的过渡动画
        /// </summary>
        public void ZoomOut(System.Action callBack = null)
        {
            // Returns the container to the rest framing (scale 1, local origin) that
            // ShowMainArmature ends on.
            container.DOScale(1f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(Vector3.zero, 0.4f).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                if (callBack != null)
                {
                    callBack();
                }
            });

        }
        /// <summary>
        /// Sets an exaggerated starting pose and then tweens each part back to rest. For example,
        /// the character starts at scale 1.5 and 1.4 units higher, then shrinks to 1 over 2 s after
        /// a 1 s delay while moving down 1.4 over 3 s.
        /// </summary>
        private void ShowMainArmature()
        {
            bg.localScale = Vector3.one * 2f;
            mainArmature.transform.localScale = Vector3.one * 1.5f;
            // The relative −1.4 move below cancels this offset, so the armature ends where it was
            // placed.
            mainArmature.transform.localPosition += new Vector3(0f, 1.4f, 0f);
            // The container starts zoomed to 1.8 and rotated 90°; the tweens below bring it back
            // to 0° and scale 1.
            container.localScale = Vector3.one * 1.8f;
            container.eulerAngles = new Vector3(0, 0, 90);

            // The mask starts fully opaque and fades to transparent over 2 s to reveal the scene.
            blackMask.color = Color.black;

            //角色爬起来
            mainArmature.transform.DOScale(Vector3.one, 2f).SetDelay(1f);
            mainArmature.transform.DOLocalMoveY(-1.4f, 3f).SetRelative();

            //镜头拉远
            bg.DOScale(Vector3.one, 2f).SetDelay(1f);
            container.DORotate(Vector3.zero, 3f, RotateMode.Fast).SetEase(Ease.InOutQuad);
            // Scale goes from 1.8 to 2 over 1.5 s, then from 2 to 1 over another 1.5 s, which
            // matches the 3 s rotation.
            container.DOScale(Vector3.one * 2f, 1.5f).OnComplete(() =>
            {
                container.DOScale(Vector3.one, 1.5f).SetEase(Ease.InOutQuad);
            });

            //加载图黑色遮罩渐变
            blackMask.DOFade(0, 2f);
        }

        /// <summary>
        /// Resumes the story through the stored callback. One second later it unfolds the two belt
        /// straps in Y, the second starting 0.3 s after the first.
        /// </summary>
        public void OnBeltConnected()
        {
            //开始对话
            _showStoryCallBack();
            StartCoroutine(DelayCallBack(1f, () =>
            {
                // The straps are found by path under the container, so renaming or moving either
                // object breaks this lookup.
                container.Find("Baby/Chair/seat_belts_1").DOScaleY(1f, 0.5f).SetDelay(0.2f);
                container.Find("Baby/Chair/seat_belts_2").DOScaleY(1f, 0.5f).SetDelay(0.5f);
            }));
        }

        /// <summary>
        /// 奶瓶，微波炉交互
        /// </summary>
        /// <param name="tool"></param>
        public void OnTool1Click(CollisionTriggerTool tool)
        {
            // Opens the milk popup at the tool. OnMakeMilkDone later clears clickTool on tools[0]
            // and shows a hand tip at it.
            LevelPageManager.Instance.uiController.ShowMakeMilkPopup(tool.transform);
            AudioManager.Instance.PlaySoundEffect("Vo/83");
        }

        /// <summary>
        /// Runs when the bottle is dropped on its target. It hides the target's arrow, snaps the
        /// tool onto the target, plays the feeding animations, then sends the tool back and marks
        /// it done.
        /// </summary>
        public void OnTool1Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            Armature toolArmature = tool.GetComponentInChildren<Armature>();

            tool.transform.DOScale(Vector3.one, 0.2f).OnComplete(() =>
            {
                toolArmature.PlayAnimation("7nursing", () =>
                {

                });
                AudioManager.Instance.PlaySoundEffect("drink");
                //播放动画
                mainArmature.PlayAnimation("2eat", () =>
                {
                    mainArmature.PlayAnimation("3happy");

                    mainArmature.PlayAnimation("2eat", () =>
                    {
                        mainArmature.PlayAnimation("3happy");
                        tool.drager.BackPosition();
                        // SetToolDone runs from the drager's tween-over event, attached right
                        // after BackPosition.
                        tool.drager.OnTweenOverAction += (obj) =>
                        {
                            SetToolDone(tool.gameObject);

                            LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                            LevelPageManager.Instance.quanpingsmallParticle.Play();
                            AudioManager.Instance.PlaySoundEffect("UI/shiny");
                        };
                    }, 0);
                }, 0.1f);
            });

            // A relative move by (target − trigger point) puts the trigger point on the collider.
            // For example, a target at (2,1) and a trigger at (1.5,0.4) shift the tool by
            // (0.5,0.6).
            tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position, 0.2f).SetRelative();

            // Drag is turned off while the feeding sequence plays.
            tool.SetDragEnable(false);
        }

        public void OnMakeMilkDone()
        {
            tools[0].clickTool = false;
            LevelPageManager.Instance.uiController.ShowHandTip(tools[0].transform.position);
        }

        /// <summary>
        /// 土豆勺子的交互
        /// </summary>
        /// <param name="tool"></param>
        public void OnTool2Click(CollisionTriggerTool tool)
        {
            LevelPageManager.Instance.uiController.ShowMakePotatoPopup(tool.transform);
            AudioManager.Instance.PlaySoundEffect("Vo/84");

        }
        /// <summary>
        /// The spoon has two targets handled in turn. The bowl target is removed and reveals the
        /// mouth target; the mouth target feeds the character and completes the tool.
        /// </summary>
        public void OnTool2Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            Armature toolArmature = tool.GetComponentInChildren<Armature>();

            if (currentTarget.name == "PotatoSpoonBowlTarget")
            {
                // The bowl collider is removed and drag is left enabled, so the spoon can be
                // carried on to the mouth target.
                tool.RemoveCurrentCollider(() => { }, true);

                //获取土豆，显示嘴巴
                toolArmature.PlayAnimation("2get_mashed_potatoes", () =>
                {
                    potatoSpoonMouthTarget.gameObject.SetActive(true);
                });
            }
            else if (currentTarget.name == "PotatoSpoonMouthTarget")
            {
                tool.SetDragEnable(false);
                // Same snap as the bottle: the trigger point is moved onto the mouth collider.
                var moveVec = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
                tool.transform.DOMove(moveVec, 0.2f).SetRelative();

                potatoBowlArmature.PlayAnimation("7eat_mashed_potatoes", () =>
                {
                    // Once its eating animation ends, the bowl slides 7 units along X with an
                    // overshoot.
                    potatoBowlArmature.transform.DOMoveX(7f, 0.5f).SetRelative().SetEase(Ease.OutBack);
                });
                toolArmature.PlayAnimation("3eat_mashed_potatoes2", () =>
                {
                    //放屁sound
                    mainArmature.PlayAnimation("2eat", () =>
                    {
                        mainArmature.PlayAnimation("7standby_with_dirty_diaper");
                    });

                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (obj) =>
                    {
                        // The spoon is swapped back for the original tools[1] entry, which is
                        // hidden in OnMakePotatoDone and is the object marked done here.
                        tools[1].gameObject.SetActive(true);
                        tool.gameObject.SetActive(false);
                        SetToolDone(tools[1].gameObject);
                        // Random.Range with ints excludes the upper bound, so this picks fart_1 or
                        // fart_2.
                        string sound = "fart_" + Random.Range(1, 3);
                        AudioManager.Instance.PlaySoundEffect(sound, 1f, 0.5f);
                    };
                }, 0);
            }
        }

        /// <summary>
        /// Hides the original potato tool and, 0.7 s later, resets the bowl scale and shows the
        /// spoon. The spoon's mouth drop later brings tools[1] back to complete it.
        /// </summary>
        public void OnMakePotatoDone(MakePotatoPopupController controller)
        {
            tools[1].clickTool = false;
            tools[1].GetComponent<CollisionTriggerTool>().SetDragEnable(false);
            tools[1].gameObject.SetActive(false);
            StartCoroutine(DelayCallBack(0.7f, () =>
            {
                LevelPageManager.Instance.uiController.ShowHandTip(tools[1].transform.position);
                potatoBowlArmature.transform.localScale = Vector3.one;
                potatoSpoonTool.gameObject.SetActive(true);
            }));

        }

        /// <summary>
        /// 尿片的交互
        /// </summary>
        /// <param name="tool"></param>
        public void OnTool3Hover(CollisionTriggerTool tool)
        {
            // The diaper shrinks to zero while jumping onto the target over 0.5 s. Then the
            // character plays its throw and the diaper design popup opens.
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);

            tool.transform.DOScale(Vector3.zero, 0.5f);
            tool.transform.DOJump(currentTarget.position, 1f, 1, 0.5f).OnComplete(() =>
            {
                mainArmature.PlayAnimation("8throw_the_diaper", () =>
                {
                    mainArmature.PlayAnimation("3happy");
                    AudioManager.Instance.PlaySoundEffect("Vo/86");
                    LevelPageManager.Instance.uiController.ShowMakeDiaperPopup(tool.transform);
                }, 0.1f);
            });


            // Drag is turned off at once, while the jump is still running.
            tool.SetDragEnable(false);

        }

        /// <summary>
        /// Copies the popup's painted texture, pattern, base sprite and stickers onto the in-scene
        /// diaper, then sends tools[2] back and marks it done.
        /// </summary>
        public void OnMakeDiaperDone(MakeDiaperPopupController controller)
        {
            AudioManager.Instance.PlaySoundEffect("place");
            diaper.gameObject.SetActive(true);

            RenderTexturePainter roleMainPaint = diaper.GetComponentInChildren<RenderTexturePainter>();
            var roleStickerContainer = diaper.Find("StickerContainer");
            // Init is skipped when it has already run, so a second design reuses the painter.
            if (!roleMainPaint.isInited)
            {
                roleMainPaint.Init();
            }
            // The texture is assigned by reference, so the diaper shows the same texture object
            // the popup painted.
            roleMainPaint.canvasMat.mainTexture = controller.mainPaint.canvasMat.mainTexture;
            diaper.Find("Pattern").GetComponent<SpriteRenderer>().sprite = controller.pattern.sprite;
            diaper.Find("BaseDisplay").GetComponent<SpriteRenderer>().sprite = controller.baseDisplay.sprite;

            // Children are collected first and destroyed afterwards, because DestroyImmediate
            // removes each one at once and would shift the indexes being walked. This clears
            // stickers left from an earlier design.
            List<GameObject> stickerBin = new List<GameObject>();
            for (int i = 0; i < roleStickerContainer.childCount; i++)
            {
                stickerBin.Add(roleStickerContainer.GetChild(i).gameObject);
            }
            for (int i = 0; i < stickerBin.Count; i++)
            {
                DestroyImmediate(stickerBin[i]);
            }

            Transform stickerContainer = controller.stickerContainer;

            // Works on the popup's own stickers, inactive ones included, before copying. It strips
            // their collider and drag components and resets sorting to the Default layer at order
            // 0, so the copy is static.
            var children = stickerContainer.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (SpriteRenderer r in children)
            {
                r.sortingLayerName = "Default";
                r.sortingOrder = 0;
                DestroyImmediate(r.GetComponent<Collider2D>());
                DestroyImmediate(r.GetComponent<SpriteDrag>());
            }

            // The copy is parented under the diaper's sticker container and reset to its origin at
            // unit scale.
            Transform copyStickers = Instantiate(stickerContainer);
            copyStickers.parent = roleStickerContainer;
            copyStickers.localScale = Vector3.one;
            copyStickers.localPosition = Vector3.zero;


            CollisionTriggerTool cTool = tools[2].GetComponent<CollisionTriggerTool>();
            cTool.drager.BackPosition();
            cTool.drager.OnTweenOverAction += (obj) =>
            {
                SetToolDone(cTool.gameObject);
            };

            LevelPageManager.Instance.quanpingsmallParticle.transform.position = roleStickerContainer.position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
        }

        /// <summary>
        /// 体温计交互
        /// </summary>
        public void OnTool4Hover(CollisionTriggerTool tool)
        {
            // Lifts the character 1 unit, slides the chair 7.68 units left, lowers the character,
            // then grows the target's Ruler and starts its mark. When the mark finishes, the ruler
            // slides out and the tool is sent back and marked done.
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);

            tool.SetDragEnable(false);
            tool.transform.DOScale(Vector3.zero, 0.5f);
            tool.transform.DOJump(currentTarget.position, 1f, 1, 0.5f);
            mainArmature.PlayAnimation("4standby_stand");
            // The +1 here and the −1 below are both relative, so the character ends at its
            // starting height.
            mainArmature.transform.DOLocalMoveY(1f, 0.5f)
                .SetRelative()
                .OnComplete(() =>
                {
                    chair.DOLocalMoveX(-7.68f, 0.8f).SetRelative().SetEase(Ease.InBack);
                    mainArmature.transform.DOLocalMoveY(-1f, 0.5f)
                          .SetRelative()
                          .SetDelay(1f)
                          .OnComplete(() =>
                          {
                              Transform ruler = currentTarget.Find("Ruler");
                              ruler.DOScaleY(1f, 0.7f).OnComplete(() =>
                              {
                                  Transform rulerMark = ruler.Find("Mark");
                                  var control = rulerMark.GetComponent<RulerMarkControl>();
                                  // Subscribed before StartWork so the finish event is in place
                                  // when the mark starts.
                                  control.OnFinished += () =>
                                  {
                                      LevelPageManager.Instance.quanpingsmallParticle.transform.position = rulerMark.position;
                                      LevelPageManager.Instance.quanpingsmallParticle.Play();
                                      AudioManager.Instance.PlaySoundEffect("UI/shiny");
                                      ruler.DOMoveX(-7.68f, 0.8f).SetEase(Ease.InBack).SetRelative().SetDelay(0.5f);
                                      tool.drager.BackPosition();
                                      tool.drager.OnTweenOverAction += (obj) =>
                                      {
                                          SetToolDone(tool.gameObject);
                                      };
                                  };

                                  control.StartWork();
                              });
                          });
                });
        }

        /// <summary>
        /// 卡尺交互
        /// </summary>
        /// <param name="tool"></param>
        public void OnTool5Click(CollisionTriggerTool tool)
        {
            // Turns off the tool's touch, lifts the character 1, slides the scale in 7.68, then
            // lowers the character 0.4 (a net +0.6) before starting the mark.
            AudioManager.Instance.PlaySoundEffect("Vo/88");
            var markControl = scaleArmature.GetComponentInChildren<ScaleMarkControl>();

            tool.GetComponent<UIToolCompleteCheck>().touchEnable = false;
            mainArmature.transform.DOLocalMoveY(1f, 0.5f).SetRelative().OnComplete(() =>
            {
                scaleArmature.transform.DOLocalMoveX(7.68f, 0.7f).SetRelative().OnComplete(() =>
                {
                    mainArmature.transform.DOLocalMoveY(-0.4f, 0.5f).SetRelative().OnComplete(() =>
                    {
                        markControl.StartWork();
                    });
                });
            });


            // Attached here, before the tween chain reaches StartWork. The tool is marked done 0.5
            // s after the mark finishes.
            markControl.OnFinished += () =>
            {
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = markControl.transform.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                StartCoroutine(DelayCallBack(0.5f, () =>
                {
                    SetToolDone(tool.gameObject);
                }));
            };
        }

        public void OnTool5Hover(CollisionTriggerTool tool)
        {

        }

        /// <summary>
        /// Locks the tool, waits 0.2 s and sends OnComplete to it. It then counts completed tools
        /// to drive the plates, the finish story and ordered unlocking.
        /// </summary>
        private void SetToolDone(GameObject t)
        {
            LevelPageManager.Instance.PlayRandomSoundImmediately();
            var toolTrigger = t.GetComponent<CollisionTriggerTool>();
            if (toolTrigger)
            {
                toolTrigger.SetDragEnable(false);
            }

            // Raycasting is turned off for the 0.2 s wait and restored after OnComplete.
            Image toolImage = t.GetComponent<Image>();
            if (toolImage)
            {
                toolImage.raycastTarget = false;
            }

            StartCoroutine(DelayCallBack(0.2f, () =>
            {
                // SendMessage invokes OnComplete on every component of the object that defines it.
                t.SendMessage("OnComplete");
                if (toolImage)
                {
                    toolImage.raycastTarget = true;
                }
                int completeTools = 0;
                foreach (UIToolCompleteCheck tool in tools)
                {
                    if (tool.Complete)
                    {
                        completeTools++;
                    }
                }

                // For example, with six tools the counts 3 and 6 both show the next plate.
                if (completeTools % 3 == 0)
                {
                    LevelPageManager.Instance.uiController.ShowNextPlate();
                }

                // When every tool is complete, the finish story runs. Otherwise, in ordered mode,
                // the next tool is at index completeTools, so two completed tools enable tools[2].
                if (tools.Count == completeTools)
                {
                    StartCoroutine(StartFinishStory());
                }
                else if (useToolInOrder)
                {
                    var current = tools[completeTools];
                    current.SetTouchEnable(true);
                }
            }));
        }

        /// <summary>
        /// Hides the plate, waits 1 s, then starts the finish story with OnGameDone as its end
        /// handler.
        /// </summary>
        private IEnumerator StartFinishStory()
        {
            LevelPageManager.Instance.uiController.HidePlate();
            yield return new WaitForSeconds(1f);
            finishStory.OnStoryEnd += OnGameDone;
            finishStory.StartStory();
        }

        public void OnGameDone()
        {
            LevelPageManager.Instance.SetLevelComplete();
        }
    }
}
