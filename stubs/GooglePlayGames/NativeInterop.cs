// Stand-in for the Play Games plugin's native layer (GooglePlayGames.Native.PInvoke and
// GooglePlayGames.Native.Cwrapper): what src/GooglePlayGames/Native/PInvoke/GetCaptureCapabilitiesResponse.cs
// derives from and calls. Public here; nothing holds a native object and nothing calls a native library:
// a pointer is only a number, and the video manager answers as a service that cannot be reached.
using System;
using System.Runtime.InteropServices;

namespace GooglePlayGames.Native.PInvoke
{
    public abstract class BaseReferenceHolder : IDisposable
    {
        private IntPtr mSelfPointer;

        protected BaseReferenceHolder(IntPtr pointer)
        {
            mSelfPointer = pointer;
        }

        protected abstract void CallDispose(HandleRef selfPointer);

        protected HandleRef SelfPtr()
        {
            return new HandleRef(this, mSelfPointer);
        }

        public void Dispose()
        {
            if (mSelfPointer != IntPtr.Zero)
            {
                CallDispose(SelfPtr());
                mSelfPointer = IntPtr.Zero;
            }
        }
    }

    public class NativeVideoCapabilities
    {
        public static NativeVideoCapabilities FromPointer(IntPtr pointer)
        {
            return pointer == IntPtr.Zero ? null : new NativeVideoCapabilities();
        }
    }
}

namespace GooglePlayGames.Native.Cwrapper
{
    public static class CommonErrorStatus
    {
        public enum ResponseStatus
        {
            VALID = 1,
            ERROR_INTERNAL = -2,
        }
    }

    public static class VideoManager
    {
        public static void VideoManager_GetCaptureCapabilitiesResponse_Dispose(HandleRef self)
        {
        }

        public static CommonErrorStatus.ResponseStatus VideoManager_GetCaptureCapabilitiesResponse_GetStatus(HandleRef self)
        {
            return CommonErrorStatus.ResponseStatus.ERROR_INTERNAL;
        }

        public static IntPtr VideoManager_GetCaptureCapabilitiesResponse_GetVideocapabilities(HandleRef self)
        {
            return IntPtr.Zero;
        }
    }
}
