/*
 * Holds the completion and touch flags that UGUIDrag checks. For a click tool, it forwards a
 * pointer click to the CollisionTriggerTool's onClick, passing the tool itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIToolCompleteCheck : MonoBehaviour, IPointerClickHandler
{
	public bool Complete;
	public bool clickTool;
	public bool touchEnable = true;

	public void SetTouchEnable(bool enable)
	{
		touchEnable = enable;
	}

	/// <summary>
	/// Marking the object complete also turns touch off and shows a child named Done, if there is
	/// one.
	/// </summary>
	void OnComplete()
	{
		Complete = true;
		touchEnable = false;
		Transform done = transform.Find("Done");
		if (done) done.gameObject.SetActive(true);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!touchEnable || !clickTool) return;
		CollisionTriggerTool tool = GetComponent<CollisionTriggerTool>();
		tool.onClick.Invoke(tool);
	}
}
