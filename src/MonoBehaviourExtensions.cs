using System.Reflection;
using UnityEngine;

public static class MonoBehaviourExtensions
{
	// True when the behaviour's class (or a base class) declares a method of that name, public or not,
	// as Unity finds its message methods.
	public static bool HasMethod(this MonoBehaviour behaviour, string methodName)
	{
		for (System.Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
			if (type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null)
				return true;
		}
		return false;
	}
}
