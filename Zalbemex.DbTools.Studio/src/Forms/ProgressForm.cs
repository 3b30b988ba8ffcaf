/*
 * A modal progress dialog for work done on another thread. ShowProgressForm stores the thread and
 * its optional argument and opens the dialog. The thread is started only from OnShown, after the
 * window exists. The worker then calls UpdateProgress and finally CloseProgressForm. Those calls
 * marshal to the UI thread with BeginInvoke, and the result passed to CloseProgressForm becomes
 * ShowDialog's return value. Cancel only raises CancelClick, so the worker must notice that itself
 * and close the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Zalbemex.DbTools.Common;

namespace Zalbemex.DbTools.Studio.Forms
{
    /// <summary>
    /// Modal while the given thread runs; the thread reports through UpdateProgress and ends the
    /// form with CloseProgressForm.
    /// </summary>
    public class ProgressForm : Form, IProgressForm
    {
        private Label labelMessage = new Label();
        private ProgressBar progressBar = new ProgressBar();
        private Button buttonCancel = new Button();
        private Thread _thread;
        private object _param;

        public event CancelEventHandler CancelClick;

        public ProgressForm()
        {
            labelMessage.SetBounds( 12, 12, 360, 20 );
            progressBar.SetBounds( 12, 38, 360, 20 );
            buttonCancel.SetBounds( 297, 68, 75, 23 );
            buttonCancel.Text = "Cancel";
            buttonCancel.Click += new EventHandler( buttonCancel_Click );
            Controls.AddRange( new Control[] { labelMessage, progressBar, buttonCancel } );
            ClientSize = new Size( 384, 100 );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
        }

        public DialogResult ShowProgressForm( string caption, Thread thread, object param )
        {
            return ShowProgressForm( caption, thread, param, true );
        }

        public DialogResult ShowProgressForm( string caption, Thread thread, object param, bool showCancelButton )
        {
            return ShowProgressForm( caption, thread, param, showCancelButton, false );
        }

        public DialogResult ShowProgressForm( string caption, Thread thread, object param, bool showCancelButton, bool topMost )
        {
            Text = caption;
            _thread = thread;
            _param = param;
            buttonCancel.Visible = showCancelButton;
            TopMost = topMost;
            progressBar.Value = 0;
            labelMessage.Text = string.Empty;
            // Blocks until CloseProgressForm sets DialogResult.
            return ShowDialog();
        }

        protected override void OnShown( EventArgs e )
        {
            base.OnShown( e );
            Thread thread = _thread;
            // Cleared before starting, so a later Shown event cannot start the same thread again.
            _thread = null;
            // A null argument uses the parameterless Start.
            if( thread != null && _param != null )
                thread.Start( _param );
            else if( thread != null )
                thread.Start();
        }

        public void UpdateProgress( int progress, string message )
        {
            BeginInvoke( new MethodInvoker( delegate
            {
                // Clamped to 0..100, the progress bar's default range, so out-of-range input
                // cannot make the setter throw. Example: 130 shows as 100, and -5 shows as 0.
                progressBar.Value = Math.Max( 0, Math.Min( 100, progress ) );
                labelMessage.Text = message;
            } ) );
        }

        public void UpdateProgress( int percentage )
        {
            BeginInvoke( new MethodInvoker( delegate { progressBar.Value = Math.Max( 0, Math.Min( 100, percentage ) ); } ) );
        }

        public void CloseProgressForm( DialogResult result )
        {
            // Setting DialogResult on the modal form closes it.
            BeginInvoke( new MethodInvoker( delegate { DialogResult = result; } ) );
        }

        public bool IsProgressFormActive()
        {
            return Visible;
        }

        private void buttonCancel_Click( object sender, EventArgs e )
        {
            // Does not close the form or stop the thread. The handlers have to act on it.
            if( CancelClick != null )
                CancelClick( this, new CancelEventArgs() );
        }
    }
}
