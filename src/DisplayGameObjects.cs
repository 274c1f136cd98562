/*
 * Extension that returns a GameObject's index among its siblings, the number WireBar's options are
 * told apart by.
 */
using UnityEngine;

public static class DisplayGameObjects
{
	public static int GetIndexInParent(this GameObject go)
	{
		return go.transform.GetSiblingIndex();
	}
}
