using UnityEngine;

/// <summary>
/// A value that follows its target at no more than maxSpeed units per second.
/// </summary>
public class ChaseFloat
{
	public float maxSpeed;
	public float value;
	public float target;

	public void Update(float dt)
	{
		value = Mathf.MoveTowards(value, target, maxSpeed * dt);
	}
}
