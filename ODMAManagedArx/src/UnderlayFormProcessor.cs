/*
 * Recognises host dialogs by their window caption and acts on two kinds. For an attach-underlay
 * dialog it reads the file-name field. When that path lies in the DMS working folder and maps to a
 * document id, it copies the current version out over the working copy. The publish save prompt
 * counts as recognised only while DisablePublishSaveConfirmation(true) is in effect, and is then
 * ended with the No result. ProcessForm reads the caption again rather than relying on an earlier
 * IsFormRecognized call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using CivilDataShortcut;

namespace ODMAManagedArx
{
    /// <summary>
    /// Handles host dialogs: before an underlay is attached from a DMS working copy, the current
    /// version is copied out; while the publish save confirmation is disabled, the publish save
    /// prompt is closed as answered so publishing goes on.
    /// </summary>
    internal class UnderlayFormProcessor
    {
        internal static readonly UnderlayFormProcessor Instance = new UnderlayFormProcessor();

        private const string UnderlayCaptionStart = "Attach";
        private const string UnderlayCaptionEnd = "Underlay";
        private const string PublishSavePromptCaption = "Publish - Save Sheet List";
        /// <summary>The file-name field of the underlay dialog.</summary>
        private const int FileNameFieldId = 1152;
        /// <summary>
        /// The Win32 dialog result for No, passed to EndDialog as the prompt's answer.
        /// </summary>
        private const int IDNO = 7;

        private bool publishSaveConfirmationDisabled;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextW(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

        [DllImport("user32.dll")]
        private static extern bool EndDialog(IntPtr hDlg, IntPtr nResult);

        internal void DisablePublishSaveConfirmation(bool disable)
        {
            publishSaveConfirmationDisabled = disable;
        }

        internal bool IsFormRecognized(IntPtr hwnd)
        {
            string caption = GetText(hwnd);
            return IsUnderlayForm(caption) || IsPublishSavePrompt(caption);
        }

        internal void ProcessForm(IntPtr hwnd)
        {
            string caption = GetText(hwnd);
            if (IsUnderlayForm(caption))
            {
                string path = GetText(GetDlgItem(hwnd, FileNameFieldId));
                // A path outside the working folder, or one that maps to no document, leaves the
                // dialog untouched.
                if (WDManager.LooksLikeDmsPath(path))
                {
                    string odmaId = WDManager.Dms.GetOdmaidByFilename(path);
                    if (!String.IsNullOrEmpty(odmaId))
                    {
                        WDManager.Dms.CopyOutDocument(odmaId);
                    }
                }
            }
            else if (IsPublishSavePrompt(caption))
            {
                EndDialog(hwnd, new IntPtr(IDNO));
            }
        }

        private static bool IsUnderlayForm(string caption)
        {
            // Both checks are case-sensitive; a caption such as "Attach PDF Underlay" passes.
            return caption.StartsWith(UnderlayCaptionStart) && caption.EndsWith(UnderlayCaptionEnd);
        }

        private bool IsPublishSavePrompt(string caption)
        {
            return publishSaveConfirmationDisabled && caption == PublishSavePromptCaption;
        }

        private static string GetText(IntPtr hwnd)
        {
            // Captions longer than 259 characters come back cut off, because the 260-character
            // buffer also holds the terminating null.
            StringBuilder text = new StringBuilder(260);
            GetWindowTextW(hwnd, text, text.Capacity);
            return text.ToString();
        }
    }
}
