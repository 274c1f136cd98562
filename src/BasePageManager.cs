/*
 * Holds one static string-keyed dictionary that every page manager and any other code share for
 * the whole run, across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class BasePageManager : MonoBehaviour
{
	public static Dictionary<string, object> sharedData = new Dictionary<string, object>();
}
