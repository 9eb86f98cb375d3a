// Stand-in for the native plug-ins' share sheet: the device's sheet is not rebuilt; the shared text is printed on its own line.
using System;

public static class ShareSheet
{
    public static void Share(string text) { Console.WriteLine("Share: " + text); }
}
