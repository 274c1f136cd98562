/*
 * Marks a view preloaded one frame after StartPreLoad, then raises OnPreloaded. Popups poll
 * isPreloaded through BasePopUp.checkViewLoaded. A subclass that overrides PreLoadComplete has to
 * call the base method for the event to fire.
 */
using System;
using System.Collections;
using UnityEngine;

public class BaseView : MonoBehaviour
{
	public event Action OnPreloaded;
	[HideInInspector]
	public bool isPreloaded;

	public void StartPreLoad()
	{
		StartCoroutine(PreLoad());
	}

	private IEnumerator PreLoad()
	{
		yield return null;
		isPreloaded = true;
		PreLoadComplete();
	}

	protected virtual void PreLoadComplete()
	{
		if (OnPreloaded != null)
			OnPreloaded();
	}

	protected virtual void OnDestroy() { }

	protected IEnumerator DelayCallBack(float seconds, Action callBack)
	{
		yield return new WaitForSeconds(seconds);
		callBack();
	}
}
