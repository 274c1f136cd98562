/*
 * Runs the bath-time play area. After the opening story, the player taps the baby several times to
 * remove the wrapping, then drags the baby into the bath, and only then does the tool UI appear.
 * Each tool reports back through a handler here (hover, click, confirm or done). The handler
 * animates the baby armature or the tool and ends by calling SetToolDone. SetToolDone counts the
 * finished tools in the shared tools list, reveals the next plate on every third finish,
 * optionally unlocks the next tool in list order, and starts the closing story once all are done.
 * The fixed indices into tools depend on the order in which Start appends the tray tools.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
namespace Level5
{
    public class GameViewController : BaseView
    {
        /// <summary>
        /// When true, SetToolDone enables touch only on the tool whose index equals the number of
        /// finished tools, so tools must be finished in list order.
        /// </summary>
        [Header("是否按顺序使用工具")]
        public bool useToolInOrder = false;
        [Space]
        public Transform container;
        /// <summary>
        /// Background that slides 4.71 units sideways on every pick-up of the baby, switching
        /// between the two sides.
        /// </summary>
        public Transform bg;

        [Space]
        public LevelStartStory startStory;
        public LevelFinishStory finishStory;

        [Space]
        public Bone2D.Armature mainArmature;

        [Space]
        public List<UIToolCompleteCheck> tools = new List<UIToolCompleteCheck>();

        public ParticleSystem waterParticle;

        /// <summary>
        /// Tap target on the baby; it stays disabled until the opening story ends.
        /// </summary>
        private SpriteTouch babyClick;

        /// <summary>
        /// Diaper slot of the main armature, looked up lazily by whichever of the rinse, diaper or
        /// clothing steps runs first.
        /// </summary>
        private Bone2D.Slot _diaperSlot;

        void Awake()
        {
            babyClick = container.Find("Baby").GetComponentInChildren<SpriteTouch>();
            babyClick.onClick.AddListener(OnBabyClick);
            // Disabled right after the listener is hooked so taps are ignored until ShowBabyClick
            // enables it.
            babyClick.enabled = false;
        }

        /// <summary>
        /// Walks each tray under the UI's bottom plates in hierarchy order, so tool indices follow
        /// tray order and then child order within each tray.
        /// </summary>
        void Start()
        {
            //add tool to list
            foreach(Transform tray in LevelPageManager.Instance.uiController.bottomPlatesParent)
            foreach(var tool in tray.GetComponentsInChildren<UIToolCompleteCheck>())
                tools.Add(tool);
        }

        /// <summary>
        /// Callback handed to ShowStory; it is stored when the opening story ends and invoked when
        /// the baby is first dropped in the bath.
        /// </summary>
        private System.Action _storyCallBack;
        public void ShowStory(System.Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            startStory.StartStory();
            // The callback is only stored here, not run; it fires later from OnBabyDropEvent, so
            // the UI appears after the baby is placed in the bath rather than when the story ends.
            startStory.OnStoryEnd += () =>
            {
                _storyCallBack = callBack;
                ShowBabyClick();
            };
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }

        public void ZoomInBody()
        {
            // Scale and position tween together over the same 0.4 s, with no completion callback.
            container.DOScale(1.5f, 0.4f).SetEase(Ease.Linear);
            container.DOLocalMove(new Vector3(-0.31f, 2.64f, 0), 0.4f).SetEase(Ease.Linear);
        }

        public void ZoomInHead(System.Action callBack = null)
        {
            container.DOScale(1.8f, 0.4f).SetEase(Ease.Linear);
            // Only the move tween carries the callback; both tweens share the 0.4 s duration, so
            // it fires when the zoom has finished. A null callback means nothing runs.
            container.DOLocalMove(new Vector3(-0.5f, -2.6f, 0), 0.4f).SetEase(Ease.Linear).OnComplete(()=> {
                if(callBack != null)
                    callBack();
            });
        }

        public void ZoomOut(System.Action callBack = null)
        {
            // Returns the container to scale 1 at the origin, undoing either zoom.
            container.DOScale(1f, 0.4f).SetEase(Ease.Linear);
            container.DOLocalMove(Vector3.zero, 0.4f).SetEase(Ease.Linear).OnComplete(()=> {
                if(callBack != null)
                    callBack();
            });
        }

        private void ShowBabyClick()
        {
            LevelPageManager.Instance.uiController.ShowHandClickTip(babyClick.transform.position);
            babyClick.enabled = true;
            AudioManager.Instance.PlaySoundEffect("Vo/94");
        }

        /// <summary>
        /// Number of taps on the baby so far; the wrapping is fully removed on the fourth.
        /// </summary>
        private int clickCount = 0;
        private void OnBabyClick()
        {
            AudioManager.Instance.PlaySoundEffect("UI/button");
            //change body wash to show diaper
            Bone2D.Slot packageUpSlot = mainArmature.transform.Find("slots/Package_up_1").GetComponent<Bone2D.Slot>();
            Bone2D.Slot packageDownSlot = mainArmature.transform.Find("slots/Package_down_1").GetComponent<Bone2D.Slot>();
            // Trace: taps 1 and 2 advance only the upper wrapping; on taps 3 and 4 clickCount is
            // already 2 and 3, so the lower wrapping advances as well.
            packageUpSlot.displayIndex++;
            if(clickCount > 1)
                packageDownSlot.displayIndex++;
            clickCount++;
            // Fourth tap: both wrapping slots are hidden (display index -1), further taps are
            // stopped and the unwrapped idle animation plays.
            if(clickCount == 4) 
            {
                babyClick.enabled = false;
                LevelPageManager.Instance.uiController.HideHandClickTip();
                packageDownSlot.displayIndex = -1;
                packageUpSlot.displayIndex = -1;
                mainArmature.PlayAnimation("3standby_without_package");
                AudioManager.Instance.PlaySoundEffect("Vo/95");
                // After one second the baby becomes draggable and a hand tip slides 4.5 units to
                // the right, toward the bath side.
                StartCoroutine(DelayCallBack(1f, ()=>
                {
                    mainArmature.transform.parent.GetComponent<Collider2D>().enabled = true;
                    Vector3 dest = mainArmature.transform.position + new Vector3(4.5f, 0, 0);
                    LevelPageManager.Instance.uiController.ShowHandTip(mainArmature.transform.position, dest ,4f);
                    AudioManager.Instance.PlaySoundEffect("Vo/97");
                }));
            }   
        }

        /// <summary>
        /// Tracks which background side is in view; it flips on every pick-up, so the first pick
        /// moves to the right side and the next moves back to the left.
        /// </summary>
        private bool _isBabyInLeft = true;
        public void OnBabyPickEvent(GameObject go)
        {
            LevelPageManager.Instance.uiController.HideHandTip();
            // The collider is turned off so the baby can't be picked again until OnTool3Done
            // re-enables it.
            go.GetComponent<Collider2D>().enabled = false;
            if(_isBabyInLeft)
                MoveBgToRight();
            else
                MoveBgToLeft();
        }

        public void OnBabyDropEvent(GameObject go)
        {
            go.GetComponent<SpriteDrag>().BackPosition();
            // At drop time the flag already holds the side just moved to. After the first pick it
            // is false, so the else branch runs the stored story callback that shows the tool UI.
            // After the pick that OnTool3Done enables, it is true again, which finishes tools[2].
            if(_isBabyInLeft)
            {
                SetToolDone(tools[2].gameObject);
            }
            else
            {
                _storyCallBack();
                AudioManager.Instance.PlaySoundEffect("splash", 1f , 0.5f);
            }
        }
        
        private void MoveBgToRight()
        {
            _isBabyInLeft = false;
            // SetRelative makes this an offset of -4.71 from the current position, so
            // MoveBgToRight and MoveBgToLeft cancel each other out.
            bg.DOLocalMoveX(-4.71f, 1f).SetEase(Ease.InOutQuad).SetRelative();
        }

        private void MoveBgToLeft()
        {
            _isBabyInLeft = true;
            bg.DOLocalMoveX(4.71f, 1f).SetEase(Ease.InOutQuad).SetRelative();
        }

        public void OnTool1Hover(CollisionTriggerTool tool)
        {
            // The relative move shifts the bottle by the gap between the hovered collider and the
            // tool's trigger point, so the trigger point lands on the collider; the second bar
            // opens with option 0 once it arrives.
            Transform target = tool.currentCollider.transform;
            //hide cross sign and arrow sign
            target.Find("Arrow").gameObject.SetActive(false);
            //set tool not drag able
            tool.SetDragEnable(false);
            //turn the bottle befor apply the shower gel soap
            tool.transform.DORotate(Vector3.zero, 0.5f).SetRelative();
            //move bottle to target position
            tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position, 0.2f).SetRelative().OnComplete(()=>
            {
                //show second step
                LevelPageManager.Instance.uiController.ShowSecondBar(0);
            }
            );
        }

        public void OnChangeBodyWash(GameObject go)
        {
            // The chosen item's position among its siblings becomes the display index of both the
            // gel and liquid slots of tools[0], so the bar items must follow the slots' display
            // order.
            int childIndex = DisplayGameObjects.GetIndexInParent(go);
            //get SpriteArmatrue target ref object
            Bone2D.Armature toolArmature = tools[0].GetComponentInChildren<Bone2D.Armature>();
            Bone2D.Slot gelSlot = toolArmature.transform.Find("slots/Shower_gel_1").GetComponent<Bone2D.Slot>();
            Bone2D.Slot liquidSlot = toolArmature.transform.Find("slots/lip_1").GetComponent<Bone2D.Slot>();
            //change the display to the same as click on secondbar
            gelSlot.displayIndex = childIndex;
            liquidSlot.displayIndex = childIndex;

        }

        public void OnBodyWashConfirmed()
        {
            //activate the armature animation
            CollisionTriggerTool tool = tools[0].GetComponent<CollisionTriggerTool>();
            Bone2D.Armature toolArmature = tools[0].GetComponentInChildren<Bone2D.Armature>();
            //after the water is in, pour soap into the bath tube
            toolArmature.PlayAnimation("2move_lip_1", ()=>
            {
                AudioManager.Instance.PlaySoundEffect("pour_soap");
                // Each animation starts from the previous one's completion callback: open, use,
                // after-use, then back to standby.
                toolArmature.PlayAnimation("3use_1", ()=>
                {
                    toolArmature.PlayAnimation("4after_use_1", ()=>
                    {
                        toolArmature.PlayAnimation("1standby_1");
                        //playe particle
                        waterParticle.Play();
                        // The small burst is placed at the collider the tool is still hovering,
                        // where it was used.
                        LevelPageManager.Instance.quanpingsmallParticle.transform.position = tool.currentCollider.transform.position;
                        LevelPageManager.Instance.quanpingsmallParticle.Play();
                        AudioManager.Instance.PlaySoundEffect("UI/shiny");
                        //restore the tool to original position
                        tool.drager.BackPosition();
                        // Subscribed after BackPosition starts the return tween; the tool is
                        // marked done when that tween finishes.
                        tool.drager.OnTweenOverAction += (obj) => {
                            SetToolDone(tool.gameObject);
                        };
                    });
                });
            });
            
        }

        public void OnTool2Done(FoamTool tool)
        {
            LevelPageManager.Instance.quanpingsmallParticle.transform.position = tool.transform.position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            tool.SetDragEnable(false);
            tool.drager.BackPosition();
            tool.drager.OnTweenOverAction += (obj) => {
                // The foam-clean tool, tools[2], refreshes its total foam count before this foam
                // tool is marked done.
                FoamCleanTool foamCleanTool = tools[2].GetComponent<FoamCleanTool>();
                foamCleanTool.RefreshTotalFoamCount();
                SetToolDone(tool.gameObject);
            };
        }

        public void OnTool3Done(FoamCleanTool tool)
        {
            //instantly remove all the foam
            tool.RemoveAllFoam();
            //play the water onto the body
            mainArmature.PlayAnimation("6clean_water", 0.1f);
            // The hair slot goes to display 0 and the diaper slot to display 2 as the rinse
            // animation starts.
            mainArmature.transform.Find("slots/hair").GetComponent<Bone2D.Slot>().displayIndex = 0;
            _diaperSlot = mainArmature.transform.Find("slots/diapers").GetComponent<Bone2D.Slot>();
            _diaperSlot.displayIndex = 2;

            LevelPageManager.Instance.quanpingsmallParticle.transform.position = tool.transform.position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");

            // Makes the baby draggable again and shows a hand tip 4.5 units to the left, the
            // reverse of the earlier hint; dropping the baby then finishes tools[2] in
            // OnBabyDropEvent.
            mainArmature.transform.parent.GetComponent<Collider2D>().enabled = true;
            Vector3 dest = mainArmature.transform.position + new Vector3(-4.5f, 0, 0);
            LevelPageManager.Instance.uiController.ShowHandTip(mainArmature.transform.position, dest ,4f);
            tool.SetDragEnable(false);
            tool.drager.BackPosition();
        }

        public void OnTool4Hover(CollisionTriggerTool tool)
        {
            Transform hoverTarget = tool.currentCollider.transform;
            // Called repeatedly while the tool hovers a target; each call lowers the alpha of the
            // target's parent slot by 0.005.
            Bone2D.Slot slot = hoverTarget.parent.GetComponent<Bone2D.Slot>();
            //reduce alpha value
            Color color = slot.color;
            // Progress maps alpha 1.0 to 0 and alpha 0.3 to 1. For example, alpha 0.65 gives 1 -
            // 0.35/0.7 = 0.5. Starting from full alpha, it takes about 140 hovers to reach 0.3.
            color.a -= 0.005f;
            //use event to update the progress
            float progress = 1 - (color.a - 0.3f) / 0.7f;
            // The indicator is keyed by tool name plus target name, so each target keeps its own
            // progress.
            Messenger.DispatchEvent("event_show_progress_indicator", tool.name + hoverTarget.name);
            Messenger.DispatchEvent("event_set_progress_indicator_progress", tool.name + hoverTarget.name, progress);
            // At the 0.3 threshold the slot becomes fully transparent and the collider is removed.
            // Once the tool's return tween ends, its sounds stop and it is marked done.
            if(color.a <= 0.3f)
            {
                color.a = 0f;
                tool.RemoveCurrentCollider(()=>{
                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (obj) => {
                        tool.StopSounds();
                        SetToolDone(tool.gameObject);
                    };
                });
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = hoverTarget.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");

            }
            // Written back last, so in the threshold case the slot keeps the zeroed alpha.
            slot.color = color;
        }

        public void OnTool5Hover(CollisionTriggerTool tool)
        {
            Transform target = tool.currentCollider.transform;
            // userInteger counts hovers since the last nail step and userFloat counts all hovers
            // on this target; both live on the target's HandleTarget.
            HandleTarget handle = target.GetComponent<HandleTarget>();
            handle.userInteger ++;
            handle.userFloat ++;
            // Progress assumes four steps of 80 hovers, so 160 hovers gives 160/320 = 0.5. The key
            // is the tool name alone, so every target updates the same indicator.
            float progress = handle.userFloat/(80f*4f);

            Messenger.DispatchEvent("event_set_progress_indicator_progress", tool.name, progress);

            // The counter must pass 80, so each step takes 81 hovers before the nail display index
            // advances; reaching index 4 finishes the tool.
            if(handle.userInteger > 80)
            {
                handle.userInteger = 0;
                Bone2D.Slot nailSlot = target.parent.GetComponentInChildren<Bone2D.Slot>();
                nailSlot.displayIndex++;
                if(nailSlot.displayIndex == 4)
                {
                    LevelPageManager.Instance.quanpingsmallParticle.transform.position = target.position;
                    LevelPageManager.Instance.quanpingsmallParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    tool.SetDragEnable(false);
                    // Here the listener is added before BackPosition is called.
                    tool.drager.OnTweenOverAction += (obj) => {
                        SetToolDone(tool.gameObject);
                    };
                    tool.drager.BackPosition();
                }
            }
        }

        public void OnTool6Hover(CollisionTriggerTool tool)
        {
            // Same snap as OnTool1Hover, except nothing rotates and the second bar opens with
            // option 1.
            Transform target = tool.currentCollider.transform;
            //hide cross sign and arrow sign
            target.Find("Arrow").gameObject.SetActive(false);
            //set tool not drag able
            tool.SetDragEnable(false);
            //move comb to target position
            tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position, 0.2f).SetRelative().OnComplete(()=>
            {
                //show second step
                LevelPageManager.Instance.uiController.ShowSecondBar(1);
            }
            );
        }

        public void OnChangeBabyPowder(GameObject go)
        {
            // The chosen item's sibling index becomes the display index of the powder slot on
            // tools[5].
            int childIndex = DisplayGameObjects.GetIndexInParent(go);
            //change the powder display
            Bone2D.Armature toolArmature = tools[5].GetComponentInChildren<Bone2D.Armature>();
            Bone2D.Slot slot = toolArmature.transform.Find("slots/baby_powder_1").GetComponent<Bone2D.Slot>();
            slot.displayIndex = childIndex;
        }

        public void OnBabyPowderConfirmed()
        {
            //activate the armature animation
            CollisionTriggerTool tool = tools[5].GetComponent<CollisionTriggerTool>();
            Bone2D.Armature toolArmature = tool.GetComponentInChildren<Bone2D.Armature>();
            AudioManager.Instance.PlaySoundEffect("powder" ,1f, 0.2f);
            // The use and after-use animations run in sequence, then standby, the burst and the
            // return tween; the tool is marked done when the return ends.
            toolArmature.PlayAnimation("2use_1", ()=>
            {
                toolArmature.PlayAnimation("4after_use_1", ()=>
                {
                    toolArmature.PlayAnimation("1standby_1");
                    //playe particle
                    LevelPageManager.Instance.quanpingsmallParticle.transform.position = tool.currentCollider.transform.position;
                    LevelPageManager.Instance.quanpingsmallParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    //restore the tool to original position
                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (obj) => {
                        SetToolDone(tool.gameObject);
                    };
                });
            });
        }

        /// <summary>
        /// Only opens the popup. The step is finished later in OnFoldDiaperDone, which marks
        /// tools[6] by index rather than the clicked tool.
        /// </summary>
        public void OnTool7Click(CollisionTriggerTool tool)
        {
            //show fold diaper popup
            LevelPageManager.Instance.uiController.ShowFoldDiaperPopup(tool.transform);
            AudioManager.Instance.PlaySoundEffect("Vo/104");
        }

        public void OnFoldDiaperDone(FoldDiaperPopupController controller)
        {
            // The slot may already have been looked up by OnTool3Done or OnTool8Hover.
            if(_diaperSlot == null)
                _diaperSlot = mainArmature.transform.Find("slots/diapers").GetComponent<Bone2D.Slot>();
            // After half a second, the popup's finished diaper moves into the scene. It is
            // reparented to the container, then shrinks to 0.3 scale while flying to the diaper
            // slot over 0.7 s, then fades out over 0.5 s.
            StartCoroutine(DelayCallBack(0.5f, ()=>{
                SpriteRenderer diaper = controller.diaperDone;
                diaper.transform.SetParent(container);
                diaper.transform.DOScale(Vector3.one * 0.3f, 0.7f);
                diaper.transform.DOMove(_diaperSlot.transform.position, 0.7f).OnComplete(()=>{
                    AudioManager.Instance.PlaySoundEffect("diaper1");
                    diaper.DOFade(0f,0.5f).OnComplete(()=>{
                        //change the diaper appearence
                        _diaperSlot.displayIndex = 1;
                        LevelPageManager.Instance.PlayRandomSoundImmediately();

                        LevelPageManager.Instance.quanpingsmallParticle.transform.position = _diaperSlot.transform.position;
                        LevelPageManager.Instance.quanpingsmallParticle.Play();
                        AudioManager.Instance.PlaySoundEffect("UI/shiny");

                        SetToolDone(tools[6].gameObject);
                        // The flying sprite is destroyed only after the slot has switched to
                        // display 1, so the armature's own diaper takes its place.
                        Destroy(diaper.gameObject);
                    });
                });
            }));
        }

        public void OnTool8Hover(CollisionTriggerTool tool)
        {
            Transform target = tool.currentCollider.transform;
            //hide cross sign and arrow sign
            target.Find("Arrow").gameObject.SetActive(false);
            //set tool not drag able
            tool.SetDragEnable(false);
            tool.transform.DOScale(Vector3.zero, 0.5f);
            // The tool shrinks to zero while it jumps, so it vanishes on landing. _diaperSlot is
            // looked up here when the wash or diaper step has not run yet.
            if(_diaperSlot == null)
                _diaperSlot = mainArmature.transform.Find("slots/diapers").GetComponent<Bone2D.Slot>();
            // After landing, the baby switches to the dressed idle animation and laughs.
            // SetToolDone is then called with playSound false, so the random completion sound is
            // skipped.
            tool.transform.DOJump(target.position, 1f, 1, 0.5f).OnComplete(()=>{
                mainArmature.PlayAnimation("8standby_with_clothes", 0.1f);
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = _diaperSlot.transform.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");

                AudioManager.Instance.PlaySoundEffect("babylaugh1" ,1f, 0.2f);
                tool.drager.BackPosition();
                tool.drager.OnTweenOverAction += (obj) => {
                    SetToolDone(tool.gameObject , false);
                };
                
            });
        }

        /// <summary>
        /// Dragging and raycasts are turned off at once. After 0.2 s the tool receives OnComplete
        /// and the completion checks run.
        /// </summary>
        private void SetToolDone(GameObject t, bool playSound = true)
        {
            if(playSound)
                LevelPageManager.Instance.PlayRandomSoundImmediately();
            //stop drag
            var drag = t.GetComponent<CollisionTriggerTool>();
            if(drag) drag.SetDragEnable(false);

            var image = t.GetComponent<Image>();
            if(image)
                image.raycastTarget = false;
            //start animation
            StartCoroutine(DelayCallBack(0.2f, ()=>{
                // SendMessage calls OnComplete on every component of the tool object that defines
                // it.
                t.SendMessage("OnComplete");
                if(image)
                    image.raycastTarget = true;
                // Counts every tool whose Complete flag is set, including those finished earlier.
                int finishCount = 0;
                foreach(var tool in tools)
                    if(tool.Complete == true)
                        finishCount++;
                // Every third finish reveals the next plate; for example, finishes 3 and 6 each
                // call ShowNextPlate.
                if(finishCount % 3 == 0)
                    LevelPageManager.Instance.uiController.ShowNextPlate();
                if(tools.Count == finishCount)
                {
                    //complete the level
                    StartCoroutine(StartFinishStory());
                }
                else if(useToolInOrder)
                {
                    //set the next tool active
                    var nextTool = tools[finishCount];
                    // With in-order use, finishCount doubles as the next index: after 2 finishes,
                    // tools[2] becomes touchable.
                    nextTool.SetTouchEnable(true);
                }
            }));
        }


        /// <summary>
        /// Waits 0.3 s, lets the happy dressed animation run for 1.5 s, then starts the finish
        /// story. OnGameDone is subscribed before StartStory so the end event reaches it.
        /// </summary>
        private IEnumerator StartFinishStory()
        {
            yield return new WaitForSeconds(0.3f);
            mainArmature.PlayAnimation("9happy_with_clothes2");
            yield return new WaitForSeconds(1.5f);
            finishStory.OnStoryEnd += OnGameDone;
            finishStory.StartStory();
        }

        public void OnGameDone()
        {
            LevelPageManager.Instance.SetLevelComplete();
        }

    }
}
