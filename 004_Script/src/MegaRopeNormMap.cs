/*
 * Serializable holder for a single array of face indices.
 */
using UnityEngine;

[System.Serializable]
public class MegaRopeNormMap
{
	public int[] faces;
}
