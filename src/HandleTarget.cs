/*
 * Component that carries one free integer and one float on its object, for other scripts to set
 * and read.
 */
using UnityEngine;

public class HandleTarget : MonoBehaviour
{
	public int userInteger;
	public float userFloat;
}
