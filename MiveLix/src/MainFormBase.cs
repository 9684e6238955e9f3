/*
 * Provides a main window that hosts one maximized MDI child at a time and reports otherwise
 * unhandled exceptions. Opening a form first tries to close all current children. Any child can
 * ask its main form to swap in a successor. Once shown, the window routes UI-thread and app-domain
 * exceptions to the Log helpers.
 */
using CydaRio;

namespace MiveLix
{
    public class MainFormBase : Form
    {

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
        }



        protected bool OurCloseAllMDIForm()
        {
            // Stops at the first child still attached after Close, which counts as a refused
            // close; later children stay open and false is returned.
            foreach (Form f1 in MdiChildren)
            {
                f1.Close();
                if (f1.IsMdiChild) return false;
            }
            return true;
        }

        public bool OurOpenMDIForm(FormBase f)
        {
            try
            {
                if (!OurCloseAllMDIForm())
                    return false;

                // Without caption buttons the child cannot be minimized, restored or closed from
                // its own title bar.
                f.MinimizeBox = false;
                f.MaximizeBox = false;
                f.ControlBox = false;

                f.MdiParent = this;
                f.WindowState = FormWindowState.Maximized;
                f.Show();

                // A form may flag during Show that it cannot stay open; it is closed and that is
                // reported as a failed open.
                if (f.FormMustClose)
                    f.Close();
                return !f.FormMustClose;
            }
            catch (Exception)
            {
                // A form that throws while opening is closed before the exception propagates, so
                // it is not left attached to this parent.
                f.Close();
                throw;
            }
        }

        public static bool OurOpenMDIFormFromOtherMDIForm(Form PrevForm, FormBase NextForm)
        {
            // PrevForm must be an MDI child of a MainFormBase; otherwise an ApplicationException
            // is thrown.
            if (PrevForm.MdiParent is not MainFormBase mainForm) throw new ApplicationException("Internal error: PrevForm.parent is not inherit from StartDBForm!");
            return mainForm.OurOpenMDIForm(NextForm);
        }

        private void OnThreadException(object? sender, ThreadExceptionEventArgs e)
        {
            // Reporting failures are swallowed so this handler itself never throws.
            try
            {
                Log.ErrMsgBox(this, e.Exception);
            }
            catch (Exception)
            {
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if (e.ExceptionObject != null)
                    Log.LogMsgBox(this, "UnhandledException in: " + e.ExceptionObject.ToString(),
                        Microsoft.Extensions.Logging.LogLevel.Error);
            }
            catch (Exception)
            {
            }
        }



    }
}
