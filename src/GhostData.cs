/*
 * Holds one recorded sample of a car's pose and whether it had reached the goal.
 */
using System;
using UnityEngine;

[Serializable]
public class GhostData
{
	public Vector3 position;
	public Quaternion rotation;
	public bool inGoal;
}
