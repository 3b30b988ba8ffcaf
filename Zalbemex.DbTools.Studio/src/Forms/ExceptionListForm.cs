/*
 * A fixed modal dialog that lists one line per exception as "TypeName: Message". The list items
 * are added in the same order as the given list, so a list index maps straight into it. Selecting
 * a line shows that exception's full ToString text in a read-only box. The first exception is
 * selected on opening.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zalbemex.DbTools.Studio.Forms
{
    /// <summary>
    /// Lists exceptions under a caption and a status text; the selected one's details show below.
    /// </summary>
    public class ExceptionListForm : Form
    {
        private Label labelStatus = new Label();
        private ListBox listExceptions = new ListBox();
        private TextBox textDetails = new TextBox();
        private Button buttonOk = new Button();
        private List<Exception> _exceptions;

        public ExceptionListForm( List<Exception> exceptions, string caption, string statusText )
        {
            _exceptions = exceptions;
            Text = caption;
            labelStatus.Text = statusText;
            labelStatus.SetBounds( 12, 9, 460, 20 );
            listExceptions.SetBounds( 12, 32, 460, 120 );
            foreach( Exception ex in exceptions )
                listExceptions.Items.Add( ex.GetType().Name + ": " + ex.Message );
            // The handler is attached before index 0 is selected, so the first exception's details
            // are already shown when the dialog opens.
            listExceptions.SelectedIndexChanged += new EventHandler( listExceptions_SelectedIndexChanged );
            textDetails.Multiline = true;
            textDetails.ReadOnly = true;
            textDetails.ScrollBars = ScrollBars.Both;
            textDetails.SetBounds( 12, 158, 460, 150 );
            buttonOk.Text = "OK";
            // Clicking OK sets the dialog result and closes the modal form.
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.SetBounds( 397, 316, 75, 23 );
            Controls.AddRange( new Control[] { labelStatus, listExceptions, textDetails, buttonOk } );
            AcceptButton = buttonOk;
            ClientSize = new Size( 484, 350 );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // An empty list selects nothing and leaves the details blank.
            if( exceptions.Count > 0 )
                listExceptions.SelectedIndex = 0;
        }

        private void listExceptions_SelectedIndexChanged( object sender, EventArgs e )
        {
            textDetails.Text = _exceptions[listExceptions.SelectedIndex].ToString();
        }
    }
}
