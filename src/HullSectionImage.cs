/*
 * Holds one hull cell's UI image, plus its unserialized hull type and offset.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HullSectionImage: MonoBehaviour {
	public UnityEngine.UI.Image image;
	[System.NonSerialized]
	public HullSection.HullType hullType;
	[System.NonSerialized]
	public Vector2 offset;

}
