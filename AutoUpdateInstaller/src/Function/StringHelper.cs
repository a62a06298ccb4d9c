/*
 * Provides the string helper instance that is registered globally. It relies entirely on inherited
 * base behavior.
 */
using CytaNo.Function;
using CytaNo.ViewModels;
using System.IO.IsolatedStorage;
using System.IO.Pipes;
using System.Runtime.InteropServices.WindowsRuntime;

namespace AutoUpdateInstaller.Function
{
    internal class StringHelper : StringHelperBase
    {
        public StringHelper()
        {
        }
    }
}
