/*
 * Exposes native leaderboards to managed code and turns their asynchronous score posts and score
 * queries into managed events. Begin registers five static native callbacks and hands the
 * leaderboard keys to native code. After the native session starts, PostNativeBegin builds one
 * Leaderboard per native handle into a static array. PostScoreAsync and RetrieveScoresAsync each
 * get a transaction handle from native code and wrap it in a transaction object that registers
 * itself in a static map shared by both kinds. When native code later reports the outcome with
 * that handle, the matching static callback finds the transaction, raises the owning leaderboard's
 * event and disposes the transaction, which nulls its map entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

using AOT;

namespace atrophy
{

public class Leaderboard
{
    #region [public/enums] Filter
    /// <summary>
    /// RetrieveScoresAsync casts the chosen value to int and passes it to native code unchanged, so
    /// changing a number here changes what native code receives.
    /// </summary>
    public enum Filter
    {
        None    = 0,
        Friends = 1,
        Nearby  = 2
    }
    #endregion

    #region [public/enums] PostResult
    /// <summary>
    /// Each value comes from exactly one of the three uplink callbacks: a posted score gives
    /// Success, a score native code did not post gives Insufficient, and a failed post gives
    /// Failure.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public enum PostResult
    {
        Success,
        Insufficient,
        Failure
    }
    #endregion

    #region [public/delegates] OnPostFinished
    /// <summary>
    /// Raised once per finished post with this leaderboard, the user and score stored in the
    /// transaction, and the outcome; it is per instance, so a handler sees only posts started
    /// through this leaderboard.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public Action<Leaderboard,
                  User,
                  Score,
                  PostResult> OnPostFinished = null;
    #endregion

    #region [public/delegates] OnGetFinished
    /// <summary>
    /// Raised once per finished query, whether native code reports success or failure, with the
    /// scores already copied out of the native downlink.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public Action<Leaderboard,
                  GetResult> OnGetFinished = null;
    #endregion

    #region [native] funcs
    /// <summary>
    /// Every import targets the same native library; the IntPtr handles passed to and from these
    /// calls are only held by this class and never freed by it.
    /// </summary>
    [DllImport("atrophy_steam",
                EntryPoint="NativeSocial_GetNumLeaderboards")]
    static extern int NativeSocial_GetNumLeaderboards();

    [DllImport("atrophy_steam",
                EntryPoint="NativeSocial_GetLeaderboardAt")]
    static extern IntPtr NativeSocial_GetLeaderboardAt(int index);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSocial_SetOnLeaderboardDidPostScore")]
    static extern void NativeSocial_SetOnLeaderboardDidPostScore(
        NativeDecl.UplinkCallback callback);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSocial_SetOnLeaderboardDidNotPostScore")]
    static extern void NativeSocial_SetOnLeaderboardDidNotPostScore(
        NativeDecl.UplinkCallback callback);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSocial_SetOnLeaderboardFailedToPostScore")]
    static extern void NativeSocial_SetOnLeaderboardFailedToPostScore(
        NativeDecl.UplinkCallback callback);
    
    [DllImport("atrophy_steam",
                EntryPoint="NativeSocial_SetOnLeaderboardDidRetrieveScores")]
    static extern void NativeSocial_SetOnLeaderboardDidRetrieveScores(
        NativeDecl.DownlinkCallback callback);

    [DllImport("atrophy_steam",
                EntryPoint="NativeSocial_SetOnLeaderboardFailedToRetrieveScores")]
    static extern void NativeSocial_SetOnLeaderboardFailedToRetrieveScores(
        NativeDecl.DownlinkCallback callback);

    [DllImport("atrophy_steam",
                EntryPoint="NativeLeaderboard_GetName")]
    static extern IntPtr NativeLeaderboard_GetName(IntPtr nativePtr);

    [DllImport("atrophy_steam",
                EntryPoint="NativeLeaderboard_GetIndex")]
    static extern int NativeLeaderboard_GetIndex(IntPtr nativePtr);

    [DllImport("atrophy_steam",
                EntryPoint="NativeLeaderboard_RetrieveScoresAsync")]
    static extern IntPtr NativeLeaderboard_RetrieveScoresAsync(
            IntPtr leaderboard, int filter, IntPtr user, int offset,
            int numScores);

    [DllImport("atrophy_steam",
                EntryPoint="NativeLeaderboard_PostScoreAsync")]
    static extern IntPtr NativeLeaderboard_PostScoreAsync(
            IntPtr leaderboard, IntPtr user, long score);

    [DllImport("atrophy_steam",
                EntryPoint="NativeUplink_Abort")]
    static extern void NativeUplink_Abort(IntPtr nativePtr);

    [DllImport("atrophy_steam",
                EntryPoint="NativeDownlink_Abort")]
    static extern void NativeDownlink_Abort(IntPtr nativePtr);

    [DllImport("atrophy_steam",
                EntryPoint="NativeDownlink_GetNumScores")]
    static extern int NativeDownlink_GetNumScores(IntPtr nativePtr);

    /// <summary>
    /// Fills one caller-provided Entry in place, so the field order of Entry and its 32-character
    /// name buffer define the layout native code writes into.
    /// </summary>
    [DllImport("atrophy_steam",
                EntryPoint="NativeDownlink_GetScoreAt")]
    static extern void NativeDownlink_GetScoreAt(IntPtr nativePtr,
                                                 int index,
                                                 ref Entry dst);

    /// <summary>
    /// Takes each key as an ANSI C string; in the shown code it is called only from Begin, before
    /// Social starts the native session.
    /// </summary>
    [DllImport("atrophy_steam",
                EntryPoint="NativeSocial_PreInit_AddLeaderboard")]
    static extern void NativeSocial_PreInit_AddLeaderboard(
        [MarshalAs(UnmanagedType.LPStr)]
        string key);
    #endregion

    #region [public/funcs] ctor
    /// <summary>
    /// Private, so instances are created only by PostNativeBegin, one per native handle.
    /// </summary>
    [ExcludeFromCodeCoverage]
    Leaderboard(IntPtr nativePtr)
    {
        mNativePtr = nativePtr;
    }
    #endregion

    #region [public/funcs] properties
    /// <summary>
    /// Transactions keep a reference to the Leaderboard object, and native calls receive this
    /// handle to identify it.
    /// </summary>
    public IntPtr nativePtr
    {
        [ExcludeFromCodeCoverage]
        get { return mNativePtr; }
    }

    public string name
    {
        get
        {
            // Marshal.PtrToStringAnsi copies the native string into a new managed string on every
            // read and returns null when the native pointer is zero.
            return Marshal.PtrToStringAnsi(
                NativeLeaderboard_GetName(mNativePtr));
        }
    }
    #endregion

    #region [public/funcs] RetrieveScoresAsync
    /// <summary>
    /// Returns null without calling native code when this leaderboard has no handle or user is
    /// null, and also when native code gives back a zero handle; offset and maxScores are not
    /// checked, so offset 10 and maxScores 20 reach native code exactly as 10 and 20.
    /// </summary>
    public GetTransaction RetrieveScoresAsync(Filter filter,
                                              User user,
                                              int offset,
                                              int maxScores)
    {
        if (mNativePtr == IntPtr.Zero || user == null)
            return null;

        IntPtr transaction =
            NativeLeaderboard_RetrieveScoresAsync(
                mNativePtr,
                (int)filter,
                user.nativePtr,
                offset,
                maxScores);

        if (transaction != IntPtr.Zero)
        {
            // Registering the transaction under its handle lets the later downlink callback, which
            // carries only that handle, find this leaderboard and user again.
            return GetTransaction.Create(transaction, this, user);
        }

        return null;
    }
    #endregion

    #region [public/funcs] PostScoreAsync
    /// <summary>
    /// Uses the same guards as RetrieveScoresAsync; on success the returned transaction can be
    /// aborted, and the outcome arrives later through OnPostFinished.
    /// </summary>
    public PostTransaction PostScoreAsync(User user, Score score)
    {
        if (mNativePtr == IntPtr.Zero || user == null)
            return null;

        IntPtr transaction =
            NativeLeaderboard_PostScoreAsync(
                mNativePtr,
                user.nativePtr,
                (Int64)score);

        if (transaction != IntPtr.Zero)
        {
            return PostTransaction.Create(transaction,
                                          this,
                                          user,
                                          score);
        }

        return null;
    }
    #endregion

    #region [public/funcs] callback
    /// <summary>
    /// The handler runs before Dispose, so during the event the transaction is still in the map;
    /// after Dispose, a late callback for the same handle finds nothing.
    /// </summary>
    void PostFinished(PostTransaction t, PostResult result)
    {
        if (OnPostFinished != null)
            OnPostFinished(this, t.user, t.score, result);

        t.Dispose();
    }

    /// <summary>
    /// The GetResult is built only when a handler is attached, and it reads the scores through the
    /// transaction's handle before Dispose nulls the map entry.
    /// </summary>
    void GetFinished(GetTransaction t, bool success)
    {
        if (OnGetFinished != null)
            OnGetFinished(this, new GetResult(t));

        t.Dispose();
    }
    #endregion

    #region [script-readonly] list
    /// <summary>
    /// Returns the static array itself, not a copy; it is null until PostNativeBegin has run.
    /// </summary>
    public static Leaderboard[] list
    {
        get { return sLeaderboards; }
    }
    #endregion

    #region [script-readonly/public/funcs] static init/destroy
    /// <summary>
    /// Registers the callbacks first, then passes each key to native code; a null list adds no
    /// keys, but every element must be non-null because its conversion to string reads its field.
    /// </summary>
    public static void Begin(LeaderboardKey[] list)
    {
        InitPlugin();
        ConfigureCallbacks();

        if (list != null)
        {
            for (int i = 0; i < list.Length; ++i)
            {
                NativeSocial_PreInit_AddLeaderboard(list[i]);
            }
        }
    }
    #endregion

    #region [script-readonly/public/funcs] static init/destroy
    public static void PostNativeBegin()
    {
        // The count comes from the native session, so this must run after that session has
        // started, as Social.Begin does.
        int num = NativeSocial_GetNumLeaderboards();

        // A zero count gives an empty array rather than null; calling this again replaces the
        // array with new instances, so handlers attached to the old instances are not carried
        // over.
        sLeaderboards = new Leaderboard[num];

        for (int i = 0; i < num; ++i)
        {
            sLeaderboards[i] =
                new Leaderboard(NativeSocial_GetLeaderboardAt(i));
        }
    }
    #endregion

    #region [script-readonly/public/funcs] static end
    /// <summary>
    /// Leaves sLeaderboards and any pending transactions as they are.
    /// </summary>
    public static void End()
    {
        FinalizePlugin();
    }
    #endregion

    #region [script-readonly/private/funcs]
    [ExcludeFromCodeCoverage]
    static Leaderboard GetLeaderboardWithNativePtr(IntPtr nativePtr)
    {
        for (int i = 0; i < sLeaderboards.Length; ++i)
        {
            if (sLeaderboards[i].nativePtr == nativePtr)
                return sLeaderboards[i];
        }

        return null;
    }
    #endregion

    #region [native/callbacks]
    /// <summary>
    /// MonoPInvokeCallback lets native code call this static method under ahead-of-time
    /// compilation; native code passes only the transaction handle, and a handle that was never
    /// registered, or was disposed or aborted, is ignored.
    /// </summary>
    [MonoPInvokeCallback(typeof(NativeDecl.UplinkCallback))]
    static void Native_OnLeaderboardDidPostScore(IntPtr nativePtr)
    {
        PostTransaction pt = PostTransaction.Find(nativePtr);
        if (pt != null)
        {
            pt.leaderboard.PostFinished(pt, PostResult.Success);
        }
    }

    /// <summary>
    /// Same lookup as above; a post that native code reports as not made ends with Insufficient.
    /// </summary>
    [MonoPInvokeCallback(typeof(NativeDecl.UplinkCallback))]
    static void Native_OnLeaderboardDidNotPostScore(IntPtr nativePtr)
    {
        PostTransaction pt = PostTransaction.Find(nativePtr);
        if (pt != null)
        {
            pt.leaderboard.PostFinished(pt, PostResult.Insufficient);
        }
    }

    /// <summary>
    /// Same lookup as above; a post that native code reports as failed ends with Failure.
    /// </summary>
    [MonoPInvokeCallback(typeof(NativeDecl.UplinkCallback))]
    static void Native_OnLeaderboardFailedToPostScore(IntPtr nativePtr)
    {
        PostTransaction pt = PostTransaction.Find(nativePtr);
        if (pt != null)
        {
            pt.leaderboard.PostFinished(pt, PostResult.Failure);
        }
    }

    /// <summary>
    /// A completed query goes through GetFinished, which copies the scores and raises
    /// OnGetFinished.
    /// </summary>
    [MonoPInvokeCallback(typeof(NativeDecl.DownlinkCallback))]
    static void Native_OnLeaderboardDidRetrieveScores(IntPtr nativePtr)
    {
        // trigger callback
        GetTransaction gt = GetTransaction.Find(nativePtr);
        if (gt != null)
        {
            gt.leaderboard.GetFinished(gt, success:true);
        }
    }

    /// <summary>
    /// A failed query also goes through GetFinished, so handlers receive a GetResult in this case
    /// too.
    /// </summary>
    [MonoPInvokeCallback(typeof(NativeDecl.DownlinkCallback))]
    static void Native_OnLeaderboardFailedToRetrieveScores(IntPtr nativePtr)
    {
        // trigger callback
        GetTransaction gt = GetTransaction.Find(nativePtr);
        if (gt != null)
        {
            gt.leaderboard.GetFinished(gt, success:false);
        }
    }
    #endregion

    #region [script-readonly/prvt/funcs]
    /// <summary>
    /// The delegates are kept in static fields, so the garbage collector cannot reclaim them while
    /// native code still holds the pointers.
    /// </summary>
    static void ConfigureCallbacks()
    {
        NativeSocial_SetOnLeaderboardDidPostScore(sDidPostScore);

        NativeSocial_SetOnLeaderboardDidNotPostScore(sDidNotPostScore);

        NativeSocial_SetOnLeaderboardFailedToPostScore(sFailedToPostScore);

        NativeSocial_SetOnLeaderboardDidRetrieveScores(sDidRetrieveScores);
        
        NativeSocial_SetOnLeaderboardFailedToRetrieveScores(sFailedToRetrieveScores);
    }

    /// <summary>
    /// Three uplink delegates, one per post outcome, and two downlink delegates below; static
    /// readonly fields are created once when the type initializes, before ConfigureCallbacks passes
    /// them.
    /// </summary>
    static readonly NativeDecl.UplinkCallback sDidPostScore = Native_OnLeaderboardDidPostScore,
        sDidNotPostScore = Native_OnLeaderboardDidNotPostScore, sFailedToPostScore = Native_OnLeaderboardFailedToPostScore;
    static readonly NativeDecl.DownlinkCallback sDidRetrieveScores = Native_OnLeaderboardDidRetrieveScores,
        sFailedToRetrieveScores = Native_OnLeaderboardFailedToRetrieveScores;

    static void InitPlugin()
    {
    }

    static void FinalizePlugin()
    {
    }
    #endregion

    #region [script/Transaction] inner-class
    /// <summary>
    /// Base of both transaction kinds; the constructor registers the object in sMap under its
    /// native handle, and Dispose sets that entry to null rather than removing the key.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Transaction: IDisposable
    {
        #region ctor/dtor
        protected Transaction(IntPtr nativePtr, Leaderboard lb, User user)
        {
            mNativePtr = nativePtr;
            mLeaderboard = lb;
            mUser = user;

            // The indexer assigns rather than adds, so a handle that is already present is
            // overwritten by the newer transaction instead of throwing.
            sMap[nativePtr] = this;
        }

        ~Transaction()
        {
            Dispose(false);
        }
        #endregion

        #region protected-static
        /// <summary>
        /// A single map serves posts and queries alike; each subclass's Find uses as, so a handle
        /// registered to the other kind yields null.
        /// </summary>
        protected static Dictionary<IntPtr, Transaction>
            sMap = new Dictionary<IntPtr, Transaction>();
        #endregion

        #region public properties
        public Leaderboard leaderboard { get { return mLeaderboard; } }

        public User user { get { return mUser; } }

        public IntPtr nativePtr { get { return mNativePtr; } }
        #endregion

        #region dispose
        /// <summary>
        /// Only a key already in the map is touched; disposing twice just writes null again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (sMap.ContainsKey(mNativePtr))
            {
                sMap[mNativePtr] = null;
            }
        }

        /// <summary>
        /// Suppresses the finalizer because the map entry has already been nulled.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region private
        IntPtr mNativePtr;
        Leaderboard mLeaderboard;
        User mUser;
        #endregion
    }
    #endregion

    #region [script/PostTransaction] inner-class
    [ExcludeFromCodeCoverage]
    public class PostTransaction: Transaction
    {
        #region ctor
        private PostTransaction(IntPtr nativePtr, Leaderboard lb, User user, Score score)
            : base(nativePtr, lb, user)
        {
            mScore = score;
        }
        #endregion

        #region public properties
        public Score score { get { return mScore; } }
        #endregion

        #region public-funcs
        /// <summary>
        /// Tells native code to stop, then disposes, so if native code still reports an outcome for
        /// this handle the callback finds null and raises no event.
        /// </summary>
        public void Abort()
        {
            NativeUplink_Abort(nativePtr);
            Dispose();
        }
        #endregion

        #region script-only/public-statics
        public static PostTransaction Create(IntPtr nativePtr,
                                             Leaderboard lb,
                                             User user,
                                             Score score)
        {
            return new PostTransaction(nativePtr, lb, user, score);
        }

        /// <summary>
        /// Returns null for a handle that was never registered and for one whose entry Dispose
        /// nulled, because null as PostTransaction is null.
        /// </summary>
        public static PostTransaction Find(IntPtr nativePtr)
        {
            if (sMap.ContainsKey(nativePtr))
            {
                return sMap[nativePtr] as PostTransaction;
            }

            return null;
        }
        #endregion

        #region private
        Score mScore;
        #endregion
    }
    #endregion

    #region [script/GetTransaction] inner-class
    [ExcludeFromCodeCoverage]
    public class GetTransaction: Transaction
    {
        #region ctor
        GetTransaction(IntPtr nativePtr, Leaderboard lb, User user)
            : base(nativePtr, lb, user)
        {
        }
        #endregion

        #region public-funcs
        public void Abort()
        {
            NativeDownlink_Abort(nativePtr);
            Dispose();
        }
        #endregion

        #region script-only/public-statics
        public static GetTransaction Create(IntPtr nativePtr,
                                            Leaderboard lb,
                                            User user)
        {
            return new GetTransaction(nativePtr, lb, user);
        }

        public static GetTransaction Find(IntPtr nativePtr)
        {
            if (sMap.ContainsKey(nativePtr))
            {
                return sMap[nativePtr] as GetTransaction;
            }

            return null;
        }
        #endregion
    }
    #endregion

    #region [script/GetResult] inner-class
    [ExcludeFromCodeCoverage]
    public class GetResult
    {
        #region ctor
        /// <summary>
        /// Asks native code for the count and allocates that many entries, then fills each in place
        /// through ref; with 3 scores, indices 0, 1 and 2 are read in order, and a count of zero
        /// gives an empty array.
        /// </summary>
        public GetResult(GetTransaction downlink)
        {
            int num = NativeDownlink_GetNumScores(downlink.nativePtr);

            mScores = new Entry[num];

            for (int i = 0; i < num; ++i)
            {
                mScores[i] = new Entry();
                NativeDownlink_GetScoreAt(downlink.nativePtr, i, ref mScores[i]);
            }
        }
        #endregion

        #region public properties
        public Entry[] scores { get { return mScores; } }
        #endregion

        #region private
        Entry[] mScores;
        #endregion
    }
    #endregion

    #region [script/NativeDecl] inner-class
    /// <summary>
    /// Begin registers the two callback types; the Cdecl delegate types below restate the
    /// signatures of the matching imports.
    /// </summary>
    [ExcludeFromCodeCoverage]
    class NativeDecl
    {
        #region callback definitions
        public delegate void UplinkCallback(IntPtr uplink);
        public delegate void DownlinkCallback(IntPtr downlink);
        #endregion

        #region native interface definitions
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr PostScoreAsync(
            IntPtr leaderboard, IntPtr user, Int64 score);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr RetrieveScoresAsync(
            IntPtr leaderboard, int filter, IntPtr user,
            int offset, int numScores);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetUplinkCallback(
            UplinkCallback callback);
            
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetDownlinkCallback(
            DownlinkCallback callback);
            
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetScore(
            IntPtr nativePtr, int index, ref Entry dst);
        #endregion
    }
    #endregion

    #region [script/Score] inner-struct
    /// <summary>
    /// A 32-bit value marshalled as I4 that converts implicitly to and from int, so a plain int can
    /// be passed wherever a Score is expected.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public struct Score
    {
        #region ctor
        public Score(int val)
        {
            value = val;
        }
        #endregion

        #region public readwrite fields
        [MarshalAs(UnmanagedType.I4)] public int value;
        #endregion

        #region public overrides
        public override string ToString()
        {
            return value.ToString();
        }
        #endregion

        #region public implicit ops
        public static implicit operator Score(int value)
        {
            return new Score(value);
        }

        public static implicit operator int(Score score)
        {
            return score.value;
        }
        #endregion
    }
    #endregion

    #region [script/Entry] inner-struct
    /// <summary>
    /// C# structs lay out fields sequentially by default, so this field order is the order native
    /// code writes; userName is copied from an inline 32-character buffer, which holds at most 31
    /// characters plus a terminator.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public struct Entry
    {
        #region readonly public fields
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
        public string userName;

        public User.OnlineID userID;
        
        public int rank;

        public Score score;
        #endregion
    }
    #endregion

    #region mNativePtr
    /// <summary>
    /// Zero means there is no native leaderboard, and both async calls then return null.
    /// </summary>
    private IntPtr mNativePtr;
    #endregion

    #region sLeaderboards
    /// <summary>
    /// Filled by PostNativeBegin and searched by the static lookups.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private static Leaderboard[] sLeaderboards;
    #endregion
}
}
