/*
 * Finds this process's main Unity window through user32 calls, then brings it to the front or
 * maximises it. Both public methods hand a callback to EnumUnityHWnd. That method walks the
 * top-level windows, checks each one's process id and class name, and runs the callback on the
 * first match.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public class WindowManagement
    {
        public delegate bool EnumWindowsProc ( IntPtr hWnd, IntPtr lParam );
        private delegate void hWndCallback ( IntPtr hWnd );
        /// <summary>
        /// ShowWindow command value that maximises the window.
        /// </summary>
        private const int SW_MAXIMIZE = 3;

        //Imports
        [DllImport ( "user32.dll" )]
        private static extern bool EnumWindows ( EnumWindowsProc enumProc, IntPtr lParam );
        [DllImport ( "user32.dll" )]
        private static extern uint GetWindowThreadProcessId ( IntPtr hWnd, out IntPtr ProcessId );
        [DllImport ( "user32.dll" )]
        private static extern int GetClassName ( IntPtr hWnd, StringBuilder lpClassName, int nMaxCount );
        [DllImport ( "user32.dll" )]
        private static extern int GetWindowTextLength ( IntPtr hWnd );
        [DllImport ( "user32.dll" )]
        private static extern bool SetForegroundWindow ( IntPtr hWnd );
        [DllImport ( "user32.dll" )]
        private static extern bool ShowWindow ( IntPtr hWnd, int nCmdShow );

        //Helper Methods
        private static void EnumUnityHWnd ( hWndCallback callback )
        {
            int unityPid = Process.GetCurrentProcess ().Id;

            // Returning false stops EnumWindows, so the callback runs at most once. If no window
            // matches, it never runs.
            EnumWindows ( delegate ( IntPtr hWnd, IntPtr lParam )
            {
                GetWindowThreadProcessId ( hWnd, out IntPtr proccess );
                if ( proccess.ToInt32 () == unityPid && IsMainUnityWindow ( hWnd ) )
                {
                    callback ( hWnd );
                    return false;
                }

                return true;
            }, IntPtr.Zero );
        }

        private static bool IsMainUnityWindow ( IntPtr hWnd )
        {
            // The class name is read into a buffer of 50 characters, and the null terminator
            // counts toward that limit.
            var sb = new StringBuilder ( 50 );

            GetClassName ( hWnd, sb, 50 );

            return sb.ToString () == "UnityWndClass";
        }

        //User Methods
        public static void ForegroundUnity ()
        {
            // Both user methods do nothing when no main Unity window belongs to this process.
            EnumUnityHWnd ( hWnd => SetForegroundWindow ( hWnd ) );
        }

        public static void MaximiseUnity()
        {
            EnumUnityHWnd ( hWnd => ShowWindow ( hWnd, SW_MAXIMIZE ) );
        }
    }
}
