/*
 * Base for popups. Start reads the container's scale and shrinks it to zero, then waits while
 * checkViewLoaded is set but not yet preloaded. It then calls OnStart and tweens back to the
 * original scale with an OutBack ease, calling OnShow when done. Close calls OnClose, shrinks the
 * container over 0.3 s and destroys the whole object one second later. Show instantiates a prefab
 * from Resources under the given parent, or under the object named Canvas.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public abstract class BasePopUp : MonoBehaviour
{
	public Transform container;
	public BaseView checkViewLoaded;

	protected virtual IEnumerator Start()
	{
		Vector3 scale = container.localScale;
		container.localScale = Vector3.zero;
		while (checkViewLoaded != null && !checkViewLoaded.isPreloaded)
			yield return null;
		OnStart();
		container.DOScale(scale, 0.3f).SetEase(Ease.OutBack).OnComplete(OnShow);
	}

	protected virtual void OnStart() { }

	protected virtual void OnShow() { }

	protected virtual void OnClose() { }

	protected abstract void OnUnlockContents();

	public void Close()
	{
		OnClose();
		container.DOScale(0f, 0.3f).SetEase(Ease.InBack);
		StartCoroutine(DestroyLater());
	}

	private IEnumerator DestroyLater()
	{
		yield return new WaitForSeconds(1f);
		Destroy(gameObject);
	}

	public static T Show<T>(string prefabName, Transform parent = null) where T : BasePopUp
	{
		GameObject go = Instantiate(Resources.Load<GameObject>(prefabName), parent != null ? parent : GameObject.Find("Canvas").transform);
		return go.GetComponent<T>();
	}
}
