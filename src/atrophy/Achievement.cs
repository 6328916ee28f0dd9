using System;
using System.Runtime.InteropServices;

namespace atrophy
{

/// <summary>
/// Managed wrapper over one native achievement handle; instances are created only by
/// PostNativeBegin, one per achievement the native side reports. Unlocking and reading the unlock
/// go through User.
/// </summary>
public class Achievement
{
    #region [native] funcs
    [DllImport("atrophy_steam",
                EntryPoint="NativeSocial_GetNumAchievements")]
    static extern int NativeSocial_GetNumAchievements();

    [DllImport("atrophy_steam",
                EntryPoint="NativeSocial_GetAchievementAt")]
    static extern IntPtr NativeSocial_GetAchievementAt(int index);

    [DllImport("atrophy_steam",
                EntryPoint="NativeAchievement_GetName")]
    static extern IntPtr NativeAchievement_GetName(IntPtr nativePtr);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSocial_PreInit_AddAchievement")]
    static extern void NativeSocial_PreInit_AddAchievement(
        [MarshalAs(UnmanagedType.LPStr)]
        string key);
    #endregion

    #region [public/funcs] ctor
    [ExcludeFromCodeCoverage]
    Achievement(IntPtr nativePtr)
    {
        mNativePtr = nativePtr;
    }
    #endregion

    #region [public/funcs] properties
    public IntPtr nativePtr
    {
        [ExcludeFromCodeCoverage]
        get { return mNativePtr; }
    }

    public string name
    {
        get
        {
            return Marshal.PtrToStringAnsi(
                NativeAchievement_GetName(mNativePtr));
        }
    }
    #endregion

    #region [script-readonly] list
    /// <summary>
    /// In the order the keys were given to Begin; null outside PostNativeBegin..End.
    /// </summary>
    public static Achievement[] list
    {
        get { return sAchievements; }
    }
    #endregion

    #region [script-readonly/public/funcs] static init/destroy
    /// <summary>
    /// Must run before NativeSocial_Begin: the keys are only queued here.
    /// </summary>
    public static void Begin(AchievementKey[] list)
    {
        if (list != null)
        {
            for (int i = 0; i < list.Length; ++i)
            {
                NativeSocial_PreInit_AddAchievement(list[i]);
            }
        }
    }

    /// <summary>
    /// Call only after NativeSocial_Begin; builds the list from what the native side registered.
    /// </summary>
    public static void PostNativeBegin()
    {
        int num = NativeSocial_GetNumAchievements();

        sAchievements = new Achievement[num];

        for (int i = 0; i < num; ++i)
        {
            sAchievements[i] =
                new Achievement(NativeSocial_GetAchievementAt(i));
        }
    }

    /// <summary>
    /// The native handles go with NativeSocial_End, so the list goes too.
    /// </summary>
    public static void End()
    {
        sAchievements = null;
    }
    #endregion

    #region mNativePtr
    private IntPtr mNativePtr;
    #endregion

    #region sAchievements
    [ExcludeFromCodeCoverage]
    private static Achievement[] sAchievements;
    #endregion
}
}
