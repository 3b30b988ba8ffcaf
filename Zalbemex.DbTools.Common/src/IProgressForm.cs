using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// Summary description for IProgressForm.
    /// </summary>
    public interface IProgressForm
    {
        // metoda, dostepna dla implementujacego formularza
        DialogResult ShowProgressForm( string caption, Thread thread, object param );
        /// <summary>
        /// Each overload adds one option: first a cancel button, then topmost display.
        /// </summary>
        DialogResult ShowProgressForm( string caption, Thread thread, object param, bool showCancelButton );
        DialogResult ShowProgressForm( string caption, Thread thread, object param, bool showCancelButton, bool topMost );

        // event reaguja na kliknienie w przycisk Anuluj
        event CancelEventHandler CancelClick;
        /// <summary>
        /// Progress can be reported with a status message or as a bare percentage.
        /// </summary>
        void UpdateProgress( int progress, string message );
        void UpdateProgress( int percentage );

        void CloseProgressForm( DialogResult result );

        bool IsProgressFormActive();
    }
}
