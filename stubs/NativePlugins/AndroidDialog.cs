// Stand-in for the native plug-ins' device dialog: prints the dialog and answers with AndroidDialog.Answer on the next frame.
using System;
using UnityEngine;

public enum AndroidDialogResult { YES, NO, NEUTRAL, CLOSED }

public class AndroidDialog
{
    static AndroidDialog()
    {
        EngineHost.OnReset(() => { Answer = AndroidDialogResult.NO; Last = null; });
    }

    // The button the user presses; No unless a test or the host says otherwise.
    public static AndroidDialogResult Answer { get; set; } = AndroidDialogResult.NO;

    public static AndroidDialog Last { get; private set; }

    public string Title { get; private set; }
    public string Message { get; private set; }

    public event Action<AndroidDialogResult> ActionComplete;

    public static AndroidDialog Create(string title, string message, string yes, string no)
    {
        var dialog = new AndroidDialog { Title = title, Message = message };
        Last = dialog;
        Console.WriteLine("[dialog] " + title + ": " + message + " [" + yes + "/" + no + "]");
        EngineHost.Post(() => dialog.ActionComplete?.Invoke(Answer));
        return dialog;
    }
}
