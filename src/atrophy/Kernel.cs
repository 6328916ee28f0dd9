using System.Runtime.InteropServices;

using UnityEngine;

namespace atrophy
{
    /// <summary>
    /// Root of the platform layer: hands the project's name and save folder to the plugin, holds the
    /// persistent host object that the layer's components (Social) live on, and begins the gamepads.
    /// The plugin reports overlay and focus changes through one callback, delivered on its update;
    /// they are raised as the events below.
    /// </summary>
    public static class Kernel
    {
        #region [native] funcs
        [DllImport("atrophy_steam",
                    EntryPoint="NativeKernel_Begin")]
        static extern void NativeKernel_Begin(string projectName, string saveDir);

        [DllImport("atrophy_steam",
                    EntryPoint="NativeKernel_End")]
        static extern void NativeKernel_End();

        [DllImport("atrophy_steam",
                    EntryPoint="NativeKernel_Shutdown")]
        static extern void NativeKernel_Shutdown();

        [DllImport("atrophy_steam",
                    EntryPoint="NativeKernel_SetOnEvent")]
        static extern void NativeKernel_SetOnEvent(Native.IntAction callback);
        #endregion

        /// <summary>
        /// The numbers the plugin reports; the order must match the native side.
        /// </summary>
        enum Event
        {
            OverlayDidActivate,
            OverlayDidDeactivate,
            WindowWillLoseFocus,
            WindowDidGainFocus,
            ApplicationWillLoseFocus,
            ApplicationDidGainFocus
        }

        public static event System.Action OnOverlayDidActivate;
        public static event System.Action OnOverlayDidDeactivate;
        public static event System.Action OnWindowWillLoseFocus;
        public static event System.Action OnWindowDidGainFocus;
        public static event System.Action OnApplicationWillLoseFocus;
        public static event System.Action OnApplicationDidGainFocus;

        /// <summary>
        /// The persistent host object; null outside Begin..End.
        /// </summary>
        public static GameObject GameObject
        {
            get { return sGameObject; }
        }

        public static void Begin(KernelConfig config)
        {
            Debug.Log("kernel: starting " + config.projectName + ", saving to " + config.saveDir);

            sGameObject = new GameObject("atrophy");
            Object.DontDestroyOnLoad(sGameObject);

            NativeKernel_Begin(config.projectName, config.saveDir);
            NativeKernel_SetOnEvent(sOnEvent);

            Gamepad.Begin();
        }

        /// <summary>
        /// Undoes Begin; the host object, and the components on it, go at the end of the frame.
        /// </summary>
        public static void End()
        {
            Gamepad.End();
            NativeKernel_End();

            Object.Destroy(sGameObject);
            sGameObject = null;
        }

        /// <summary>
        /// For a process about to quit: the plugin completes what is pending.
        /// </summary>
        public static void Shutdown()
        {
            NativeKernel_Shutdown();
        }

        [AOT.MonoPInvokeCallback(typeof(Native.IntAction))]
        static void Native_OnEvent(int number)
        {
            System.Action handler = null;
            switch ((Event)number)
            {
                case Event.OverlayDidActivate: handler = OnOverlayDidActivate; break;
                case Event.OverlayDidDeactivate: handler = OnOverlayDidDeactivate; break;
                case Event.WindowWillLoseFocus: handler = OnWindowWillLoseFocus; break;
                case Event.WindowDidGainFocus: handler = OnWindowDidGainFocus; break;
                case Event.ApplicationWillLoseFocus: handler = OnApplicationWillLoseFocus; break;
                case Event.ApplicationDidGainFocus: handler = OnApplicationDidGainFocus; break;
            }

            if (handler != null)
                handler();
        }

        // held here for as long as the plugin may call it
        static readonly Native.IntAction sOnEvent = Native_OnEvent;

        static GameObject sGameObject;
    }
}
