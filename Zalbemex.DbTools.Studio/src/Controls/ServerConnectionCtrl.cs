/*
 * The connection dialog's form body, built in code as five label-and-field rows. Choosing an
 * authentication mode enables or disables the credential fields. The Connection setter loads a
 * stored connection and locks the server name, while the other fields can still be edited. The
 * host reads the entries back through ServerName, UserName, Password, AuthMode and
 * isRememberPassword, and should call OnShown once the dialog appears so the focus lands on the
 * next field to fill.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Zalbemex.DbTools.Common;

namespace Zalbemex.DbTools.Studio.Controls
{
    /// <summary>
    /// The fields of the connection dialog: server name (with the recent servers), authentication,
    /// user, password and whether the password is remembered.
    /// </summary>
    public class ServerConnectionCtrl : UserControl
    {
        /// <summary>
        /// Only the last object assigned through Connection. Edits in the fields are never written
        /// back to it.
        /// </summary>
        private RecentConnection _connection;
        private ComboBox comboServer = new ComboBox();
        private ComboBox comboAuth = new ComboBox();
        private TextBox textUser = new TextBox();
        private TextBox textPassword = new TextBox();
        private CheckBox checkRemember = new CheckBox();

        public ServerConnectionCtrl()
        {
            comboAuth.DropDownStyle = ComboBoxStyle.DropDownList;
            comboAuth.Items.AddRange( new object[] { "Windows Authentication", "SQL Server Authentication" } );
            // The handler is attached before the initial selection, so selecting SQL Server
            // authentication runs it and sets the fields' enabled state.
            comboAuth.SelectedIndexChanged += new EventHandler( comboAuth_SelectedIndexChanged );
            comboAuth.SelectedIndex = 1;
            textPassword.UseSystemPasswordChar = true;
            checkRemember.Text = "Remember password";
            AddRow( "Server name:", comboServer, 10 );
            AddRow( "Authentication:", comboAuth, 40 );
            AddRow( "User name:", textUser, 70 );
            AddRow( "Password:", textPassword, 100 );
            AddRow( "", checkRemember, 130 );
            Size = new Size( 321, 205 );
        }

        /// <summary>
        /// The rows are 30 pixels apart. The label is offset by 3 pixels to line up with the
        /// field's text, and the field stretches with the control's width (105 + 210 = 315 of 321).
        /// </summary>
        private void AddRow( string caption, Control field, int top )
        {
            Label label = new Label();
            label.Text = caption;
            label.SetBounds( 0, top + 3, 100, 20 );
            field.SetBounds( 105, top, 210, 21 );
            field.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add( label );
            Controls.Add( field );
        }

        private void comboAuth_SelectedIndexChanged( object sender, EventArgs e )
        {
            // Windows authentication needs no credentials, so user, password and remember are
            // disabled for it.
            bool sqlServer = AuthMode == AuthenticationMode.SQLServer;
            textUser.Enabled = sqlServer;
            textPassword.Enabled = sqlServer;
            checkRemember.Enabled = sqlServer;
        }

        public RecentConnection[] RecentConnections
        {
            set
            {
                comboServer.Items.Clear();
                // Only server names are listed. The dropdown keeps the array's order and any
                // repeated names.
                foreach( RecentConnection conn in value )
                    comboServer.Items.Add( conn.ServerName );
            }
        }

        /// <summary>
        /// Shows a connection's values, its password or else the remembered one, with the server
        /// name locked.
        /// </summary>
        public RecentConnection Connection
        {
            get { return _connection; }
            set
            {
                _connection = value;
                comboServer.Text = value.ServerName;
                AuthMode = value.AuthenticationMode;
                textUser.Text = value.UserName;
                textPassword.Text = value.Password ?? value.PasswordInRegistry;
                // The box is ticked when the connection has a password in the registry.
                checkRemember.Checked = value.PasswordInRegistry != null;
                // Locks only the server combo. The other fields stay editable.
                ReadOnly = true;
            }
        }

        public string ServerName
        {
            get { return comboServer.Text; }
        }

        public string UserName
        {
            get { return textUser.Text; }
        }

        public string Password
        {
            get { return textPassword.Text; }
        }

        public AuthenticationMode AuthMode
        {
            // Index 0 is Windows. Any other index, including -1, reads as SQL Server.
            get { return comboAuth.SelectedIndex == 0 ? AuthenticationMode.Windows : AuthenticationMode.SQLServer; }
            // Any mode other than Windows selects SQL Server. The change fires the handler, which
            // updates the enabled fields.
            set { comboAuth.SelectedIndex = value == AuthenticationMode.Windows ? 0 : 1; }
        }

        public bool isRememberPassword
        {
            get { return checkRemember.Checked; }
        }

        public bool ReadOnly
        {
            get { return !comboServer.Enabled; }
            set { comboServer.Enabled = !value; }
        }

        /// <summary>
        /// Puts the focus on the first field still to be filled.
        /// </summary>
        public void OnShown()
        {
            if( ServerName.Length == 0 )
                comboServer.Select();
            else if( AuthMode == AuthenticationMode.Windows )
                comboAuth.Select();
            else if( UserName.Length == 0 )
                textUser.Select();
            else
                textPassword.Select();
        }
    }
}
