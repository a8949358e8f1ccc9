/*
 * Validates the new external application form by yielding one message for each failed check; an
 * empty sequence means every check passed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using PowerBar.Backends;
using PowerBar.Lingo;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
    public partial class NewExternalApp : FloatingWindow
    {
        /// <summary>
        /// As an iterator, no check runs until the result is enumerated, and stopping early skips
        /// later checks, including the trim below.
        /// </summary>
        IEnumerable<string> CheckAppInput()
        {
            if (string.IsNullOrEmpty(textBoxName.Text))
            {
                yield return "Enter a name please !";
            }
            if (string.IsNullOrEmpty(textBoxCommandLine.Text))
            {
                yield return "Enter the command-line please !";
            }
            // Selection index 1 requires a typed directory that exists on disk.
            if (comboBoxCurWorkDir.SelectedIndex == 1 && 
                (string.IsNullOrEmpty(textBoxWorkDir.Text) || (!Directory.Exists(textBoxWorkDir.Text))))
            {
                yield return "Select a working directory or leave the selection to either command path or current directory";
            }

            // With index 0 the title box must hold the path of an existing file.
            if (comboBoxSetWindow.SelectedIndex == 0) // Check Window Definition
            {
                if ((string.IsNullOrEmpty(textBoxWndTitle.Text)) || (!File.Exists(textBoxWndTitle.Text)))
                {
                    yield return "The path to the SetWindowLib.dll is not valid";
                }
            }
            else // Check Window Position
            {
                // Writes back to the box, so trimming persists: "( 10, 20 )" becomes "10, 20",
                // while "()" becomes empty and fails.
                textBoxWndPos.Text = textBoxWndPos.Text.Trim('(', ')').Trim();
                if ((string.IsNullOrEmpty(textBoxWndPos.Text)))
                {
                    yield return "The window dimensions are not valid";
                }
            }

            if (((string)comboBoxCurWorkDir.SelectedItem == "As Path") && (comboBoxSetWindow.SelectedIndex == 1))
            {
                yield return "The SetWindow cannot be run without a Working Directory.";
            }
        }
    }
}
