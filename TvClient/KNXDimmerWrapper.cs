/*
 * Wraps a native dimmer library through P/Invoke, keeping one native dimmer handle per instance.
 * Create stores the caller's managed callbacks and wraps them in instance methods bound to
 * unmanaged delegate types. It then hands those delegates and an unmanaged user block to the
 * native create call, and native code later calls back through them to set and read brightness and
 * to report status. The Set methods forward a byte to the handle and report true only when the
 * native call returns 1. Create must come before any Set call, and Dispose destroys the handle and
 * then frees the user block.
 */
using System;
using System.Runtime.InteropServices;
using log4net;

namespace TvClient
{
    public class KNXDimmerWrapper : IDisposable
    {
        public static readonly ILog Logger = LogManager.GetLogger(typeof(KNXDimmerWrapper));

        private SetVisibleBrightnessDelegate fnSetVisibleBrightness;
        private GetVisibleBrightnessDelegate fnGetVisibleBrightness;
        private UpdateKnxStatusDelegate fnUpdateKnxStatus;

        // The structure required by the DLL to store data regarding a Dimmer instance which is not useful for us
        public struct DimmerUser
        {
            /// <summary>
            /// Laid out as two bytes and copied into unmanaged memory by Create; nothing on the
            /// managed side reads it back.
            /// </summary>
            public byte visibleBrightness, lastKnxBrightness;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetVisibleBrightnessUnmanagedDelegate(byte brightnessNow, byte dimmingProcessTarget, IntPtr user);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate byte GetVisibleBrightnessUnmanagedDelegate(IntPtr user);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void UpdateKnxStatusUnmanagedDelegate(byte brightness, IntPtr user);

        /// <summary>
        /// These delegates are kept in fields so they stay reachable while native code holds
        /// function pointers to them; a delegate that only lived in a local could be collected,
        /// leaving a dangling callback.
        /// </summary>
        private SetVisibleBrightnessUnmanagedDelegate _fnSetVisibleBrightnessUnmanaged;
        private GetVisibleBrightnessUnmanagedDelegate _fnGetVisibleBrightnessUnmanaged;
	    private UpdateKnxStatusUnmanagedDelegate _fnUpdateKnxStatusUnmanaged;

        /// <summary>
        /// Zero means no live native dimmer; Dispose checks this before destroying anything.
        /// </summary>
        private IntPtr _Dimmer = IntPtr.Zero;
        private IntPtr _dimmerUserPtr = IntPtr.Zero;

        [DllImport("IscKnxDimmer.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr IscKnxDimmer_Create(byte brightnessStep, uint brightnessStepDelayMilliseconds, byte initialOnOffState, SetVisibleBrightnessUnmanagedDelegate fnSetVisibleBrightness, GetVisibleBrightnessUnmanagedDelegate fnGetVisibleBrightness, UpdateKnxStatusUnmanagedDelegate fnUpdateKnxStatus, IntPtr user);
        [DllImport("IscKnxDimmer.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte IscKnxDimmer_SetBrightnessAbsolute(IntPtr handleDimmer, byte absolute);
        [DllImport("IscKnxDimmer.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte IscKnxDimmer_SetBrightnessRelative(IntPtr handleDimmer, byte relative);
        [DllImport("IscKnxDimmer.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte IscKnxDimmer_IsKnxStatusSilent(IntPtr handleDimmer);
        [DllImport("IscKnxDimmer.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void IscKnxDimmer_Destroy(IntPtr handleDimmer, byte waitToFinish);
        
        /// <summary>
        /// The native user pointer is ignored; the call is forwarded to the managed callback stored
        /// by Create.
        /// </summary>
        private void SetVisibleBrightnessUnmanaged(byte brightnessNow, byte dimmingProcessTarget, IntPtr user)
        {
            fnSetVisibleBrightness(brightnessNow, dimmingProcessTarget);
        }

        private byte GetVisibleBrightnessUnmanaged(IntPtr user)
        {
            return fnGetVisibleBrightness();
        }

        private void UpdateKnxStatusUnmanaged(byte brightness, IntPtr user)
        {
            fnUpdateKnxStatus(brightness);
        }

        /// <summary>
        /// On a zero handle the user block is freed and ArgumentException is thrown. _dimmerUserPtr
        /// still holds the freed address, but _Dimmer stays zero, so Dispose will not free it
        /// again.
        /// </summary>
        public void Create(byte brightnessStep, uint brightnessStepDelayMilliseconds, byte initialOnOffState, SetVisibleBrightnessDelegate setVisibleBrightness, GetVisibleBrightnessDelegate getVisibleBrightness, UpdateKnxStatusDelegate updateKnxStatus)
	    {
	  	    DimmerUser dimmerUser;
		    dimmerUser.visibleBrightness = 0;
		    dimmerUser.lastKnxBrightness = 0;
            // The user block is allocated in unmanaged memory and handed to the dimmer; it is freed
            // when the create fails or after the dimmer is destroyed.
            IntPtr dimmerUserPtr = _dimmerUserPtr = Marshal.AllocHGlobal(Marshal.SizeOf(dimmerUser));
            fnSetVisibleBrightness = setVisibleBrightness;
            fnGetVisibleBrightness = getVisibleBrightness;
            fnUpdateKnxStatus = updateKnxStatus;
            // false means no earlier contents at the pointer are released before copying, which
            // fits memory that was just allocated.
            Marshal.StructureToPtr(dimmerUser, dimmerUserPtr, false);

            _fnSetVisibleBrightnessUnmanaged = SetVisibleBrightnessUnmanaged;
            _fnGetVisibleBrightnessUnmanaged = GetVisibleBrightnessUnmanaged;
            _fnUpdateKnxStatusUnmanaged = UpdateKnxStatusUnmanaged;

		    _Dimmer = IscKnxDimmer_Create(brightnessStep, brightnessStepDelayMilliseconds, initialOnOffState, _fnSetVisibleBrightnessUnmanaged, _fnGetVisibleBrightnessUnmanaged, _fnUpdateKnxStatusUnmanaged, dimmerUserPtr);
		    if (_Dimmer == IntPtr.Zero)
		    {
                Logger.Error("ETS Channel Dimmer couldnt be created.");
                Marshal.FreeHGlobal(dimmerUserPtr);
                throw new ArgumentException("The Dimmer couldnt be created ");
		    }
	    }
	
	    public bool SetRelativeBrightness(byte val)
	    {
		    return IscKnxDimmer_SetBrightnessRelative(_Dimmer, val) == 1;
	    }

	    public bool SetAbsoluteBrightness(byte val)
	    {
		    return IscKnxDimmer_SetBrightnessAbsolute(_Dimmer, val) == 1;
	    }

	    public void Dispose()
	    {
		    if (_Dimmer != IntPtr.Zero)
		    {
			    byte waitToFinish = 1;
			    // The native dimmer is destroyed before its user block is freed, because native
			    // code was given that pointer.
			    IscKnxDimmer_Destroy(_Dimmer, waitToFinish);
			    // Zeroing the handle makes a second Dispose do nothing.
			    _Dimmer = IntPtr.Zero;
			    Marshal.FreeHGlobal(_dimmerUserPtr);
		    }
	    }  
    }
}
