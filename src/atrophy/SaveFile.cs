/*
 * Wraps one native save file handle and reads or writes its name, title, description, icon and
 * data through a native call on every access. SaveAsync and LoadAsync only start the work;
 * completion and failure come back through four static native callbacks that Begin registers. Each
 * callback carries just the file handle, so it asks native code for the owner's handle, looks up
 * that User, and lets the user find its SaveFile. The four static events are shared by all files,
 * and each fires with the file and, on failure, an Error.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

using AOT;

namespace atrophy
{

public class SaveFile
{
    #region [public/enums] Error
    /// <summary>
    /// Failure callbacks receive this enum directly from native code as its underlying integer,
    /// from None as 0 to NotEnoughSpace as 4, so reordering changes which name a native code maps
    /// to.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public enum Error
    {
        None,
        Unknown,
        Corrupt,
        NotOwned,
        NotEnoughSpace
    }
    #endregion

    #region [public/delegates] OnLoadFailure
    /// <summary>
    /// Static, so one handler hears load failures for every save file; it is read when each
    /// callback runs, so a handler attached after Begin still fires.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static Action<SaveFile, Error> OnLoadFailure = null;
    #endregion
    
    #region [public/delegates] OnSaveFailure
    /// <summary>
    /// Static like OnLoadFailure and read at callback time; receives the file and the Error
    /// reported by native code.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static Action<SaveFile, Error> OnSaveFailure = null;
    #endregion

    #region [public/delegates] OnSave
    /// <summary>
    /// Fires after a save that native code reports as finished, only for files the owner lookup can
    /// resolve.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static Action<SaveFile> OnSave = null;
    #endregion
    
    #region [public/delegates] OnLoad
    /// <summary>
    /// Fires after a load that native code reports as finished, only for files the owner lookup can
    /// resolve.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static Action<SaveFile> OnLoad = null;
    #endregion

    #region [native] funcs
    [DllImport("atrophy_steam",
               EntryPoint="NativeSocial_SetOnSaveFileDidLoad")]
    static extern void NativeSocial_SetOnSaveFileDidLoad(
        NativeDecl.Callback callback);

    [DllImport("atrophy_steam",
               EntryPoint="NativeSocial_SetOnSaveFileFailedToLoad")]
    static extern void NativeSocial_SetOnSaveFileFailedToLoad(
        NativeDecl.ErrorCallback callback);

    [DllImport("atrophy_steam",
               EntryPoint="NativeSocial_SetOnSaveFileDidSave")]
    static extern void NativeSocial_SetOnSaveFileDidSave(
        NativeDecl.Callback callback);
        
    [DllImport("atrophy_steam",
               EntryPoint="NativeSocial_SetOnSaveFileFailedToSave")]
    static extern void NativeSocial_SetOnSaveFileFailedToSave(
        NativeDecl.ErrorCallback callback);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_ExistsOnDevice")]
    static extern bool NativeSaveFile_ExistsOnDevice(IntPtr nativePtr);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_GetName")]
    static extern IntPtr NativeSaveFile_GetName(IntPtr nativePtr);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_GetOwner")]
    static extern IntPtr NativeSaveFile_GetOwner(IntPtr nativePtr);
    
    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_GetTitle")]
    static extern IntPtr NativeSaveFile_GetTitle(IntPtr nativePtr);
    
    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_SetTitle")]
    static extern void NativeSaveFile_SetTitle(IntPtr file,
                                               IntPtr title);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_GetDescription")]
    static extern IntPtr NativeSaveFile_GetDescription(IntPtr nativePtr);
    
    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_SetDescription")]
    static extern void NativeSaveFile_SetDescription(IntPtr file,
                                                     IntPtr description);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_GetIcon")]
    static extern IntPtr NativeSaveFile_GetIcon(IntPtr nativePtr,
                                                ref int outSize);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_SetIcon")]
    static extern void NativeSaveFile_SetIcon(IntPtr nativePtr,
                                              IntPtr dataPtr,
                                              int dataSize);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_GetData")]
    static extern IntPtr NativeSaveFile_GetData(IntPtr nativePtr,
                                                ref int outSize);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_SetData")]
    static extern void NativeSaveFile_SetData(IntPtr nativePtr,
                                              IntPtr dataPtr,
                                              int size);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_IsSaving")]
    static extern bool NativeSaveFile_IsSaving(IntPtr nativePtr);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_SaveAsync")]
    static extern bool NativeSaveFile_SaveAsync(IntPtr nativePtr);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_IsLoading")]
    static extern bool NativeSaveFile_IsLoading(IntPtr nativePtr);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSaveFile_LoadAsync")]
    static extern bool NativeSaveFile_LoadAsync(IntPtr nativePtr);
    #endregion

    #region [public/funcs] ctor
    /// <summary>
    /// Public, unlike Leaderboard's constructor; the handle is stored as given and is not checked
    /// for zero.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public SaveFile(IntPtr nativePtr)
    {
        mNativePtr = nativePtr;
    }
    #endregion

    #region [public/funcs] properties
    public static bool isBusy { get { return false; } }

    public IntPtr nativePtr
    {
        [ExcludeFromCodeCoverage]
        get { return mNativePtr; }
    }

    /// <summary>
    /// Each property below calls native code on every read, and nothing is cached in this object.
    /// </summary>
    public bool existsOnDevice
    {
        get { return NativeSaveFile_ExistsOnDevice(mNativePtr); }
    }

    public string name
    {
        get
        {
            // Marshal.PtrToStringAnsi copies the native string into a new managed string and
            // returns null when the pointer is zero.
            return Marshal.PtrToStringAnsi(
                NativeSaveFile_GetName(mNativePtr));
        }
    }

    public string title
    {
        get
        {
            return Marshal.PtrToStringAnsi(
                NativeSaveFile_GetTitle(mNativePtr));
        }

        // Copies the string into a temporary ANSI buffer that is freed right after the call, so
        // the pointer is valid only during NativeSaveFile_SetTitle; a null value becomes a zero
        // pointer.
        set
        {
            var titlePtr = Marshal.StringToHGlobalAnsi(value);
            NativeSaveFile_SetTitle(mNativePtr, titlePtr);
            Marshal.FreeHGlobal(titlePtr);
        }
    }

    public string description
    {
        get
        {
            return Marshal.PtrToStringAnsi(
                NativeSaveFile_GetDescription(mNativePtr));
        }

        // Uses the same temporary-buffer pattern as the title setter.
        set
        {
            var descriptionPtr = Marshal.StringToHGlobalAnsi(value);
            NativeSaveFile_SetDescription(mNativePtr, descriptionPtr);
            Marshal.FreeHGlobal(descriptionPtr);
        }
    }

    public byte[] iconData
    {
        // Native code reports the size through ref; a zero pointer gives null, otherwise exactly
        // that many bytes are copied into a new array, so a size of 2048 yields a 2048-byte array,
        // and the native buffer is only read here.
        get
        {
            int size = 0;
            IntPtr dataPtr = NativeSaveFile_GetIcon(mNativePtr, ref size);
            if (dataPtr == IntPtr.Zero) return null;

            byte[] dataBytes = new byte[size];
            Marshal.Copy(dataPtr, dataBytes, 0, size);

            return dataBytes;
        }

        // fixed pins the array only for the duration of the call; an empty array is pinned as a
        // zero pointer with size 0, and value must be non-null because its Length is read.
        set
        {
            unsafe
            {
                fixed (byte* bytesPtr = value)
                {
                    NativeSaveFile_SetIcon(mNativePtr, (IntPtr)bytesPtr, value.Length);
                }
            }
        }
    }

    public byte[] data
    {
        // Uses the same copy-out as iconData, so changing the returned array does not change the
        // file until the array is assigned back.
        get
        {
            int size = 0;
            IntPtr dataPtr = NativeSaveFile_GetData(mNativePtr, ref size);
            if (dataPtr == IntPtr.Zero) return null;

            byte[] dataBytes = new byte[size];
            Marshal.Copy(dataPtr, dataBytes, 0, size);

            return dataBytes;
        }

        // Uses the same pinning rules as the iconData setter.
        set
        {
            unsafe
            {
                fixed (byte* bytesPtr = value)
                {
                    NativeSaveFile_SetData(mNativePtr, (IntPtr)bytesPtr, value.Length);
                }
            }
        }
    }
    #endregion

    #region [public/funcs] saveasync
    /// <summary>
    /// Asks native code on each read whether a save for this file is in progress.
    /// </summary>
    public bool isSaving
    {
        get
        {
            return NativeSaveFile_IsSaving(mNativePtr);
        }
    }

    /// <summary>
    /// Returns whether native code accepted the start; true means only that the save began, and the
    /// outcome arrives later through OnSave or OnSaveFailure; both branches read name, which is one
    /// more native call.
    /// </summary>
    public bool SaveAsync()
    {
        if (NativeSaveFile_SaveAsync(mNativePtr))
        {
            UnityEngine.Debug.Log("atrophy: saving file " + name + "...");
            return true;
        }

        UnityEngine.Debug.Log("atrophy: failed to start saving file " + name);
        return false;
    }
    #endregion

    #region [public/funcs] loadasync
    public bool isLoading
    {
        get
        {
            return NativeSaveFile_IsLoading(mNativePtr);
        }
    }

    /// <summary>
    /// Mirrors SaveAsync; the outcome arrives later through OnLoad or OnLoadFailure.
    /// </summary>
    public bool LoadAsync()
    {
        if (NativeSaveFile_LoadAsync(mNativePtr))
        {
            UnityEngine.Debug.Log("atrophy: loading file " + name + "...");
            return true;
        }

        UnityEngine.Debug.Log("atrophy: failed to start loading file " + name);
        return false;
    }
    #endregion

    #region [script-readonly/public/funcs] static init/destroy
    /// <summary>
    /// Only registers the callbacks; unlike Leaderboard, there is no later step that builds a list
    /// of files, because callbacks reach files through their owning User.
    /// </summary>
    public static void Begin()
    {
        InitPlugin();
        ConfigureCallbacks();
    }
    #endregion

    #region [script-readonly/public/funcs] static end
    public static void End()
    {
        // Leaves the registered callbacks and static events as they are.
        FinalizePlugin();
    }
    #endregion
        
    #region [script-readonly/private/funcs] GetSaveFileWithNativePtr
    /// <summary>
    /// Native code gives the owner's handle, User.GetUserWithNativePtr maps it to a User, and that
    /// user maps the file handle to its SaveFile; the result is null when no User matches the owner
    /// handle, and otherwise whatever the user's lookup returns.
    /// </summary>
    [ExcludeFromCodeCoverage]
    static SaveFile GetSaveFileWithNativePtr(IntPtr nativePtr)
    {
        IntPtr userPtr = NativeSaveFile_GetOwner(nativePtr);
        User user = User.GetUserWithNativePtr(userPtr);

        if (user != null)
        {
            return user.GetSaveFileWithNativePtr(nativePtr);
            
        }

        return null;
    }
    #endregion

    #region [script-readonly/private/funcs] callbacks
    /// <summary>
    /// The lookup and the log happen only when a handler is attached, so with no OnLoad handler a
    /// finished load is neither logged nor resolved to a file.
    /// </summary>
    [MonoPInvokeCallback(typeof(NativeDecl.Callback))]
    static void Native_OnSaveFileDidLoad(IntPtr nativePtr)
    {
        if (OnLoad != null)
        {
            // A file the managed side does not know is dropped without raising the event.
            var file = GetSaveFileWithNativePtr(nativePtr);
            if (file == null)
                return;
            UnityEngine.Debug.Log("atrophy: finished loading file " + file.name);
            OnLoad(file);
        }
    }

    /// <summary>
    /// The error arrives from native code already typed as Error and is logged by its enum name
    /// before the handler receives it.
    /// </summary>
    [MonoPInvokeCallback(typeof(NativeDecl.ErrorCallback))]
    static void Native_OnSaveFileFailedToLoad(IntPtr nativePtr, Error error)
    {
        if (OnLoadFailure != null)
        {
            var file = GetSaveFileWithNativePtr(nativePtr);
            if (file == null)
                return;
            UnityEngine.Debug.Log("atrophy: failed to load file " + file.name + ": " + error);
            OnLoadFailure(file, error);
        }
    }

    /// <summary>
    /// Same pattern as the load callback: nothing is resolved or logged without an OnSave handler.
    /// </summary>
    [MonoPInvokeCallback(typeof(NativeDecl.Callback))]
    static void Native_OnSaveFileDidSave(IntPtr nativePtr)
    {
        if (OnSave != null)
        {
            var file = GetSaveFileWithNativePtr(nativePtr);
            if (file == null)
                return;
            UnityEngine.Debug.Log("atrophy: finished saving file " + file.name);
            OnSave(file);
        }
    }

    /// <summary>
    /// Same pattern as the load failure callback, raising OnSaveFailure with the native error.
    /// </summary>
    [MonoPInvokeCallback(typeof(NativeDecl.ErrorCallback))]
    static void Native_OnSaveFileFailedToSave(IntPtr nativePtr, Error error)
    {
        if (OnSaveFailure != null)
        {
            var file = GetSaveFileWithNativePtr(nativePtr);
            if (file == null)
                return;
            UnityEngine.Debug.Log("atrophy: failed to save file " + file.name + ": " + error);
            OnSaveFailure(file, error);
        }
    }
    #endregion

    #region [script-readonly/prvt/funcs]
    /// <summary>
    /// As in Leaderboard, the delegates are kept in static fields, so the garbage collector cannot
    /// reclaim them while native code still holds the pointers.
    /// </summary>
    static void ConfigureCallbacks()
    {
        NativeSocial_SetOnSaveFileDidLoad(sDidLoad);

        NativeSocial_SetOnSaveFileFailedToLoad(sFailedToLoad);
        
        NativeSocial_SetOnSaveFileDidSave(sDidSave);
        
        NativeSocial_SetOnSaveFileFailedToSave(sFailedToSave);
    }

    /// <summary>
    /// One Callback delegate type serves both successes and one ErrorCallback type serves both
    /// failures; the fields are initialized once with the type, before ConfigureCallbacks passes
    /// them.
    /// </summary>
    static readonly NativeDecl.Callback sDidLoad = Native_OnSaveFileDidLoad, sDidSave = Native_OnSaveFileDidSave;
    static readonly NativeDecl.ErrorCallback sFailedToLoad = Native_OnSaveFileFailedToLoad, sFailedToSave = Native_OnSaveFileFailedToSave;

    static void InitPlugin()
    {
    }

    static void FinalizePlugin()
    {
    }
    #endregion

    #region [script/NativeDecl] inner-class
    [ExcludeFromCodeCoverage]
    class NativeDecl
    {
        #region callback definitions
        /// <summary>
        /// Callback and ErrorCallback are the types passed to native code; the Cdecl types below
        /// restate the signatures of the matching imports.
        /// </summary>
        public delegate void Callback(IntPtr nativePtr);

        public delegate void ErrorCallback(IntPtr nativePtr, Error error);
        #endregion

        #region native interface definitions
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetCallback(
            Callback callback);
    
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetErrorCallback(
            ErrorCallback callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetPointer(
            IntPtr file,
            IntPtr title);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetData(
            IntPtr file,
            IntPtr data,
            int size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr GetData(
            IntPtr file,
            ref int outSize);
            
        #endregion
    }
    #endregion

    #region mNativePtr
    /// <summary>
    /// Handle to the native save file; every property and async call passes it to native code.
    /// </summary>
    IntPtr mNativePtr;
    #endregion
}
}
