// Stand-in for VoxelBusters Essential Kit AlertDialog (a native device dialog): a plain stand-in. Show logs the
// dialog ("AlertDialog shown: ...") and keeps it as AlertDialog.Shown until one of its buttons is pressed; the host's
// part (a test) presses one with Press(text), which closes the dialog and runs that button's call back.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VoxelBusters.CoreLibrary;

namespace VoxelBusters.EssentialKit
{
    public enum AlertDialogStyle { Default }

    public class AlertDialog
    {
        private static AlertDialog shown;
        private readonly List<(string text, Callback onClick, bool cancel)> buttons = new List<(string, Callback, bool)>();

        private AlertDialog() { }

        internal static void ResetForTests() => shown = null;

        /// <summary>Test-facing: the dialog on screen (the last one shown and not yet answered), or null.</summary>
        public static AlertDialog Shown => shown;

        public static AlertDialog CreateInstance(AlertDialogStyle preferredStyle = AlertDialogStyle.Default) => new AlertDialog();

        public string Title { get; set; }

        public string Message { get; set; }

        public void AddButton(string text, Callback onClick) => buttons.Add((text, onClick, false));

        public void AddCancelButton(string text, Callback onClick) => buttons.Add((text, onClick, true));

        public void Show()
        {
            if (buttons.Count == 0) throw new InvalidOperationException("An alert dialog needs at least one button.");
            shown = this;
            Debug.Log("AlertDialog shown: " + Title + " - " + Message + " [" + string.Join(" | ", buttons.Select(b => b.cancel ? b.text + " (cancel)" : b.text)) + "]");
        }

        /// <summary>Test-facing: the user presses the button with this text; the dialog closes and the button's call back runs.</summary>
        public void Press(string text)
        {
            if (shown != this) throw new InvalidOperationException("The dialog '" + Title + "' is not on screen.");
            var button = buttons.FirstOrDefault(b => b.text == text);
            if (button.text == null) throw new ArgumentException("The dialog '" + Title + "' has no button '" + text + "'.", nameof(text));
            shown = null;
            Debug.Log("AlertDialog pressed: " + text);
            button.onClick?.Invoke();
        }
    }
}
