using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zalbemex.DbTools.Tests
{
    /// <summary>
    /// Closes the modal windows that the code under test opens, from inside their message loop.
    /// </summary>
    internal static class Dialogs
    {
        /// <summary>
        /// The next open window whose caption starts with the given text is closed with the result,
        /// after the optional inspect has seen it; the returned list collects the caption it closed.
        /// </summary>
        public static List<string> CloseWhenShown( string caption, DialogResult result, Action<Form> inspect = null )
        {
            var closed = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach( Form form in new List<Form>( EnumerateOpenForms() ) )
                {
                    if( form.Visible && form.Modal && form.Text.StartsWith( caption ) )
                    {
                        timer.Stop();
                        closed.Add( form.Text );
                        if( inspect != null )
                            inspect( form );
                        form.DialogResult = result;
                        return;
                    }
                }
            };
            timer.Start();
            return closed;
        }

        private static IEnumerable<Form> EnumerateOpenForms()
        {
            foreach( Form form in Application.OpenForms )
                yield return form;
        }
    }
}
