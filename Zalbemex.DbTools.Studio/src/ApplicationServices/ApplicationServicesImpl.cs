/*
 * Handles application-level requests from plugins by forwarding them to the main form's static
 * members and instance, and by showing modal dialogs for connecting and for lists of errors. One
 * progress form is created with each instance and handed out unchanged through ProgressForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Common.Logging;
using Zalbemex.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Studio.Forms;

namespace Zalbemex.DbTools.Studio.ApplicationServices
{
	public class ApplicationServicesImpl : IApplicationServices
	{

		private ProgressForm _progressForm = new ProgressForm();

		#region IApplicationServices Members

		public RecentConnection ConnectToTheServer()
		{
			// The dialog is seeded with the recent-connections list. On OK the new connection is
			// added to the server explorer and to that list before being returned; cancel returns
			// null.
			using ( ServerConnectionForm form = new ServerConnectionForm( (RecentConnection[])MainForm.RecentServersManager.Items.ToArray( typeof( RecentConnection ) ) ) )
			{
				if ( form.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					MainForm.ServerExplorer.AddServer( form.Connection );
					MainForm.RecentServersManager.Add( form.Connection );
					return form.Connection;
				}
			}
			return null;
		}

		public RecentConnection ConnectToTheServer( RecentConnection connection )
		{
            using ( ServerConnectionForm form = new ServerConnectionForm( connection ) )
            {
                // Unlike the parameterless overload, this one returns the edited connection
                // without adding it to the explorer or the recent list.
                form.ReadOnly = false;
                if ( form.ShowDialog() == System.Windows.Forms.DialogResult.OK )
                {
                    return form.Connection;
                }
            }
            return null;
		}

		public RecentConnection ConnectToDatabase()
		{
			return new RecentConnection();
		}

		public void OpenPlugin( Guid pluginId, RecentConnection conn )
		{
			MainForm.Instance.OpenPlugin( pluginId, conn );
		}

        public void ClosePlugin( IPlugin plugin, bool confirm )
        {
            MainForm.Instance.ClosePlugin( plugin, confirm );
        }

		public void ShowExceptionDialog( List<Exception> exceptions, string caption, string statusText )
		{
			foreach ( Exception ex in exceptions )
			{
                // Every exception is logged as fatal before the dialog opens.
                LogManager.Instance.WriteFatal( ex );
			}

			ExceptionListForm exListForm = new ExceptionListForm( exceptions, caption, statusText );
			exListForm.ShowDialog();
			exListForm.Dispose();
		}

		#endregion


		public IProgressForm ProgressForm
		{
			get { return _progressForm; }
		}

        public void LOG_WriteFatal( Exception ex )
        {
            LogManager.Instance.WriteFatal( ex );
        }

	}
}
