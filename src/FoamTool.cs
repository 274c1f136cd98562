/*
 * Tool that lays foam. On every third frame of hovering it adds a Foam sprite at the trigger
 * point, under the current target. onDone fires when the foamToDone-th sprite is placed, and no
 * more are added after that.
 */
using UnityEngine;
using UnityEngine.Events;

public class FoamTool : CollisionTriggerTool
{
	public UnityEvent<FoamTool> onDone = new UnityEvent<FoamTool>();
	public Sprite foamSprite;
	public int foamToDone = 30;
	private int _frames;
	private int _foamCount;

	protected override void Hover()
	{
		base.Hover();
		if (_foamCount >= foamToDone || ++_frames % 3 != 0) return;
		GameObject foam = new GameObject("Foam");
		foam.transform.SetParent(currentCollider.transform);
		foam.transform.position = drager.triggerPos.position;
		foam.AddComponent<SpriteRenderer>().sprite = foamSprite;
		if (++_foamCount == foamToDone) onDone.Invoke(this);
	}
}
