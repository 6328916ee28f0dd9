using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace atrophy
{
// this is the main interface to steamworks on the C# side
public class User {
    /// <summary>
    /// Delegate signatures exchanged with the native plugin. Every callback passes the native user
    /// pointer, which is the key into sUserMap.
    /// </summary>
    private class NativeDecl {
        // used for all simple callbacks
        public delegate void UserCallback( IntPtr user );

        // gets / sets
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AchievementAction( IntPtr user, IntPtr ach );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetBoolForUserAchievement( IntPtr user, IntPtr ach );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetUserCallback( UserCallback callback );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SelectSaveDevice( IntPtr user, Int32 requiredSize );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetSaveFileBool( IntPtr user, IntPtr file );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr GetSaveFileWithPointer( IntPtr user, IntPtr arg );
    }

    /// <summary>
    /// These are raised from the native callbacks below. Login fires once the user is in sUserMap
    /// and sUsers, and logout fires before the user is removed from them.
    /// </summary>
    public static System.Action<User> OnUserDidLogIn;
    public static System.Action<User> OnUserWillLogOut;
    public static System.Action<User> OnSaveDeviceDidSelect;
    public static System.Action<User> OnSaveDeviceFailedToSelect;

    // channel and online ids can apparently be up to 100 bytes long
    // that's ridiculous, so while I'm sure we won't run into issues, 
    // I've made no attempt to support that stuff
    [StructLayout(LayoutKind.Sequential)]
    public struct OnlineID {
        /// <summary>
        /// The id is marshalled as a single unsigned 64-bit value, so the native side must lay it
        /// out in exactly 8 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.U8)]
        private UInt64 value;
    };

    // native cached user pointer 
    IntPtr mNativePtr;
    /// <summary>
    /// Keyed by native file pointer so every lookup of the same file returns the same SaveFile
    /// object. Entries leave only on a successful delete through this user.
    /// </summary>
    Dictionary<IntPtr, SaveFile> mSaveFileMap;

    // cached list of users
    static Dictionary<IntPtr, User> sUserMap;
    /// <summary>
    /// Indexed by the native user index and sized to the native maximum. A slot is null while no
    /// user is logged in there.
    /// </summary>
    static User[] sUsers;

    // native social declarations
    [DllImport ("atrophy_steam")]
    private static extern Int32 NativeSocial_GetMaxUsers();

    [DllImport ("atrophy_steam")]
    private static extern System.IntPtr NativeSocial_GetUserAt( Int32 index );

	[DllImport ("atrophy_steam")]
	private static extern void NativeSocial_SetOnUserDidLogIn( NativeDecl.UserCallback callback );

	[DllImport ("atrophy_steam")]
	private static extern void NativeSocial_SetOnUserWillLogOut( NativeDecl.UserCallback callback );

	[DllImport ("atrophy_steam")]
	private static extern void NativeSocial_SetOnSaveDeviceLost( NativeDecl.UserCallback callback );

	[DllImport ("atrophy_steam")]
	private static extern void NativeSocial_SetOnSaveDeviceDidSelect( NativeDecl.UserCallback callback );

	[DllImport ("atrophy_steam")]
	private static extern void NativeSocial_SetOnSaveDeviceFailedToSelect( NativeDecl.UserCallback callback );

    // native user declarations
    [DllImport ("atrophy_steam")]
    private static extern System.IntPtr NativeUser_GetName( System.IntPtr nativePtr );

    [DllImport ("atrophy_steam")]
    private static extern bool NativeUser_IsOnline( System.IntPtr nativePtr );

    [DllImport ("atrophy_steam")]
    private static extern Int32 NativeUser_GetIndex( System.IntPtr nativePtr );

    [DllImport ("atrophy_steam")]
    private static extern bool NativeUser_HasUnlockedAchievement( System.IntPtr userPtr, System.IntPtr achievementPtr );

    [DllImport ("atrophy_steam")]
    private static extern void NativeUser_UnlockAchievement( System.IntPtr userPtr, System.IntPtr achievementPtr );

	[DllImport ("atrophy_steam")]
	private static extern bool NativeUser_HasValidSaveDevice( System.IntPtr userPtr );

	[DllImport ("atrophy_steam")]
	private static extern bool NativeUser_SelectSaveDeviceAsync( System.IntPtr userPtr, Int32 requiredSize );

	[DllImport ("atrophy_steam")]
	private static extern void NativeUser_InvalidateSaveDevice( System.IntPtr userPtr );

    [DllImport ("atrophy_steam")]
    private static extern Int32 NativeUser_GetNumSaveFiles( System.IntPtr userPtr );

	[DllImport ("atrophy_steam")]
	private static extern IntPtr NativeUser_GetSaveFileAt( System.IntPtr userPtr, Int32 index );

	[DllImport ("atrophy_steam")]
	private static extern bool NativeUser_DeleteSaveFileAt( IntPtr userPtr, Int32 index );

	[DllImport ("atrophy_steam")]
	private static extern bool NativeUser_DeleteSaveFile( System.IntPtr userPtr, IntPtr filePtr );

	[DllImport ("atrophy_steam")]
	private static extern bool NativeUser_HasSaveFileWithName( System.IntPtr userPtr, IntPtr name );

	[DllImport ("atrophy_steam")]
	private static extern IntPtr NativeUser_GetSaveFileWithName( System.IntPtr userPtr, IntPtr name );

	[DllImport ("atrophy_steam")]
	private static extern IntPtr NativeUser_CreateSaveFileWithName( IntPtr userPtr, IntPtr name );

    /// <summary>
    /// Private because users are only created from the login callback, which keeps one User per
    /// native pointer in sUserMap.
    /// </summary>
    private User( IntPtr nativePtr ) {
        mNativePtr = nativePtr;
        mSaveFileMap = new Dictionary<IntPtr, SaveFile>();
    }

    /// <summary>
    /// Gets the user name.
    /// </summary>
    /// <value>The name.</value>
	public string name { 
		get {
            // Copies the native string into a managed one. A zero pointer yields null.
            return Marshal.PtrToStringAnsi( NativeUser_GetName( mNativePtr ) );
        }
	}

    /// <summary>
    /// Determines whether this instance is online.
    /// </summary>
    /// <returns><c>true</c> if this instance is online; otherwise, <c>false</c>.</returns>
    public bool isOnline { 
        get {
            return NativeUser_IsOnline( mNativePtr );
        }
    }

    /// <summary>
    /// The index of the user in our user slot array.
    /// </summary>
    /// <value>The index.</value>
    public Int32 index {
        get {
            // Read from the native side on every call, not cached. Its value places the user in
            // sUsers, so it must lie in [0, max users).
            return NativeUser_GetIndex( mNativePtr );
        }
    }

	/// <summary>
	/// The native Atrophy User pointer.
	/// </summary>
	/// <value>The native ptr.</value>
    public IntPtr nativePtr {
        get {
            return mNativePtr;
        }
    }

    /// <summary>
    /// Determines whether this user has unlocked the achievement
    /// </summary>
    /// <returns><c>true</c> if this instance has unlocked the specified ach; otherwise, <c>false</c>.</returns>
    /// <param name="ach">Ach.</param>
    public bool HasUnlockedAchievement( Achievement ach ) {
        // The achievement must be non-null, because its native pointer is passed straight through.
        return NativeUser_HasUnlockedAchievement( mNativePtr, ach.nativePtr );
    }

    /// <summary>
    /// Unlock the specified achievment.
    /// </summary>
    /// <param name="ach">Ach.</param>
    public void UnlockAchievement( Achievement ach ) {
		UnityEngine.Debug.Log( "atrophy: unlocking achievement " + ach.name );
        NativeUser_UnlockAchievement( mNativePtr, ach.nativePtr );
    }

    // SAVE / LOAD

    /// <summary>
    /// Determines whether this instance has a valid save device.
    /// </summary>
    /// <returns><c>true</c> if this instance has a valid save device; otherwise, <c>false</c>.</returns>
    public bool hasValidSaveDevice { 
        get {
			return NativeUser_HasValidSaveDevice( mNativePtr );
        }
    }

    /// <summary>
    /// Tries to select a save device for this user, asynchronously. If sucessful, OnSaveDeviceDidSelect
    /// will be invoked.
    /// </summary>
    /// <returns><c>true</c> if select was initiated properly; otherwise <c>false</c></returns>
    /// <param name="requiredSize">Required size.</param>
    public bool SelectSaveDeviceAsync( Int32 requiredSize ) {
		// True only means the request was started. The result arrives later through
		// OnSaveDeviceDidSelect or OnSaveDeviceFailedToSelect.
		return NativeUser_SelectSaveDeviceAsync( mNativePtr, requiredSize );
    }

    /// <summary>
    /// Invalidates the device for this user, giving them a chance
    /// to select a save device again.
    /// </summary>
    public void InvalidateSaveDevice() {
        NativeUser_InvalidateSaveDevice( mNativePtr );
    }

    /// <summary>
    /// Gets the number of save files this user has stored.
    /// </summary>
    /// <value>The size of the save file list.</value>
    public Int32 numSaveFiles { 
        get {
            return NativeUser_GetNumSaveFiles( mNativePtr );
        }
    }

    /// <summary>
    /// Returns the single cached wrapper for a native file pointer, creating it the first time the
    /// pointer is seen.
    /// </summary>
    SaveFile FindOrAddSaveFile( IntPtr filePtr ) {

        // find save file if we have one
        if (mSaveFileMap.ContainsKey(filePtr)) {
            return mSaveFileMap[filePtr];
        }

        SaveFile file = new SaveFile( filePtr );
        mSaveFileMap.Add( filePtr, file );
        return file;        
    }

    /// <summary>
    /// Gets the save file at the specified index.
    /// </summary>
    /// <returns>The save file at.</returns>
    /// <param name="index">Index.</param>
    public SaveFile GetSaveFileAt( Int32 index ) {
		IntPtr filePtr = NativeUser_GetSaveFileAt( mNativePtr, index );
        // A zero pointer means no file at that index. Null is returned and nothing is cached for
        // zero.
        return filePtr != IntPtr.Zero ? FindOrAddSaveFile( filePtr ) : null;
    }

    /// <summary>
    /// Deletes the save file at index.
    /// </summary>
    /// <returns><c>true</c>, if the device allowed the delete, <c>false</c> otherwise.</returns>
    /// <param name="index">Index.</param>
    public bool DeleteSaveFileAt(Int32 index) {
		// The pointer is fetched before the delete because it is the cache key and is needed to
		// drop the entry afterwards.
		IntPtr filePtr = NativeUser_GetSaveFileAt( mNativePtr, index );
        if (NativeUser_DeleteSaveFileAt(mNativePtr, index)) {
            UnityEngine.Debug.Log("atrophy: deleted save file @" + index);
            // remove it from our cache
            mSaveFileMap.Remove( filePtr );
            return true;
        } else {
            UnityEngine.Debug.Log("atrophy: failed to delete save file @" + index);
        }
        return false;
    }

    /// <summary>
    /// Deletes the given save file.
    /// </summary>
    /// <returns><c>true</c>, if the device allowed the delete, <c>false</c> otherwise.</returns>
    /// <param name="file">File.</param>
    public bool DeleteSaveFile( SaveFile file ) {
		// The name is read before the native delete so the log lines can still show it.
		string name = file.name;
		if (NativeUser_DeleteSaveFile(mNativePtr, file.nativePtr)) {
			UnityEngine.Debug.Log("atrophy: deleted save file " + name);
			// remove it from our cache
			mSaveFileMap.Remove( file.nativePtr );
			return true;
		} else {
			UnityEngine.Debug.Log("atrophy: failed to delete save file " + name);
		}
		return false;
    }

    /// <summary>
    /// Determines whether this instance has save file with the specified name.
    /// </summary>
    /// <returns><c>true</c> if this instance has save file with name; otherwise, <c>false</c>.</returns>
    /// <param name="name">Name.</param>
    public bool HasSaveFileWithName(string name) {
        // The name is copied into unmanaged ANSI memory only for the call and freed right after,
        // so the native side must not keep the pointer.
        IntPtr namePtr = Marshal.StringToHGlobalAnsi( name );
        bool found = NativeUser_HasSaveFileWithName(mNativePtr, namePtr);
        Marshal.FreeHGlobal( namePtr );
        return found;
    }

    /// <summary>
    /// Gets the SaveFile for the native pointer.
    /// </summary>
    /// <returns>The save file with native ptr.</returns>
    /// <param name="filePtr">File pointer.</param>
    public SaveFile GetSaveFileWithNativePtr( System.IntPtr filePtr ) {
        // Only pointers already seen through FindOrAddSaveFile are here. Any other pointer logs an
        // error and returns null.
        if (mSaveFileMap.ContainsKey(filePtr) ) {
            return mSaveFileMap[ filePtr ];
        }

        UnityEngine.Debug.LogError( "don't think we should hit this" );
        return null;
    }

    /// <summary>
    /// Gets the SaveFile with the given name.
    /// </summary>
    /// <returns>The save file with name.</returns>
    /// <param name="name">Name.</param>
    public SaveFile GetSaveFileWithName( string name ) {

        IntPtr namePtr = Marshal.StringToHGlobalAnsi(name);
        IntPtr filePtr = NativeUser_GetSaveFileWithName(mNativePtr, namePtr);
        Marshal.FreeHGlobal( namePtr );

        // A zero pointer means no file has that name.
        if (filePtr != IntPtr.Zero) {
            return FindOrAddSaveFile(filePtr);
        }
        return null;
    }

    /// <summary>
    /// Attempts to create a SaveFile with the given name.
    /// </summary>
    /// <param name="name">Name.</param>
    public SaveFile CreateSaveFileWithName( string name ) {
        IntPtr namePtr = Marshal.StringToHGlobalAnsi(name);
        IntPtr filePtr = NativeUser_CreateSaveFileWithName(mNativePtr, namePtr);
        Marshal.FreeHGlobal( namePtr );

        // A zero pointer means the native create did not produce a file. Null is returned and
        // nothing is cached.
        if (filePtr != IntPtr.Zero ) {
            UnityEngine.Debug.Log("atrophy: created save file " + name);
            return FindOrAddSaveFile(filePtr);
        }

        UnityEngine.Debug.Log("atrophy: failed to create save file " + name);
        return null;
    }

    // this is useful for quicker iteration over stuff when user list isn't likely
    // to get modified often
    /// <summary>
    /// Gets the list of users. Doing it this way means less garbage collection for us.
    /// </summary>
    /// <value>The list of users, null if no users connected.</value>
    public static User[] list { 
        get {
            // This is the shared array itself, not a copy. Empty slots are null, and writes by
            // callers change the cache.
            return sUsers;
        }
    }

    /// <summary>
    /// Begins the user system.
    /// </summary>
    public static void Begin() {

        // The map and the list must exist before the callbacks are registered, since a login
        // callback fills them.
        sUserMap = new Dictionary<IntPtr, User>();

        // social plugin isn't actually exposed as a shared library, so we
        // have to force load all the linked code by calling the plugin
        // init
        InitPlugin();

        // Sized to the native slot count so user.index can index it directly.
        Int32 maxUsers = NativeSocial_GetMaxUsers();
        sUsers = new User[maxUsers];

        // set the user callbacks
        ConfigureCallbacks();
    }

    /// <summary>
    /// Ends the user system.
    /// </summary>
    public static void End() {
        FinalizePlugin();
    }

    /// <summary>
    /// Gets the user with native pointer.
    /// </summary>
    /// <returns>The user with native ptr.</returns>
    /// <param name="nativePtr">Native ptr.</param>
    public static User GetUserWithNativePtr( System.IntPtr nativePtr ) {
        // Null for a pointer that is not logged in.
        User user;
        sUserMap.TryGetValue( nativePtr, out user );
        return user;
    }

    /// <summary>
    /// Native callback when a user is logged in.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(NativeDecl.UserCallback))]
    static void Native_OnUserDidLogIn( IntPtr nativeUser ) {
        // find user if exist, one may exist already from GetUserAt 
        // since we want what's allocated there
        if (sUserMap.ContainsKey(nativeUser) == false) {
            // Only a pointer not already in the map gets a new wrapper. Logout removes the entry,
            // so a later login of the same pointer gets a fresh wrapper with an empty save file
            // cache.
            sUserMap[nativeUser] = new User( nativeUser );
        }

        User user = sUserMap[nativeUser];

        // allocate user list
        if (sUsers == null) {
            // Covers a login callback that arrives while sUsers is still null.
            Int32 maxUsers = NativeSocial_GetMaxUsers();
            sUsers = new User[maxUsers];
        }

        // add to the user list
        sUsers[user.index] = user;

        UnityEngine.Debug.Log("atrophy: user " + user.name + " logged in at slot " + user.index);

        // send call back through the system
        if (OnUserDidLogIn != null) {
            // Raised only after the user is in both the map and the list, so handlers can find it
            // by pointer or by slot.
            OnUserDidLogIn( user );
        }
    }

    /// <summary>
    /// Native callback when a user is logging out.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(NativeDecl.UserCallback))]
    static void Native_OnUserWillLogOut( IntPtr nativeUser ) {
        // only bother if we have a cached copy of the user
        if (sUserMap.ContainsKey(nativeUser)) {

            User user = sUserMap[nativeUser];

            UnityEngine.Debug.Log("atrophy: logging out user " + user.name);

            // callback
            if (OnUserWillLogOut != null) {
                // Raised before removal so handlers can still reach the user by pointer and in
                // list.
                OnUserWillLogOut( user );
            }

            // remove from our data
            sUsers[user.index] = null;
            // After this, save device callbacks for the pointer are ignored and
            // GetUserWithNativePtr returns null.
            sUserMap.Remove(nativeUser);
        }
    }

    /// <summary>
    /// Native callback when a save device was selected for a user.
    /// </summary>
	[AOT.MonoPInvokeCallback(typeof(NativeDecl.UserCallback))]
	static void Native_OnSaveDeviceDidSelect( IntPtr nativeUser ) {
		// only bother if we have a cached copy of the user
		if (sUserMap.ContainsKey(nativeUser)) {
			// Callbacks for pointers not in the map are dropped without raising an event.
			User user = sUserMap[nativeUser];

			// callback
			if (OnSaveDeviceDidSelect != null) {
				OnSaveDeviceDidSelect( user );
			}
		}
	}

	/// <summary>
	/// Native callback when a save device failed to be selected for a user.
	/// </summary>
	[AOT.MonoPInvokeCallback(typeof(NativeDecl.UserCallback))]
	static void Native_OnSaveDeviceFailedToSelect( IntPtr nativeUser ) {
		// only bother if we have a cached copy of the user
		if (sUserMap.ContainsKey(nativeUser)) {
			User user = sUserMap[nativeUser];

			// callback
			if (OnSaveDeviceFailedToSelect != null) {
				OnSaveDeviceFailedToSelect( user );
			}
		}
	}

    // kept in fields so the garbage collector cannot reclaim them while native code holds them
    static readonly NativeDecl.UserCallback sDidLogIn = Native_OnUserDidLogIn, sWillLogOut = Native_OnUserWillLogOut,
        sDeviceDidSelect = Native_OnSaveDeviceDidSelect, sDeviceFailedToSelect = Native_OnSaveDeviceFailedToSelect;

    private static void ConfigureCallbacks() {
        // Each handler carries MonoPInvokeCallback so it can be handed to native code under AOT.
        NativeSocial_SetOnUserDidLogIn( sDidLogIn );
        NativeSocial_SetOnUserWillLogOut( sWillLogOut );
        NativeSocial_SetOnSaveDeviceDidSelect( sDeviceDidSelect );
        NativeSocial_SetOnSaveDeviceFailedToSelect( sDeviceFailedToSelect );
    }

    // This is just a dummy function to pull all the plugin code 
    // from the lib steamworks .a file into our executable
    // unity plugins are originally built as a .bundle which is also a
    // Mac library that contains its own initializers, but can only be loaded
    // at runtime by other apps. We have to compile the plugin code into our
    // application, which means it never "starts", so we have to call this
    // to pull the entry point code from the library
	private static void InitPlugin() {
    }

	private static void FinalizePlugin() {
    }
};
} // namespace atrophy
