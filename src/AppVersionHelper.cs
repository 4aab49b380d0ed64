/*
 * Exposes the running app's version string and build GUID through static accessors.
 */
using UnityEngine;

public static class AppVersionHelper
{
    // Human-readable version
    public static string GetVersionName()
    {
        return Application.version;
    }

    public static string GetBuildNumber()
    {
        return Application.buildGUID;
    }
}
