/*
 * Contract for an animated Vector3 that can be reset and stepped.
 */
using UnityEngine;

public interface ISimpleAnimVector3
{
	Vector3 value{get;set;}
	void Reset();
	void Update();
}
