/*
 * Returns milliseconds since device boot, read from Android's SystemClock.elapsedRealtime through
 * Unity's Java bridge; GetSystemUptime simply forwards to the private reader.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public static class DeviceUptime
{
    private static ulong GetDeviceUptime()
    {
        Int64 elapsedRealtime;
        using( var systemClock = new AndroidJavaObject( "android.os.SystemClock" ) )
        {
            elapsedRealtime = systemClock.CallStatic<Int64>( "elapsedRealtime" );
        }
        return (ulong)elapsedRealtime;
    }

    public static ulong GetSystemUptime()
    {
        return GetDeviceUptime();
    }
}
