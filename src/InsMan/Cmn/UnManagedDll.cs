/*
 * Wraps a native library loaded through kernel32. The constructor loads it, GetProcDelegate turns
 * an exported function into a managed delegate of the caller's type, and Dispose frees the
 * library. A failed load shows a message and leaves the handle zero, after which GetProcDelegate
 * returns null instead of looking up exports.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace InsMan.Cmn
{
    public class UnManagedDll : IDisposable
    {
        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
        static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32", SetLastError = true)]
        static extern bool FreeLibrary(IntPtr hModule);

        private IntPtr moduleHandle = IntPtr.Zero;

        public UnManagedDll(string lpFileName)
        {
            this.moduleHandle = LoadLibrary(lpFileName);
            if (this.moduleHandle == IntPtr.Zero)
            {
                MessageBox.Show(lpFileName + "読込エラー");
            }
        }

        public IntPtr ModuleHandle
        {
            get { return this.moduleHandle; }
        }

        public T GetProcDelegate<T>(string method) where T : class
        {
            if (this.moduleHandle == IntPtr.Zero)
                return null;
            // An unknown export name makes GetProcAddress return a zero pointer, which the
            // conversion below rejects with an exception rather than returning null.
            IntPtr p = GetProcAddress(this.moduleHandle, method);
            return Marshal.GetDelegateForFunctionPointer(p, typeof(T)) as T;
        }

        #region IDisposable メンバ

        public void Dispose()
        {
            // Zeroing the handle after freeing it makes repeated Dispose calls do nothing.
            if (this.moduleHandle != IntPtr.Zero)
            {
                FreeLibrary(this.moduleHandle);
                this.moduleHandle = IntPtr.Zero;
            }
        }

        #endregion
    }
}
