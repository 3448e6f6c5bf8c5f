/*
 * Tells a running agent that settings changed by posting a registered window message to the window
 * found by the agent's class name.
 */
using System.Runtime.InteropServices;

namespace CursorLang.Core.Services;

internal static class SettingsSignal
{
    internal const string AgentWindowClass = "CursorLang.Agent.Window";
    /// <summary>
    /// Registering the same string returns the same id in every process, so the sender and the
    /// agent agree on it.
    /// </summary>
    internal static uint Message { get; } = RegisterWindowMessage("CursorLang.SettingsChanged");

    [DllImport("user32.dll", EntryPoint = "RegisterWindowMessageW", CharSet = CharSet.Unicode)]
    private static extern uint RegisterWindowMessage(string lpString);

    [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindow(string? lpClassName, string? lpWindowName);

    [DllImport("user32.dll", EntryPoint = "PostMessageW", CharSet = CharSet.Unicode)]
    private static extern bool PostMessage(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam);

    internal static void NotifyAgent()
    {
        var window = FindWindow(AgentWindowClass, null);
        if (window != IntPtr.Zero)
        {
            // Posting returns without waiting, and if no agent window exists, nothing is sent.
            PostMessage(window, Message, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
