using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

using UnityEngine;

namespace atrophy
{
    public class SocialConfig
    {
        public LeaderboardKey[] leaderboards;
        public AchievementKey[] achievements;
    }

    ///<summary>
    /// Service component to handle atrophy/social system's maintenance and updates.
    /// </summary>
    public class Social: MonoBehaviour
    {
        #region [native] funcs
        [DllImport("atrophy_steam",
                    EntryPoint="NativeSocial_Begin")]
        static extern void NativeSocial_Begin();
        
        [DllImport("atrophy_steam",
                    EntryPoint="NativeSocial_End")]
        static extern void NativeSocial_End();
        
        [DllImport("atrophy_steam",
                    EntryPoint="NativeSocial_Update")]
        static extern void NativeSocial_Update();
        #endregion

        #region [rostatic/funcs] pass-thrus
        public static Social Instance
        {
            [ExcludeFromCodeCoverage]
            get { return sInstance; }
        }
        #endregion

        #region [script-readonly/static init/end] actual
        /// <summary>
        /// Reference counted: only the first call initializes, and later calls just bump the count.
        /// Each call needs a matching End.
        /// </summary>
        public static void Begin(SocialConfig config)
        {
            // initialize upon first begin
            if (sRefCount++ != 0)
                return;

            InitPlugin();

            User.Begin();
            SaveFile.Begin();
            Leaderboard.Begin(config.leaderboards);
            Achievement.Begin(config.achievements);
            
            // Sits between queuing the keys and building the managed lists, which read what the
            // native side created.
            NativeSocial_Begin();

            Leaderboard.PostNativeBegin();
            Achievement.PostNativeBegin();

            // The component drives the per-frame native update; its OnDestroy ends the session if
            // nothing else has.
            sInstance = Kernel.GameObject.AddComponent<Social>();
        }

        /// <summary>
        /// Shuts down when the count reaches zero, in roughly reverse order of Begin. Extra calls
        /// drive the count negative and never shut down again.
        /// </summary>
        public static void End()
        {
            // finalize upon last end
            if (--sRefCount == 0)
            {
                Debug.Log("social: shutting down");
                Destroy(sInstance);
                sInstance = null;

                NativeSocial_End();

                Achievement.End();
                Leaderboard.End();
                SaveFile.End();
                User.End();

                FinalizePlugin();
            }
        }

        /* automatic cleanup */
        void OnDestroy()
        {
            if (sInstance == this)
                End();
        }
        #endregion

        #region [script-readonly] update
        void Update()
        {
            // Skips the native update once the last End has run.
            if (sRefCount > 0)
            {
                NativeSocial_Update();
            }
        }
        #endregion

        #region [script] Pump
        /// <summary>
        /// Because the Unity update timing is incompatible with
        /// some atrophy systems at certain points, the Pump function
        /// allows explicit updating of the atrophy system during
        /// execution.
        /// 
        /// INTENDED USAGE: Called on view transition if synchronous
        /// transition is required. This should <b>not</b> be called
        /// when there are potentially hundreds of pending calls
        /// (such as during a large cloud synchronization) due to major
        /// performance loss.
        /// </summary>
        public static void Pump()
        {
            if (sInstance != null)
                sInstance.Update();
        }
        #endregion

        #region prvt funcs
        static void InitPlugin()
        {
        }

        static void FinalizePlugin()
        {
        }
        #endregion

        #region sInstance
        static Social sInstance;
        #endregion

        #region sRefCount
        static int sRefCount;
        #endregion
    }
}
