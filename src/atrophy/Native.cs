/*
 * Declares delegate types matching native function signatures under the C calling convention, so
 * function pointers can cross between managed and native code. Most take an opaque IntPtr handle
 * and an int index, then either return one value or set one.
 */
using System;
using System.Runtime.InteropServices;

namespace atrophy
{
	public static class Native
	{
		/// <summary>
		/// A delegate passed to native code must stay referenced on the managed side while native
		/// code may call it, or the garbage collector can reclaim it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void Action();

		/// <summary>
		/// A bool return marshals by default as a four-byte Win32 BOOL, where zero is false.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool GetBoolForIndex(int index);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool GetBoolForPointer(IntPtr nativePtr);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool GetBoolForPointerIndex(IntPtr nativePtr, int index);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate float GetFloatForPointerIndex(IntPtr nativePtr, int index);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int GetInt();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int GetIntForPointer(IntPtr ptr);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr GetPointerForIndex(int index);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr GetPointerForPointer(IntPtr nativePtr);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr GetPointerForPointerIndex(IntPtr nativePtr, int index);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate uint GetUintForPointerIndex(IntPtr nativePtr, int index);

		/// <summary>
		/// NativeVector2 passes by value, so its managed layout must match the native struct.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate NativeVector2 GetVector2ForPointerIndex(IntPtr nativePtr, int index);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void IntAction(int number);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void PointerAction(IntPtr nativePtr);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void SetByteOnPointerIndex(IntPtr nativePtr, int index, byte value);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void SetFloatOnPointerIndex(IntPtr nativePtr, int index, float value);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void SetIntForPointer(IntPtr ptr, int value);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void SetUintOnPointerIndex(IntPtr nativePtr, int index, uint value);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void SetVector2ForPointerIndex(IntPtr nativePtr, int index, NativeVector2 value);
	}
}
