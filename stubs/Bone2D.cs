// Stand-in for the Bone2D skeleton-animation player: an Armature drives its Animator by state name, Slots switch displays.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bone2D
{
	public class Armature : MonoBehaviour
	{
		public Animator animator;
		public List<string> anims = new List<string>();
		Color _color = Color.white;
		string _state;
		Action _callBack;

		public Color color
		{
			get => _color;
			set
			{
				_color = value;
				foreach (Slot s in GetComponentsInChildren<Slot>(true)) s.color = value;
			}
		}

		public string sortingLayerName
		{
			set { foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true)) r.sortingLayerName = value; }
		}

		void Awake()
		{
			if (animator == null) animator = GetComponent<Animator>();
		}

		public void PlayAnimation(string name, Action callBack = null, float crossFade = 0)
		{
			_state = name;
			_callBack = callBack;
			if (crossFade > 0) animator.CrossFade(name, crossFade);
			else animator.Play(name);
		}

		public void PlayAnimation(string name, float crossFade) => PlayAnimation(name, null, crossFade);
		public void PlayAnimationByIndex(int index, Action callBack = null, float crossFade = 0) => PlayAnimation(anims[index], callBack, crossFade);
		public void PlayAnimationByIndex(int index, float crossFade) => PlayAnimation(anims[index], null, crossFade);

		void Update()
		{
			if (_callBack == null) return;
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
			if (!info.IsName(_state) || info.normalizedTime < 1) return;
			Action callBack = _callBack;
			_callBack = null;
			callBack();
		}
	}

	public class Slot : MonoBehaviour
	{
		Color _color = Color.white;
		int _displayIndex = -1;

		public int displayIndex
		{
			get => _displayIndex;
			set
			{
				_displayIndex = value;
				for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(i == value);
			}
		}

		public Color color
		{
			get => _color;
			set
			{
				_color = value;
				foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true)) r.color = value;
			}
		}

		void Awake()
		{
			for (int i = transform.childCount - 1; i >= 0; i--)
				if (transform.GetChild(i).gameObject.activeSelf) _displayIndex = i;
		}
	}
}
