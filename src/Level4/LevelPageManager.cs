/*
 * Controls one level's page: Awake finds the particles, canvas and game view by name, and when
 * loading ends the namespace supplies the level index, the scene lock appears and the game starts.
 * The game view preloads under a block layer, after which the story plays and then the UI shows.
 * On completion the map unlock is raised, the finish effects play for two blocked seconds, and the
 * map or the present popup comes next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Level4
{
    public class LevelPageManager : GamePageManager
    {
        public static LevelPageManager Instance;

        public int currentLevelIndex;

        [HideInInspector]
        public GameUIController uiController;
        [HideInInspector]
        public GameViewController gameViewController;
        [HideInInspector]
        public ParticleSystem toolDoneParticle;

        void Awake()
        {
            Instance = this;
            // Every name here must belong to an active scene object at Awake, since
            // GameObject.Find skips inactive ones and GetComponent would then run on null and
            // throw.
            levelfinishParticle = GameObject.Find("leveldone").GetComponent<ParticleSystem>();
            quanpingParticle = GameObject.Find("tooldone_fullscreen").GetComponent<ParticleSystem>();
            quanpingsmallParticle = GameObject.Find("tool_small").GetComponent<ParticleSystem>();
            uiController = GameObject.Find("Canvas").GetComponent<GameUIController>();
            gameViewController = GameObject.Find("GameView").GetComponent<GameViewController>();

        }

        // Use this for initialization
        protected override void Init() {

        }

        protected override void OnLoadingRemoved()
        {
            string levelName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Namespace;
            // The index is the namespace's final character: "Level4" gives 4, so only one digit is
            // ever read.
            currentLevelIndex = int.Parse(levelName.Substring(levelName.Length - 1, 1));
            ShowSceneLock(levelName, ()=>{
                StartGame();
            });
        }

        public void StartGame()
        {
            BlockLayer.Show("BlockLayer2");
            gameViewController.gameObject.SetActive(true);
            // Added before StartPreLoad so that a preload finishing during that call still calls
            // this handler.
            gameViewController.OnPreloaded += ()=>{
                BlockLayer.Remove();
                gameViewController.ShowStory(()=>{
                    uiController.StartCoroutine(uiController.ShowUI());
                });
            };
            gameViewController.StartPreLoad();
        }

        protected override void OnUnlockContents()
        {
            uiController.UnlockToolsAndDecoras();
        }

        protected override void OnUnlockLevels()
        {
            uiController.UnlockLevels();
        }

        public void SetLevelComplete()
        {
            StartCoroutine(ShowLevelComplete());
        }

        private IEnumerator ShowLevelComplete()
        {
            // Completing level 4 stores map level 5 only when the saved value is below 5; a higher
            // unlock stays as it is.
            if(UnlockManager.instance.GetUnlockMapLevel() < currentLevelIndex + 1)
            {
                BasePageManager.sharedData["UnlockedMap"] = currentLevelIndex + 1;
                UnlockManager.instance.SetMapLevel(currentLevelIndex + 1);
            }
            
            UnlockManager.instance.SaveLvCompleteCount();
            AudioManager.Instance.PlaySoundEffect("UI/all_done");
            levelfinishParticle.Play();
            BlockLayer.Show("BlockLayer2");

            yield return new WaitForSeconds(2f);
            BlockLayer.Remove();

            // When all content, the full version or every present is already owned, the present
            // popup is skipped and the map loads.
            if((UnlockManager.instance.GetUnlockAllContent() || UnlockManager.instance.GetUnlockFullVersion() || PresentPopupController.AllPresentGot) )
            {
                Loading.Create("MapPage");
            }
            else
            {
                BasePopUp.Show<PresentPopupController>("PresentPopup");
            }
        }
    }
}
