/*
 * Forwards OnLoad calls for _IAsynchLoadEvents to the delegate held in m_OnLoadDelegate.
 */
using System;
namespace COMClientAPILib
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed class _IAsynchLoadEvents_SinkHelper : _IAsynchLoadEvents
    {
        public _IAsynchLoadEvents_OnLoadEventHandler m_OnLoadDelegate;
        public int m_dwCookie;
        /// <summary>
        /// The array is passed by reference, so a handler that replaces it changes what the caller
        /// sees; with no delegate attached, the call returns false.
        /// </summary>
        public bool OnLoad(ref System.Array objects)
        {
            if (m_OnLoadDelegate != null)
                return m_OnLoadDelegate(ref objects);
            return false;
        }

        internal _IAsynchLoadEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnLoadDelegate = null;
        }
    }
}
