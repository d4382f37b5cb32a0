/*
 * Starts the OSK.exe process, silently ignoring any exception from starting it.
 */
using System.Diagnostics;
using UnityEngine;


public static class OnScreenKeyboard
{
    public static void OpenOnScreenKeyboard()
    {
        try
        {
            Process.Start("OSK.exe");
        }
        catch {}
    }
}
