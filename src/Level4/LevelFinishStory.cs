/*
 * Plays the end-of-level dialogue. ReadData links each timeline line's interaction name to a scene
 * object. StartDialogue then takes one entry from _datas and _direction per call and plays that
 * line's sound effects, voiced text and matching armature animation. A line that names an
 * interaction shows its object and a hand tip after the animation, and tapping that object starts
 * the next line. When _datas is empty, SkipAll ends the story, and OnStoryFinish hides the hand
 * tip before the base handling.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bone2D;
using UnityEngine;

namespace Level4
{
    /// <summary>
    /// 完成关卡的Story
    /// </summary>
    public class LevelFinishStory : LevelStoryBase
    {
        /// <summary>
        /// The first Armature found on this object or its children in Awake.
        /// </summary>
        [HideInInspector]
        public Armature mainArmature;

        /// <summary>
        /// Every armature under this object. CheckRoleAnimation shows the one that owns the line's
        /// animation and hides others by setting their scale to zero.
        /// </summary>
        private List<Armature> _armatures = new List<Armature>();
        private Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();
        /// <summary>
        /// Each armature's first recorded local scale, keyed by GameObject name and used to restore
        /// it after hiding. Armatures with the same name share one entry.
        /// </summary>
        private Dictionary<string, Vector3> _armaturesScale = new Dictionary<string, Vector3>();

        private void Awake()
        {
            mainArmature = transform.GetComponentInChildren<Armature>();
            _armatures = transform.GetComponentsInChildren<Armature>().ToList();
        }

        protected override void Start()
        {
            base.Start();
        }
        /// <summary>
        /// The dialogue begins 0.2 s after the base story start.
        /// </summary>
        public override void StartStory()
        {
            base.StartStory();
            StartCoroutine(DelayCall(0.2f, StartAnimation));
        }

        protected override void ReadData()
        {
            base.ReadData();
            foreach (SoundTimeLinePlayer.TimeLineData data in _datas)
            {
                // Objects named in the timeline are found by global name, once each; a missing one
                // gets a placeholder with a trigger collider and a SpriteTouch on layer mask 1.
                if (data.interaction != string.Empty && !_interactionGo.ContainsKey(data.interaction))
                {
                    GameObject iObject = GameObject.Find(data.interaction);
                    if (iObject == null)
                    {
                        Debug.LogError("缺少交互对象: " + data.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");
                        GameObject go = new GameObject();
                        go.transform.SetParent(transform);
                        go.name = data.interaction;
                        go.transform.localScale = Vector3.one;
                        CircleCollider2D collider = go.AddComponent<CircleCollider2D>();
                        collider.isTrigger = true;
                        SpriteTouch touch = go.AddComponent<SpriteTouch>();
                        touch.layerMask = 1;
                        _interactionGo.Add(data.interaction, go);
                        // Placeholders start hidden until their line's animation ends.
                        go.SetActive(false);
                        touch.onClick.AddListener(() => { OnInteraction(touch); });
                    }
                    else
                    {
                        // Found objects also start hidden, and they get a tap listener only if
                        // they already carry a SpriteTouch.
                        _interactionGo.Add(data.interaction, iObject.gameObject);
                        iObject.SetActive(false);
                        SpriteTouch touch = iObject.GetComponent<SpriteTouch>();
                        if (touch != null)
                        {
                            touch.onClick.AddListener(() =>
                            {
                                OnInteraction(touch);
                            });
                        }
                    }
                }
            }

            Debug.Log("Data Readed!");
        }

        private void OnInteraction(SpriteTouch touch)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button");
            // Hiding the object makes one tap move the dialogue on by exactly one line; the
            // listener stays for a later line that uses the same object.
            touch.gameObject.SetActive(false);
            LevelPageManager.Instance.uiController.HideHandClickTip();

            StartCoroutine(StartDialogue());
        }

        private void StartAnimation()
        {
            ShowArmature();
        }

        private void ShowArmature()
        {
            StartCoroutine(StartDialogue());
        }

        /// <summary>
        /// Takes the first line and its direction flag off the front of both lists, so the two
        /// lists must stay the same length. A direction of 0 means false and any other value means
        /// true.
        /// </summary>
        protected override IEnumerator StartDialogue()
        {
            if (_datas.Count == 0)
            {
                SkipAll();
                yield break;
            }
            yield return new WaitForSeconds(0.3f);

            SoundTimeLinePlayer.TimeLineData data = _datas[0];
            _datas.RemoveAt(0);
            bool dir = _direction[0] == 0 ? false : true;
            _direction.RemoveAt(0);

            CheckRoleAnimation(data);

            foreach(SoundTimeLinePlayer.SoundEffect s in data.soundEffects)
            {
                AudioHelper.Instance.PlaySoundEffect(s.path, 1f, s.delay);
            }


            float time = 0;
            // With a voice file but no text, the sound plays after its delay and time stays 0.
            // With text, the delay is waited here first and time becomes the returned duration.
            if (data.filePath != string.Empty)
            {
                if (data.text == string.Empty)
                {
                    AudioHelper.Instance.PlaySoundEffect(data.filePath, 1f, data.delay);
                }
                else
                {
                    if (data.delay > 0)
                    {
                        yield return new WaitForSeconds(data.delay);
                    }
                    time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () =>
                    {
                        // A line that waits for a tap hides the text when its voice ends; other
                        // lines call ShowNext.
                        if (data.interaction == string.Empty)
                        {
                            bottomText.ShowNext();
                            Debug.Log("ShowNext");
                        }
                        else
                        {
                            bottomText.HideText();
                            Debug.Log("HideText");
                        }

                    });
                }
            }
            // For example, a 2.4 s voiced line waits 2.9 s before the coroutine ends, and lines
            // without voiced text wait 0.5 s.
            yield return new WaitForSeconds(time + 0.5f);
        }

        private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            foreach (Armature arm in _armatures)
            {
                foreach (string name in arm.anims)
                {
                    // The scale is recorded before any hide, so a later restore returns the
                    // armature to its authored size.
                    if (!_armaturesScale.ContainsKey(arm.name))
                    {
                        _armaturesScale.Add(arm.name, arm.transform.localScale);
                    }
                    // The matching armature becomes active at its recorded scale. After the
                    // animation it plays endAnimation, if set, and reveals the line's interaction
                    // object with a hand tip unless that object is already active.
                    if (name == data.animation)
                    {
                        arm.gameObject.SetActive(true);
                        arm.transform.localScale = _armaturesScale[arm.name];

                        arm.PlayAnimation(data.animation, () =>
                       {
                           if (data.endAnimation != string.Empty)
                           {
                               arm.PlayAnimation(data.endAnimation);
                           }
                           if (data.interaction != string.Empty)
                           {
                               var iObj = _interactionGo[data.interaction];
                               if (!iObj.activeSelf)
                               {
                                   iObj.SetActive(true);
                                   LevelPageManager.Instance.uiController.ShowHandClickTip(iObj.transform.position);
                               }
                           }
                       });
                        break;
                    }
                    else
                    {
                        // Each non-matching name checked before a match sets the scale to zero,
                        // which hides armatures that don't own this animation.
                        arm.transform.localScale = Vector3.zero;
                    }
                }
            }
            // The head icon changes only when the line names a role, and headIconSprites must
            // contain that role as a key or the lookup throws.
            string header = data.role;
            if (header != string.Empty)
            {
                bottomText.headIcon.sprite = headIconSprites[header];
            }
        }

        public override void Skip()
        {
            base.Skip();
        }

        public override void SkipAll()
        {
            base.SkipAll();
        }

        protected override void OnStoryFinish()
        {
            LevelPageManager.Instance.uiController.HideHandClickTip();
            base.OnStoryFinish();
        }
    }
}
