// Stand-in for the host program (Siemens.Automation.UI.Controls), not the real host: a small working replacement.
using System;
using System.Windows.Forms;

namespace Siemens.Automation.UI.Controls
{
    /// <summary>Open-file dialog without a window: answers NextAnswer (then clears it), or Cancel when none is set.</summary>
    public class PlatformOpenFileDialog : IDisposable
    {
        public static string NextAnswer { get; set; }

        public string Filter { get; set; }
        public string FileName { get; set; }

        public DialogResult ShowDialog()
        {
            var answer = NextAnswer;
            NextAnswer = null;
            if (string.IsNullOrEmpty(answer))
            {
                return DialogResult.Cancel;
            }
            FileName = answer;
            return DialogResult.OK;
        }

        public void Dispose()
        {
        }
    }
}
