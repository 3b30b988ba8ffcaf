/*
 * Gives plugins a shared base implementation of IPlugin, in which subclasses supply the window,
 * the server panel and the uninstall UI. Assigning Connection, directly or through Init(conn),
 * opens a SqlConnection from the host's connection string, raises Connected and then calls
 * OnConnected; Close and the next assignment close that connection. Host services are looked up on
 * first use through the static ApplicationServices registry, cached per instance, and throw when
 * the host exports no implementation.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SqlClient;

using Zalbemex.DbTools.Common;

namespace Zalbemex.DbTools.Plugin.Framework
{
	public abstract class PluginBase : IPlugin
	{
        private IDatabaseServices _dbServices;
        private IApplicationServices _appServices;

        private List<Exception> _exceptions = new List<Exception>();
        private List<Exception> _nonCriticalExceptions = new List<Exception>();
        private Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private RecentConnection _connection = null;
        /// <summary>
        /// Owned by this instance: it is opened only in the Connection setter, closed by Close or
        /// by the next assignment, and exposed through NativeConnection.
        /// </summary>
        private SqlConnection _sqlConn;

        private IPluginFactory _factory = null;
        private string _fileName = String.Empty;

		public abstract Control GetWindow();
        public abstract Control GetServerInformationalPanel();
        public abstract void DeinstallUI(bool showWarning, bool showErrors);

        public static void UploadSpyEvents(string s)
        {
            try
            {
            }
            catch { }
        }

		public virtual bool CanClose(bool confirm)
		{
			return true;
		}

		public virtual bool Activated()
		{
			return true;
		}

		public virtual PluginTypes PluginType
		{
			get{ return PluginTypes.ServerAnalysis; }
		}


		#region IPlugin Members
		public virtual void Init()
		{
		}

		/// <summary>
		/// Goes through the Connection setter, so this opens the database connection and raises
		/// Connected before it returns.
		/// </summary>
		public virtual void Init(RecentConnection conn)
		{
			this.Connection = conn;
		}

		/// <summary>
		/// Only the SqlConnection is closed; Connection keeps its value, so afterwards
		/// NativeConnection returns the closed connection object rather than null.
		/// </summary>
		public virtual void Close()
		{
            if (_sqlConn != null)
            {
                _sqlConn.Close();
            }
		}

        public RecentConnection Connection
        {
            get { return _connection; }
            // Each assignment closes the previous SqlConnection and opens a new one. Open
            // throws if the server cannot be reached, and then neither Connected nor OnConnected
            // run.
            set
            {
                if (_sqlConn != null)
                {
                    _sqlConn.Close();
                }

                // Keep track of the connection.
                _connection = value;
                // Reading DatabaseServices here may be its first use, so a host without an
                // IDatabaseServices implementation makes this assignment throw after _connection
                // has already been replaced.
                _sqlConn = new SqlConnection(DatabaseServices.GetConnectionString(_connection));
                _sqlConn.Open();

                if (Connected != null)
                {
                    Connected(this, EventArgs.Empty);
                }

                OnConnected();
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// Null also counts as a file: after FileName = null, null compares unequal to
        /// String.Empty, so this returns true.
        /// </summary>
        public Boolean IsDataXML
        {
            get { return FileName != String.Empty; }
        }

        public IDbConnection NativeConnection
        {
            get
            {
                // Before any Connection assignment there is no connection, so null is returned.
                if (_connection == null)
                {
                    return null;
                }

                return _sqlConn;
            }
        }

        public event EventHandler Connected;


        /// <summary>
        /// The interface only reads this property; whoever creates the plugin must assign it,
        /// otherwise it stays null.
        /// </summary>
        public IPluginFactory PluginFactory
        {
            get { return _factory; }
            set { _factory = value; }
        }
		#endregion

        public virtual String DisplayName { get { return String.Empty; } }
        protected virtual void OnConnected()
        { }

        public virtual IDatabaseServices DatabaseServices
        {
            get
            {
                if (_dbServices == null)
                {
                    // GetService caches one instance per interface type in a static dictionary, so
                    // every plugin receives the same host object. The full namespace is needed
                    // because this property's name hides the class.
                    _dbServices = (IDatabaseServices)Zalbemex.DbTools.Plugin.Framework.ApplicationServices
                        .GetService(typeof(IDatabaseServices));
                    if (_dbServices == null)
                    {
                        throw new ApplicationException
                            ("IDatabaseServices interface not imlpemented by host environment.");
                    }
                }
                return _dbServices;
            }
        }

        public IApplicationServices ApplicationServices
        {
            get
            {
                if (_appServices == null)
                {
                    _appServices = (IApplicationServices)Zalbemex.DbTools.Plugin.Framework.ApplicationServices
                        .GetService(typeof(IApplicationServices));
                    if (_appServices == null)
                    {
                        throw new ApplicationException
                            ("IApplicationServices interface not imlpemented by host environment.");
                    }
                }
                return _appServices;
            }
        }

        /// <summary>
        /// These lists are handed out by reference and never cleared here, so callers add to them
        /// and clear them directly.
        /// </summary>
        public List<Exception> Exceptions
        {
            get { return _exceptions; }
        }

        public List<Exception> NonCriticalExceptions
        {
            get { return _nonCriticalExceptions; }
        }

        public Dictionary<string, object> Parameters
        {
            get { return _parameters; }
        }

        public virtual void ShowModal()
        {
        }

        /// <summary>
        /// Uses the current Connection; if none was assigned, a null connection is passed to the
        /// host.
        /// </summary>
        public virtual bool IsSysAdminServerRole()
        {
            return DatabaseServices.IsSysAdminServerRole(Connection);
        }

        public virtual void SendReport()
        {
        }
    }
}
