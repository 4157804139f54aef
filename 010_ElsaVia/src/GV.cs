/*
 * Binds functions exported by the native GlobalVariable.dll that store and read doubles, keyed
 * either by an int or by a string name. SetLastError lets a caller read the native error through
 * Marshal.GetLastWin32Error right after a call.
 */
using System.Runtime.InteropServices;

namespace ElsaVia
{
    public class GV
    {
        [DllImport("GlobalVariable.dll", EntryPoint = "GV_SetDouble", SetLastError = true)]
        public static extern int GV_SetDouble(int name, double value);

        [DllImport("GlobalVariable.dll", EntryPoint = "GV_GetDouble", SetLastError = true)]
        public static extern double GV_GetDouble(int name);

        [DllImport("GlobalVariable.dll", EntryPoint = "GV_SetNamedDouble", SetLastError = true)]
        public static extern int GV_SetNamedDouble(string name, double value);

        [DllImport("GlobalVariable.dll", EntryPoint = "GV_GetNamedDouble", SetLastError = true)]
        static extern double GV_GetNamedDouble(string name, double err);

        /// <summary>
        /// Public wrapper over the private extern of the same name, always passing 0 as its second
        /// argument.
        /// </summary>
        public static double GV_GetNamedDouble(string name)
        {
            double err = 0;
            return GV_GetNamedDouble(name, err);
        }
    }
}
