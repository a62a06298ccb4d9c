/*
 * Declares a dual COM interface, so clients can call through the vtable or through IDispatch.
 */
using System;
using System.Runtime.InteropServices;

namespace AIService.Interface
{
    [ComImport]
    [Guid("7CA215DB-0669-4C3F-B3F0-98E4DD1400F4")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IConnect
    {
        /// <summary>
        /// The fixed dispatch IDs are what late-bound clients use, so they must stay stable.
        /// </summary>
        [DispId(201)]
        void Shutdown();

        [DispId(202)]
        void Startup([MarshalAs(UnmanagedType.BStr)] string pMessage);

        [DispId(203)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetOutAllStr();
    }
}
