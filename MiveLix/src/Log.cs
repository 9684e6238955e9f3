/*
 * Reports messages and exceptions to the application log and, unless CydaRio.Application.NoUI is
 * set, also in a modal message box. Every LogMsgBox overload passes its arguments on to mb. mb
 * writes the log entry tagged with the caller's file name, picks an icon from the log level and
 * shows the box. With no UI it returns the caller's default answer instead.
 */
using CydaRio;
using System.Text;
using Microsoft.Extensions.Logging;

using static System.IO.Path;
using static System.Windows.Forms.DialogResult;
using static Microsoft.Extensions.Logging.LogLevel;
using static System.Windows.Forms.MessageBoxButtons;
using static System.Windows.Forms.MessageBoxIcon;
using System.IO;
using static System.Windows.Forms.MessageBoxDefaultButton;

namespace MiveLix
{
    public static class Log
    {
        /// <summary>
        /// Logs the full exception text, stack trace included, but the box shows only the messages
        /// of the exception and each inner one, outermost first, one per line; an error A wrapping
        /// B reads "A" then "B".
        /// </summary>
        public static void ErrMsgBox(IWin32Window parent, Exception ex)
        {
            if (CydaRio.Application.Log != null) CydaRio.Application.Log.OurLog(LogLevel.Error, ex.ToString());
            StringBuilder b = new();
            while (true)
            {
                b.AppendLine(ex.Message);
                if (ex.InnerException == null) break;
                ex = ex.InnerException;
            }
            if (!CydaRio.Application.NoUI) MessageBox.Show(parent, b.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows an informational box with an OK button; the object's ToString is both shown and
        /// logged, and the result is discarded.
        /// </summary>
        public static void LogMsgBox(IWin32Window parent, object obj, [System.Runtime.CompilerServices.CallerFilePath] string callerName = "")
        {
            _ = mb(parent, obj.ToString() ?? "null", obj, MessageBoxButtons.OK, DialogResult.OK, Button1, LogLevel.Information, callerName);
        }

        public static void LogMsgBox(IWin32Window parent, object obj, LogLevel type, [System.Runtime.CompilerServices.CallerFilePath] string callerName = "")
        {
            _ = mb(parent, obj.ToString() ?? "null", obj, MessageBoxButtons.OK, DialogResult.OK, Button1, type, callerName);
        }

        /// <summary>
        /// Returns the button pressed, or DefaultAnswer when NoUI is set, so a question gets a
        /// fixed answer in runs without UI.
        /// </summary>
        public static DialogResult LogMsgBox(IWin32Window parent, string text, MessageBoxButtons Buttons, DialogResult DefaultAnswer, LogLevel type, [System.Runtime.CompilerServices.CallerFilePath] string callerName = "")
        {
            return mb(parent, text, text, Buttons, DefaultAnswer, Button1, type, callerName);
        }

        public static DialogResult LogMsgBox(IWin32Window parent, string text, MessageBoxButtons Buttons, DialogResult DefaultAnswer, MessageBoxDefaultButton DefaultButtons, LogLevel type, [System.Runtime.CompilerServices.CallerFilePath] string callerName = "")
        {
            return mb(parent, text, text, Buttons, DefaultAnswer, DefaultButtons, type, callerName);
        }

        private static DialogResult mb(IWin32Window Parent, string UItext, object Text, MessageBoxButtons Buttons, DialogResult DefaultAnswer, MessageBoxDefaultButton DefaultButtons, LogLevel Type, string callerName)
        {//LogLevel.Information, OK, OK, Button1
            // CallerFilePath supplies a full source path, of which only the file name is kept, so
            // a call from C:\src\Form1.cs is logged as "text (Form1.cs)".
            if (CydaRio.Application.Log != null) CydaRio.Application.Log.OurLog(Type, (Text.ToString() ?? "null") + " (" + GetFileName(callerName) + ")");
            if (CydaRio.Application.NoUI) return DefaultAnswer;
            string s = CydaRio.Application.ProgramMainTitle ?? "";
            MessageBoxIcon icon;
            // Error and Critical get the error icon; Information and any unlisted level get the
            // information icon.
            switch (Type)
            {
                case LogLevel.Error:
                case LogLevel.Critical:
                    icon = MessageBoxIcon.Error; break;
                case LogLevel.Warning:
                    icon = MessageBoxIcon.Error; break;
                case LogLevel.Information:
                    icon = MessageBoxIcon.Information; break;
                default:
                    icon = MessageBoxIcon.Information; break;
            }
            return MessageBox.Show(Parent, UItext, s, Buttons, icon, DefaultButtons);
        }
    }
}
