/*
 * Plays the level's closing dialogue over the main armature. ReadData adds a fixed left or right
 * side for each line. Each StartDialogue pass takes the next line and side from the front of their
 * lists. It crossfades the armature to the animation named by the line's file path, plays the
 * voice with its text, and waits for it to end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace Level5 {
	public class LevelFinishStory : LevelStoryBase {

        public Bone2D.Armature mainArmature;
       
		protected override void Start()
		{
            base.Start();
		}

        public override void StartStory()
        {
            base.StartStory();

            StartAnimation();
        }

        private void StartAnimation()
        {
            ShowArmature();
        }

        private void ShowArmature()
        {
            //start delay
            StartCoroutine(StartDialogue());
        }

        protected override void ReadData()
        {
            base.ReadData();

            // Six alternating sides, one per line; StartDialogue turns LEFT into false and RIGHT
            // into true.
            DD[] direction = 
            {
                DD.LEFT,
                DD.RIGHT
                ,DD.LEFT
                ,DD.RIGHT
                ,DD.LEFT
                ,DD.RIGHT
            };

            _direction = direction.ToList<DD>();
        }

        protected override IEnumerator StartDialogue()
        {
			yield return new WaitForSeconds(0.3f);

            SoundTimeLinePlayer.TimeLineData data = _datas[0];
            _datas.RemoveAt(0);
            // Position of the line just taken, counted from 1. After removing the first of N
            // lines, N - (N - 1) = 1.
            int currentOrder = _totalDialogueCount - _datas.Count;

            // Lines from the third onward also play a splash.
            if(currentOrder > 2)
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/LV5/splash", 1f, 0.2f);
            }


            CheckRoleAnimation(data);
            
            bool dir = _direction[0] == DD.LEFT ? false : true;
            _direction.RemoveAt(0);

            float time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () => {
            });
            // Waits for the length returned for the voice, plus half a second.
            yield return new WaitForSeconds(time + 0.5f);
        }

        private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            // The animation state name is the file path without its first three characters, so
            // "ab/name" gives "name".
            string animationName = data.filePath.Substring(3);

            int currentOrder = _totalDialogueCount - _datas.Count;
            // Computed after the removal, so this matches the order in StartDialogue; the first
            // line also plays the door sound.
            if(currentOrder == 1)
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/LV5/dooropen", 1f, 1f);
            }

            float crossFadeTime = 0.1f;

            mainArmature.animator.CrossFade(animationName, crossFadeTime);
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
            base.OnStoryFinish();
        }

	}

}
