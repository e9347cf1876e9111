/*
 * Shows modal message boxes with an empty caption. The icon matches the message kind, and the two
 * question helpers return the user's answer.
 */
using System.Windows.Forms;

namespace WelviVel.Helpers
{
    internal static class Msg
    {
        public static void Error(string text)
        {
            MessageBox.Show(text, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public static void Information(string text)
        {
            MessageBox.Show(text, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        public static void Warning(string text)
        {
            MessageBox.Show(text, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        /// <summary>
        /// Returns true only for Yes; closing the box counts as No.
        /// </summary>
        public static bool Quest(string text)
        {
            return MessageBox.Show(text, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
        public static DialogResult QuestWithCancel(string text)
        {
            return MessageBox.Show(text, "", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

    }
}
