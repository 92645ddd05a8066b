/*
 * Holds build metadata as public static strings that any code can read or reassign at runtime.
 */
using System;

public static class BuildInfo
{
    public static String BUILD_TIME = "19/08/2025 11:14:04";
    public static String BUNDLE_VERSION = "320";
    public static String DLC_Profile = "Production";
}
