/*
 * Wraps gamepads reported by a native input plugin as managed objects and relays its connect,
 * disconnect, user-change and button events to static C# events. Begin sizes a static slot array
 * to the plugin's maximum, then registers static callbacks. The plugin calls Native_OnDidConnect
 * with a slot index, which builds a type-specific subclass and stores it there; later callbacks
 * look gamepads up by slot or by native pointer. Instance members forward straight to the plugin
 * with the stored native pointer, so every query reflects current native state. The subclasses
 * only add button index enums for their controller layouts.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace atrophy
{
	public class Gamepad
	{
		/// <summary>
		/// Values follow declaration order from Invalid = 0, so Xbox = 1 and Generic = 12. They
		/// must match the integers NativeGamepad_GetType returns, since those are cast directly to
		/// this enum.
		/// </summary>
		public enum Type
		{
			Invalid = 0,
			Xbox,
			WiiPad,
			WiiRemote,
			Dualshock3,
			Sixense,
			Vita,
			Dualshock4,
			Ios,
			IosExtended,
			Steam,
			SdlGameController,
			Generic
		}

		/// <summary>
		/// Delegate types matching native signatures, marked Cdecl where declared, so they can be
		/// marshalled to and from function pointers; DeviceCallback and ButtonCallback are the
		/// types handed to the plugin's setters.
		/// </summary>
		private class NativeDecl
		{
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate void SetDeviceCallback(DeviceCallback callback);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate void SetButtonCallback(ButtonCallback callback);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate byte GetButtonAt(IntPtr nativePtr, int index);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate void SetJoystickButtonEmulation(IntPtr nativePtr, int joystickIndex,
			                                                int upIndex, int downIndex, int leftIndex, int rightIndex);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate void EnableJoystickButtonEmulation(IntPtr nativePtr, int joystickIndex,
					bool enabled, float halfAngleThreshold);

			public delegate void DeviceCallback (int index, IntPtr nativePtr);

			public delegate void ButtonCallback (IntPtr nativePtr, int buttonIndex, uint alias);
		}

		#region NATIVE

		[DllImport("atrophy_steam")]
		private static extern int NativeInput_GetMaxGamepads ();

		[DllImport("atrophy_steam")]
		private static extern int NativeInput_GetNumConnectedGamepads ();

		[DllImport("atrophy_steam")]
		private static extern bool NativeInput_IsGamepadConnectedAt(int index);

		[DllImport("atrophy_steam")]
		private static extern IntPtr NativeInput_GetGamepadAt (int index);

		[DllImport("atrophy_steam")]
		private static extern void NativeInput_SetOnGamepadDidConnect(NativeDecl.DeviceCallback callback);

		[DllImport("atrophy_steam")]
		private static extern void NativeInput_SetOnGamepadWillDisconnect(NativeDecl.DeviceCallback callback);

		[DllImport("atrophy_steam")]
		private static extern void NativeInput_SetOnGamepadDidChangeUser(NativeDecl.DeviceCallback callback);

		[DllImport("atrophy_steam")]
		private static extern void NativeInput_SetOnGamepadButtonDown(NativeDecl.ButtonCallback callback);

		[DllImport("atrophy_steam")]
		private static extern void NativeInput_SetOnGamepadButtonUp(NativeDecl.ButtonCallback callback);

		[DllImport("atrophy_steam")]
		private static extern int NativeGamepad_GetType (IntPtr nativePtr);

		[DllImport("atrophy_steam")]
		private static extern int NativeGamepad_GetIndex (IntPtr nativePtr);

		[DllImport("atrophy_steam")]
		private static extern int NativeGamepad_GetNumJoysticks (IntPtr nativePtr);

		[DllImport("atrophy_steam")]
		private static extern NativeVector2 NativeGamepad_GetJoystickAt (IntPtr nativePtr, int index);

		[DllImport("atrophy_steam")]
		private static extern void NativeGamepad_SetJoystickDeadzone (IntPtr nativePtr, int index, float deadzone);

		[DllImport("atrophy_steam")]
		private static extern void NativeGamepad_SetJoystickButtonEmulation (IntPtr nativePtr, int joystickIndex, int upIndex, int downIndex, int leftIndex, int rightIndex);

		[DllImport("atrophy_steam")]
		private static extern void NativeGamepad_EnableJoystickButtonEmulation (IntPtr nativePtr, int joystickIndex, bool enabled, float halfAngleThreshold);

		[DllImport("atrophy_steam")]
		private static extern int NativeGamepad_GetNumButtons (IntPtr nativePtr);

		[DllImport("atrophy_steam")]
		private static extern byte NativeGamepad_GetButtonAt (IntPtr nativePtr, int index);

		[DllImport("atrophy_steam")]
		private static extern uint NativeGamepad_GetButtonAliasAt (IntPtr nativePtr, int index);

		[DllImport("atrophy_steam")]
		private static extern void NativeGamepad_SetButtonAlias (IntPtr nativePtr, int index, uint alias);

		[DllImport("atrophy_steam")]
		private static extern void NativeGamepad_SetButtonThreshold (IntPtr nativePtr, int index, byte threshold);

		[DllImport("atrophy_steam")]
		private static extern int NativeGamepad_GetNumMotors (IntPtr nativePtr);

		[DllImport("atrophy_steam")]
		private static extern void NativeGamepad_SetMotorAt (IntPtr nativePtr, int index, float intensity);

		#endregion

		public delegate void ButtonNotification(Gamepad gamepad, int buttonIndex, uint alias);

		/// <summary>
		/// MonoPInvokeCallback lets ahead-of-time compiled builds marshal this static method as a
		/// native callback.
		/// </summary>
		[AOT.MonoPInvokeCallback(typeof(NativeDecl.DeviceCallback))]
		static void Native_OnDidConnect(int index, IntPtr nativePtr)
		{
			// The reported type decides which subclass is created; types without their own class,
			// such as Vita or Generic, fall back to a plain Gamepad.
			var type = (Gamepad.Type) NativeGamepad_GetType (nativePtr);
			Gamepad gamepad;

			switch (type) {
			case Gamepad.Type.Xbox:
				gamepad = new XboxGamepad (nativePtr);
				break;
			case Gamepad.Type.Dualshock3:
				gamepad = new Dualshock3 (nativePtr);
				break;
			case Gamepad.Type.Dualshock4:
				gamepad = new Dualshock4 (nativePtr);
				break;
			case Gamepad.Type.SdlGameController:
				gamepad = new SdlGameController (nativePtr);
				break;
			default:
				gamepad = new Gamepad (nativePtr);
				break;
			}

			Debug.Log ("atrophy: connected gamepad @ " + index + ": ptr " + nativePtr + ", type " + type);
			// The slot index comes from the plugin and must be below the array length set in
			// Begin; a connect on an occupied slot replaces the earlier object. It is stored
			// before the event fires, so handlers can already reach it through GetGamepadAt.
			sGamepads [index] = gamepad;
			if (OnDeviceConnected != null)
				OnDeviceConnected (gamepad);
		}

		[AOT.MonoPInvokeCallback(typeof(NativeDecl.DeviceCallback))]
		static void Native_OnWillDisconnect(int index, IntPtr nativePtr)
		{
			Debug.Log ("atrophy: disconnecting gamepad @ " + index);
			// Raised while the slot still holds the gamepad, so handlers get the object before it
			// is cleared; if nothing was stored at that index they receive null.
			if(OnDeviceWillDisconnect != null)
				OnDeviceWillDisconnect (sGamepads[index]);
			sGamepads [index] = null;
		}

		[AOT.MonoPInvokeCallback(typeof(NativeDecl.DeviceCallback))]
		static void Native_OnUserDidChange(int index, IntPtr nativePtr)
		{
			Debug.Log ("atrophy: user did change on gamepad @ " + index);
			if(OnUserDidChange != null)
				OnUserDidChange (sGamepads [index]);
		}

		[AOT.MonoPInvokeCallback(typeof(NativeDecl.ButtonCallback))]
		static void Native_OnButtonDown (IntPtr nativePtr, int button, uint alias)
		{
			if(OnButtonDown != null) {
				// Found by a linear scan over the slots and null when no stored gamepad has this
				// pointer; the lookup is skipped entirely when nobody subscribes.
				var gamepad = Gamepad.GetGamepadWithNativePtr (nativePtr);
				OnButtonDown (gamepad, button, alias);
			}
		}

		[AOT.MonoPInvokeCallback(typeof(NativeDecl.ButtonCallback))]
		static void Native_OnButtonUp (IntPtr nativePtr, int button, uint alias)
		{
			if(OnButtonUp != null) {
				var gamepad = Gamepad.GetGamepadWithNativePtr (nativePtr);
				OnButtonUp (gamepad, button, alias);
			}
		}

		public static event Action<Gamepad> OnDeviceConnected;
		public static event Action<Gamepad> OnDeviceWillDisconnect;
		public static event Action<Gamepad> OnUserDidChange;

		public static event ButtonNotification OnButtonDown;
		public static event ButtonNotification OnButtonUp;

		/// <summary>
		/// Indexed by the plugin's slot index, with null entries for empty slots. It is null before
		/// Begin and after End, so the static lookups need Begin to have run.
		/// </summary>
		static Gamepad[] sGamepads;

		public IntPtr nativePtr { get { return mNativePtr; } }

		/// <summary>
		/// These properties call into the plugin on every read instead of caching.
		/// </summary>
		public Type type { get { return (Type) NativeGamepad_GetType (mNativePtr); } }
		public int index { get { return NativeGamepad_GetIndex (mNativePtr); } }

		public int numJoysticks { get { return NativeGamepad_GetNumJoysticks (mNativePtr); } }

		public Vector2 GetJoystickAt(int index)
		{
			// The native struct is turned into a Unity Vector2 by an explicit cast.
			return (Vector2) NativeGamepad_GetJoystickAt (mNativePtr, index);
		}

		public void SetJoystickDeadzone(int index, float deadzone)
		{
			NativeGamepad_SetJoystickDeadzone (mNativePtr, index, deadzone);
		}

		public void SetJoystickButtonEmulation(int joystickIndex, int upIndex, int downIndex, int leftIndex, int rightIndex)
		{
			NativeGamepad_SetJoystickButtonEmulation (mNativePtr, joystickIndex, upIndex, downIndex, leftIndex, rightIndex);
		}

		/// <summary>
		/// The default of -1 is forwarded unchanged to the plugin.
		/// </summary>
		public void EnableJoystickButtonEmulation(int joystickIndex, bool enabled, float halfAngleThreshold = -1f)
		{
			NativeGamepad_EnableJoystickButtonEmulation (mNativePtr, joystickIndex, enabled, halfAngleThreshold);
		}

		public int numButtons { get { return NativeGamepad_GetNumButtons (mNativePtr); } }

		public byte GetButtonAt(int index)
		{
			return NativeGamepad_GetButtonAt (mNativePtr, index);
		}

		public uint GetButtonAliasAt(int index)
		{
			return NativeGamepad_GetButtonAliasAt (mNativePtr, index);
		}

		public void SetButtonAlias(int index, uint alias)
		{
			NativeGamepad_SetButtonAlias (mNativePtr, index, alias);
		}

		public void SetButtonThreshold(int index, byte threshold)
		{
			NativeGamepad_SetButtonThreshold (mNativePtr, index, threshold);
		}

		public int numMotors { get { return NativeGamepad_GetNumMotors (mNativePtr); } }

		public void SetMotorAt(int index, float intensity)
		{
			NativeGamepad_SetMotorAt (mNativePtr, index, intensity);
		}

		/// <summary>
		/// Identifies the device to the plugin; GetGamepadWithNativePtr compares stored gamepads
		/// against it.
		/// </summary>
		IntPtr mNativePtr;

		protected Gamepad (IntPtr nativePtr)
		{
			mNativePtr = nativePtr;
		}

		public static void Begin()
		{
			// The slot array must exist before the callbacks are registered, because
			// Native_OnDidConnect writes into it as soon as the plugin reports a device.
			InitPlugin ();

			sGamepads = new Gamepad[NativeInput_GetMaxGamepads()];
			ConfigureCallbacks ();
		}

		public static void End()
		{
			// Drops every managed gamepad object before the finalize hook runs.
			sGamepads = null;
			FinalizePlugin ();
		}

		public static Gamepad GetGamepadAt(int index)
		{
			return sGamepads [index];
		}

		public static Gamepad GetGamepadWithNativePtr(IntPtr nativePtr)
		{
			// Scans from slot 0 and returns the first match.
			for (var i = 0; i < sGamepads.Length; ++i) {
				var gamepad = sGamepads [i];
				if (gamepad != null && gamepad.nativePtr == nativePtr)
					return gamepad;
			}
			return null;
		}

		public static int maxConnected
		{
			// Read from the plugin each time; Begin uses the same call to size sGamepads.
			get { return NativeInput_GetMaxGamepads (); }
		}

		public static int numConnected
		{
			get { return NativeInput_GetNumConnectedGamepads (); }
		}

		// kept in fields so the garbage collector cannot reclaim them while native code holds them
		static readonly NativeDecl.DeviceCallback sDidConnect = Native_OnDidConnect, sWillDisconnect = Native_OnWillDisconnect,
			sUserDidChange = Native_OnUserDidChange;
		static readonly NativeDecl.ButtonCallback sButtonDown = Native_OnButtonDown, sButtonUp = Native_OnButtonUp;

		/// <summary>
		/// Passes the delegates held in the static fields above rather than creating new ones, so
		/// the pointers the plugin keeps stay tied to live objects.
		/// </summary>
		static void ConfigureCallbacks()
		{
			NativeInput_SetOnGamepadDidConnect (sDidConnect);
			NativeInput_SetOnGamepadWillDisconnect (sWillDisconnect);
			NativeInput_SetOnGamepadDidChangeUser (sUserDidChange);
			NativeInput_SetOnGamepadButtonDown (sButtonDown);
			NativeInput_SetOnGamepadButtonUp (sButtonUp);
		}

		/// <summary>
		/// Empty hooks called at the start of Begin and the end of End.
		/// </summary>
		static void InitPlugin()
		{}

		static void FinalizePlugin()
		{}
	}


	public class XboxGamepad : Gamepad
	{
		/// <summary>
		/// Zero-based in declaration order, so A = 0 and RightTrigger = 16, and MAX is 17, the
		/// button count.
		/// </summary>
		public enum ButtonIndex
		{
			A,
			B,
			X,
			Y,
			// bumpers
			LeftShoulder,
			RightShoulder,
			// thumbsticks
			LeftStick,
			RightStick,
			// menu buttons
			Start,
			Back,
			Guide, // big X button, scarequotes for guide
			// d-pad
			Up,
			Down,
			Left,
			Right,
			// triggers
			LeftTrigger,
			RightTrigger,
			MAX
		}

		public XboxGamepad (IntPtr nativePtr) : base (nativePtr) {}
	}

	public class Dualshock3 : Gamepad
	{
		/// <summary>
		/// Cross = 0 through R2 = 16, giving MAX = 17, with L1 and R1 at 4 and 5 and the d-pad at
		/// 11 to 14.
		/// </summary>
		public enum ButtonIndex
		{
			Cross,
			Circle,
			Square,
			Triangle,
			L1,
			R1,
			L3,
			R3,
			Start,
			Select,
			PS,
			Up,
			Down,
			Left,
			Right,
			L2,
			R2,
			MAX
		}

		public Dualshock3 (IntPtr nativePtr) : base (nativePtr) {}
	}

	public class Dualshock4 : Gamepad
	{
		/// <summary>
		/// Laid out differently from Dualshock3: the d-pad takes 4 to 7 and L1 is 8, and with
		/// Touchpad and PS added MAX is 18.
		/// </summary>
		public enum ButtonIndex
		{
			Cross,
			Circle,
			Square,
			Triangle,
			// d-pad
			Up,
			Down,
			Left,
			Right,
			// triggers
			L1,
			R1,
			L2,
			R2,
			// joysticks
			L3,
			R3,
			// function buttons
			Options,
			Share,
			// PS4-exclusives
			Touchpad,
			PS,
			// nothing
			MAX
		}

		public Dualshock4 (IntPtr nativePtr) : base (nativePtr) {}
	}

	public class SdlGameController : Gamepad
	{
		/// <summary>
		/// Same order as XboxGamepad.ButtonIndex, so MAX is 17 here too.
		/// </summary>
		public enum ButtonIndex
		{
			A,
			B,
			X,
			Y,
			// bumpers
			LeftShoulder,
			RightShoulder,
			// thumbsticks
			LeftStick,
			RightStick,
			// menu buttons
			Start,
			Back,
			Guide, // big X button, scarequotes for guide
			// d-pad
			Up,
			Down,
			Left,
			Right,
			// triggers
			LeftTrigger,
			RightTrigger,
			MAX
		}

		public SdlGameController (IntPtr ptr) : base(ptr) {}
	}
}
