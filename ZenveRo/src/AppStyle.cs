/*
 * Extends the shared style base and exposes a fixed version string.
 */
using System;
using MahApps.Metro;

namespace ZenveRo
{
    class AppStyle : CytaNo.AppStyleBase
    {
        public static readonly string Version = "1.3";
    }
}
