/*
 * Loads a native library at runtime and resolves functions from it. It picks the Windows, macOS or
 * PS4 loader by checking Unity's current platform in that order. Load wraps the raw handle in an
 * instance, or returns null when the platform loader leaves the handle at zero. GetFunction and
 * Unload then reuse that stored handle with the same platform choice. On a platform matching none
 * of the three checks, Load touches nothing and returns null.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace atrophy
{
	public class DynamicLibrary
	{
		#region WINDOWS_H
		/// <summary>
		/// SetLastError lets LoadWindows read the failure code through Marshal.GetLastWin32Error
		/// after LoadLibrary returns.
		/// </summary>
		[DllImport("kernel32", SetLastError = true)]
		static extern IntPtr LoadLibrary(string name);
		[DllImport("kernel32")]
		static extern bool FreeLibrary(IntPtr handle);
		[DllImport("kernel32")]
		static extern IntPtr GetProcAddress(IntPtr libraryHandle, string procName);
		[DllImport("kernel32")]
		static extern uint GetLastError();
		#endregion

		#region MAC_H
		#region MAC_SO
		[DllImport("dl")]
		static extern IntPtr dlopen(string path, int mode);
		[DllImport("dl")]
		static extern int dlclose(IntPtr handle);
		[DllImport("dl")]
		static extern IntPtr dlsym(IntPtr libraryHandle, string procName);
		[DllImport("dl")]
		static extern IntPtr dlerror();
		#endregion
		#endregion

		#region PS4_H
		[DllImport("atrophy_ps4")]
		static extern int LoadModule([MarshalAs(UnmanagedType.LPStr)]string name);
		[DllImport("atrophy_ps4")]
		static extern void UnloadModule(int handle);
		[DllImport("atrophy_ps4")]
		static extern IntPtr FindSymbol(int module, [MarshalAs(UnmanagedType.LPStr)]string name);
		#endregion

		/// <summary>
		/// Raw loader handle; on PS4 it carries the integer module id rather than a pointer, and it
		/// is zero after Unload.
		/// </summary>
		IntPtr mHandle;

		private DynamicLibrary(IntPtr ptr)
		{
			mHandle = ptr;
		}

		public void Unload ()
		{
			if(windows)
				UnloadWindows();
			else if(osx)
				UnloadOSX();
			else if(ps4)
				UnloadPS4();
			// Cleared whichever branch ran, and only after it, because the unload helpers read
			// mHandle themselves.
			mHandle = IntPtr.Zero;
		}

		/// <summary>
		/// T must be a delegate type describing the native signature; the caller casts the returned
		/// Delegate. If the symbol lookup fails, or no platform matches, funcPtr is still zero when
		/// it reaches the marshal call.
		/// </summary>
		public System.Delegate GetFunction<T>(string procName) where T : class
		{
			IntPtr funcPtr = new IntPtr();

			if(windows)
				GetFunctionWindows(ref funcPtr, procName);
			else if(osx)
				GetFunctionOSX(ref funcPtr, procName);
			else if(ps4)
				GetFunctionPS4(ref funcPtr, procName);

			return Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(T));
		}

		public static DynamicLibrary Load(string name)
		{
			IntPtr handle = new IntPtr();

			if(windows)
				LoadWindows(ref handle, name);
			else if(osx)
				LoadOSX(ref handle, name);
			else if(ps4)
				LoadPS4(ref handle, name);

			if(handle == IntPtr.Zero)
				return null;
			return new DynamicLibrary(handle);
		}

		#region COMMON

		static bool windows
		{
			get
			{
				return Application.platform == RuntimePlatform.WindowsPlayer
					|| Application.platform == RuntimePlatform.WindowsEditor;
			}
		}

		void UnloadWindows()
		{
			if(!FreeLibrary(mHandle))
				Debug.LogError ("failed to unload library");
		}

		void GetFunctionWindows(ref IntPtr ptr, string procName)
		{
			ptr = GetProcAddress (mHandle, procName);
		}

		static void LoadWindows (ref IntPtr handle, string name)
		{
			handle = LoadLibrary (name);
			if(handle == IntPtr.Zero)
				Debug.LogError ("failed to load library " + name + ": " + Marshal.GetLastWin32Error());
		}

		#endregion

		#region OSX

		static bool osx
		{
			get
			{
				return Application.platform == RuntimePlatform.OSXPlayer
					|| Application.platform == RuntimePlatform.OSXEditor;
			}
		}

		void UnloadOSX()
		{
			var ret = dlclose(mHandle);
			if(ret != 0)
				Debug.LogError ("failed to unload dylib (" + ret + "): " + GetErrorOSX());
		}

		void GetFunctionOSX(ref IntPtr ptr, string procName)
		{
			ptr = dlsym (mHandle, procName);
		}

		static void LoadOSX (ref IntPtr handle, string name)
		{
			int flags = 0;
			// In a player the bundle is looked up under the application's data folder, while the
			// editor uses a path relative to the current directory.
			string path = Application.dataPath + "/MacOS/" + name + ".bundle/Contents/MacOS/" + name;
			if(Application.isEditor)
				path = name + ".bundle/Contents/MacOS/" + name;
			
			handle = dlopen (path, flags);
		}

		static string GetErrorOSX ()
		{
			// dlerror reports the most recent dl failure, or zero when none is pending, hence the
			// fallback text.
			var err = dlerror ();
			if(err != IntPtr.Zero)
				return Marshal.PtrToStringAnsi(err);
			return "unknown";
		}

		#endregion

		#region PS4
		static bool ps4
		{
			get
			{
				return Application.platform == RuntimePlatform.PS4;
			}
		}

		static void LoadPS4 (ref IntPtr handle, string name)
		{
			var moduleName = name + ".prx";
			int module = LoadModule (moduleName);
			// LoadModule signals failure with a non-positive result, which is logged as is; a
			// positive module id is stored in the IntPtr so Load's single zero check works for
			// every platform.
			if (module <= 0) {
				Debug.LogError ("failed to load module " + name + ": " + module);
				handle = IntPtr.Zero;
			} else {
				handle = new IntPtr (module);
			}
		}
		void UnloadPS4 ()
		{
			// Converts the stored id back to the int that LoadPS4 put into the handle.
			UnloadModule (mHandle.ToInt32());
		}
		void GetFunctionPS4 (ref IntPtr ptr, string procName)
		{
			ptr = FindSymbol (mHandle.ToInt32(), procName);
		}
		#endregion
	}
}
