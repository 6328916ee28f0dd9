using System.Runtime.InteropServices;
using UnityEngine;

namespace atrophy
{
	/// <summary>
	/// Two floats passed by value across the native boundary, laid out as the plugin's vector.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NativeVector2
	{
		public float x;
		public float y;

		public static implicit operator Vector2(NativeVector2 v)
		{
			return new Vector2(v.x, v.y);
		}
	}
}
