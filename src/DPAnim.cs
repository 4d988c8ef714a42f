/*
 * Serializable holder of a name, texture list, repeat flag and time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DPAnim
{
	public string name;
	public List<Texture2D> imgList;
	public bool repeat = true;
	public float time = 0.2f;
}
