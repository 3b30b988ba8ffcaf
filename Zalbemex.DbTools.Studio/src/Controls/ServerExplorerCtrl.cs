/*
 * Shows a tree of remembered servers, plus recent traces while that node exists, and lets the user
 * connect to a server, list the plugins for it, and open plugins or their installed instances
 * through MainForm. Each server node starts with one untagged placeholder child so the tree draws
 * an expand box. Expanding a server runs AfterExpand and then ExpandServer, which asks for
 * credentials through ServerConnectionForm when the connection is down and then rebuilds the
 * children in RefreshServerNode. Node kinds are told apart by ImageKey and by Tag type:
 * RecentConnection for servers and recent traces, IPluginFactory for plugin nodes, IPlugin for
 * installed instances. menuOpen_Click is the shared open path for double click, left click and the
 * single-child auto-open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Common.Logging;
using Zalbemex.DbTools.Studio.Forms;
using Zalbemex.DbTools.Plugin.Framework;
using Const=Zalbemex.DbTools.Studio.Properties.Resources;

namespace Zalbemex.DbTools.Studio.Controls
{
    /// <summary>
    /// A dockable control displaying the Server Explorer interface.
    /// </summary>
    public partial class ServerExplorerCtrl : UserControl
    {
        public ServerExplorerCtrl()
        {
            InitializeComponent();
            // These three items only apply to a server node, so they start hidden and
            // contextMenuStrip1_Opening decides their visibility for each node.
            menuConnect.Visible = false;
            menuDisconnect.Visible = false;
            menuRefresh.Visible = false;
        }

        /// <summary>
        /// Registers the image of a plugin so it can be shown in the tree and the context menu.
        /// </summary>
        /// <param name="pluginInfo">The plugin factory to register.</param>
        public void RegisterPluginCommands(IPluginFactory pluginInfo)
        {
            // The image key is the plugin id as a string. RefreshServerNode and the context menu
            // look up that same key, so a plugin registered here shows its own image on its nodes
            // and commands.
            imageList1.Images.Add(pluginInfo.PluginId.ToString(), pluginInfo.PluginImage16x16);
        }

        private void DatabasePluginCommandClick(object sender, EventArgs e)
        {
        }

        private void ServerPluginCommandClick(object sender, EventArgs e)
        {
            // The Tag is the factory that contextMenuStrip1_Opening stored on the item. The
            // connection comes from the selected node, which Opening has already set to the
            // right-clicked node. This needs a selected node and a ToolStripItem sender.
            ToolStripItem menuItem = sender as ToolStripItem;
            IPluginFactory pluginFactory = menuItem.Tag as IPluginFactory;
            RecentConnection conn = treeConnections.SelectedNode.Tag as RecentConnection; 
            OpenPlugin(pluginFactory, conn);
        }

        private IPlugin OpenPlugin(IPluginFactory pluginFactory, RecentConnection conn)
        {
            return OpenPlugin(pluginFactory, conn, null);
        }

        private IPlugin OpenPlugin(IPluginFactory pluginFactory, RecentConnection conn, IPlugin instance)
        {
            // A connection that is down is first re-authenticated in a modal ServerConnectionForm.
            // Cancelling collapses the selected node and returns null, so the caller gets no
            // plugin. Without a connection, MainForm opens the plugin from the factory alone.
            if (conn != null)
            {
                if (!conn.Connected)
                {
                    // try to reconnect
                    ServerConnectionForm connectionForm = new ServerConnectionForm(conn);
                    DialogResult dlgResult = connectionForm.ShowDialog();
                    // Forms shown with ShowDialog are not disposed when they close, so the form is
                    // disposed as soon as the result has been read.
                    connectionForm.Dispose();
                    if (dlgResult != DialogResult.OK)
                    {
                        // This collapses the selected node, not the node whose Tag is conn. From
                        // menuOpen_Click, that can be a plugin node below the server.
                        this.treeConnections.SelectedNode.Collapse();
                        return null;
                    }
                }

                return MainForm.Instance.OpenPlugin(pluginFactory, conn.Clone(), instance);
            }
            else
            {
                return MainForm.Instance.OpenPlugin(pluginFactory);
            }
        }

        internal void PluginRegistrationComplete()
        {
            // The name is filled in only when exactly one plugin was initialized. With any other
            // count, the designer text "Uninstall {0}" stays as it is.
            if (Program.pluginLoader.InitializedPlugins.Count == 1)
            {
                menuDeinstallPlugin.Text = "Uninstall " + Program.pluginLoader.InitializedPlugins[0].DisplayName;
            }
        }

        /// <summary>
        /// Refreshes the contents of the trees.
        /// </summary>
        public void RefreshData()
        {
            TreeNode nodeServers =
                    treeConnections.Nodes["nodeServers"];
            // Server nodes are rebuilt from RecentServersManager through AddServer. Recent-trace
            // nodes are added only while "nodeRecent" is in the tree, and Load removes it.
            nodeServers.Nodes.Clear();

            // Loads the recent traces
            TreeNode nodeRecent = null;
            if (treeConnections.Nodes.ContainsKey("nodeRecent"))
            {
                nodeRecent = treeConnections.Nodes["nodeRecent"];
                for (int i = 0; i < MainForm.RecentConnectionsManager.Items.Count; i++)
                {
                    RecentConnection conn = MainForm.RecentConnectionsManager.Items[i] as RecentConnection;
                    // Only recent connections that name a table are listed. A TableName of null or
                    // "" is skipped.
                    if (conn.TableName != null && conn.TableName.Length > 0)
                    {
                        TreeNode newNode = nodeRecent.Nodes.Add(conn.ToString());
                        newNode.Tag = conn;
                        newNode.ImageKey = "RecentTrace.bmp";
                        newNode.SelectedImageKey = "RecentTrace.bmp";
                    }
                }
                nodeRecent.Expand();
            }

            // Load the servers
            for (int i = 0; i < MainForm.RecentServersManager.Items.Count; i++)
            {
                RecentConnection conn = MainForm.RecentServersManager.Items[i] as RecentConnection;

                // AddServer merges entries by lower-cased name. Stored entries "SQL01" and "sql01"
                // therefore give one node, whose Tag is the later entry.
                AddServer(conn);
            }
            nodeServers.Expand();
        }

        public TreeNode AddServer(RecentConnection conn)
        {
            // The node key is the lower-cased server name, so "SQL01" is looked up as "sql01". The
            // key indexer returns null when no child has that key, which leads to creating a new
            // node.
            TreeNode nodeServer = treeConnections.Nodes["nodeServers"].Nodes[conn.ServerName.ToLower()];
            if (nodeServer == null)
            {
                nodeServer = new TreeNode(conn.ServerName);
                nodeServer.Name = conn.ServerName.ToLower();
                nodeServer.SelectedImageKey = "Server.bmp";
                nodeServer.ImageKey = "Server.bmp";
                // The placeholder has no Tag. Its only job is to make the tree draw an expand box,
                // so expanding raises AfterExpand and the real children get loaded. The code
                // elsewhere recognises a placeholder by its null Tag.
                TreeNode dummyDbNode = new TreeNode(Strings.StatusMessage_RetrievingDatabases);
                nodeServer.Nodes.Add(dummyDbNode);
                treeConnections.Nodes["nodeServers"].Nodes.Add(nodeServer);
            }
            // The Tag is also set on an existing node, so the newest connection object replaces
            // the older one for that name.
            nodeServer.Tag = conn;
            return nodeServer;
        }

        private void addServerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowDialog_AddServer();
        }

        public void ShowDialog_AddServer()
        {
            // The dialog gets the remembered servers as a RecentConnection array built from
            // RecentServersManager.
            ServerConnectionForm connectionForm = new ServerConnectionForm((RecentConnection[])MainForm.RecentServersManager.Items.ToArray(typeof(RecentConnection)));
            if (connectionForm.ShowDialog() == DialogResult.OK)
            {
                RecentConnection conn = connectionForm.Connection;

                TreeNode nodeServer = AddServer(conn);

                // Expanding the new node raises AfterExpand, which runs ExpandServer. That can
                // connect, load the plugin nodes and auto-open a single child before the server is
                // stored in RecentServersManager on the next lines.
                treeConnections.Nodes["nodeServers"].Expand();
                treeConnections.SelectedNode = nodeServer;
                nodeServer.Expand();
                MainForm.RecentServersManager.Add(conn);
            }
            // The form is disposed on both the OK and the cancel path.
            connectionForm.Dispose();
        }

        private void treeConnections_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Server nodes are recognised by their image key. Application.DoEvents lets the tree
            // paint the expansion before the connect and load, which can be slow.
            if (e.Node != null && e.Node.ImageKey.Equals("Server.bmp"))
            {
                Application.DoEvents();
                ExpandServer(e.Node);
            }
            else if (e.Node != null && e.Node.ImageKey.Equals("Database.bmp"))
            {
                Application.DoEvents();
                Cursor = Cursors.WaitCursor;
                try
                {
                    // Loading happens only when the sole child is an untagged placeholder.
                    // Expanding a node that is already loaded leaves its children alone.
                    if (e.Node.Nodes.Count == 1)
                    {
                        TreeNode dummyNode = e.Node.Nodes[0];
                        if (dummyNode.Tag == null)
                        {
                            e.Node.Nodes.Clear();
                            RefreshDatabase(e.Node);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged and shown as a warning instead of being rethrown. The
                    // finally block restores the cursor either way.
                    LogManager.Instance.WriteFatal(ex);
                    MessageBox.Show(string.Format(Strings.Error_CouldNotRetrieveTables, ex.Message), Const.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
            }
        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A right click does not select a TreeView node by itself, so the node under the mouse
            // is selected here and the menu handlers can work from SelectedNode. Over empty space
            // the current selection is used. With no selection either, the "nodeServers" root is
            // used, which offers Add Server and Clear.
            Point clickPoint = this.treeConnections.PointToClient(Control.MousePosition);
            TreeNode clickNode = treeConnections.GetNodeAt(clickPoint);
            if (clickNode != treeConnections.SelectedNode && clickNode != null)
            {
                treeConnections.SelectedNode = clickNode;
            }
            else
            {
                clickNode = treeConnections.SelectedNode;
            }

            if (clickNode == null)
                clickNode = treeConnections.Nodes["nodeServers"];
            string cmImageKey = clickNode.ImageKey;
            // selectedNode can be null when clickNode fell back to the servers root. The && below
            // tests the image key first, so selectedNode.Tag is read only for server nodes, and
            // for those selectedNode equals clickNode.
            TreeNode selectedNode = treeConnections.SelectedNode;

            List<IPluginFactory> plugins = Program.pluginLoader.PluginFactories;
            // remove plugin commands
            while (contextMenuStrip1.Items[0].Tag != null)
            {
                contextMenuStrip1.Items.RemoveAt(0);
            }
            sepTopSeparator.Visible = false;
            if (cmImageKey.Equals("Server.bmp") && selectedNode.Tag is RecentConnection)
            {
                RecentConnection conn = selectedNode.Tag as RecentConnection;
                // Connect needs at least one plugin and a connection that is down. Disconnect and
                // Refresh need a live connection.
                menuConnect.Visible = plugins.Count > 0 && !conn.Connected;
                menuDisconnect.Visible = conn.Connected;
                menuRefresh.Visible = conn.Connected;

                if (conn.Connected)
                {
                    int newIndex = 0;
                    // Each visible plugin gets one command, inserted at the top in plugin order.
                    // An installed plugin gets the "open" text and its own image; any other plugin
                    // gets the "install" text and the Database image.
                    foreach (IPluginFactory plugin in plugins)
                    {
                        if (MainForm.Instance.IsPluginVisible(plugin))
                        {
                            ToolStripMenuItem menu = new ToolStripMenuItem(plugin.ServerCommandName);
                            menu.Tag = plugin;
                            menu.Click += new EventHandler(ServerPluginCommandClick);
                            try
                            {
                                if (plugin.IsPluginInstalled(conn))
                                {
                                    menu.Text = plugin.ServerCommandNameOpen;
                                    menu.Image = imageList1.Images[plugin.PluginId.ToString()];
                                }
                                else
                                {
                                    menu.Text = plugin.ServerCommandNameInstall;
                                    menu.Image = imageList1.Images["Database.bmp"];
                                }
                                // The item is inserted only after IsPluginInstalled returns. If
                                // that call throws, the catch below drops this plugin's command
                                // and newIndex stays where it was.
                                contextMenuStrip1.Items.Insert(newIndex, menu);
                                newIndex++;
                            }
                            catch
                            {
                                //plugin loads and runs some other code, there's a call to this code obvouisly before it's all loaded!
                            }
                        }
                    }
                    // The separator is shown only if at least one command was inserted. For
                    // example, two visible plugins give newIndex 2, so the separator shows.
                    sepTopSeparator.Visible = newIndex > 0;
                }
            }
            else
            {
                menuConnect.Visible = false;
                menuDisconnect.Visible = false;
                menuRefresh.Visible = false;
            }

            menuSplitDeinstallPlugin.Visible = false;
            menuDeinstallPlugin.Visible = false;

            menuDelete.Visible =
                cmImageKey.Equals("Server.bmp")
                || cmImageKey.Equals("RecentTrace.bmp")
                || cmImageKey.Equals("RecentTraceFile.bmp");

            // Add Server and Clear belong to the Servers root, which is also the node used when
            // the click lands on no node.
            menuAddServer.Visible = cmImageKey.Equals("Servers.bmp");
            menuClearServersList.Visible = cmImageKey.Equals("Servers.bmp");
        }

        private void RefreshDatabase(TreeNode node)
        {
            RecentConnection conn = node.Parent.Tag as RecentConnection;
        }
        
        private void RefreshServerNode(TreeNode node)
        {
            // The children are rebuilt as one node per visible factory, with the factory as Tag,
            // and one node per installed instance, with the IPlugin as Tag. All instance nodes,
            // together with the factory node of one particular plugin id, are grouped under a
            // "Trace Scheduling" node.
            RecentConnection conn = node.Tag as RecentConnection;

            // The status text is set and the queue is pumped so the status bar repaints before the
            // plugin queries run. It is set to ready at the end of the method.
            MainForm.Instance.StatusText = Strings.Caption_Working;
            Application.DoEvents();

            if (Program.pluginLoader.PluginFactories.Count > 0)
            {
                node.Nodes.Clear();
                TreeNode traceSchedulingNode = new TreeNode("Trace Scheduling");
                List<TreeNode> pluginAndTraceSchedulingNodes = new List<TreeNode>();

                foreach (IPluginFactory pluginFactory in Program.pluginLoader.PluginFactories)
                {
                    if (MainForm.Instance.IsPluginVisible(pluginFactory))
                    {
                        List<IPlugin> installedPluginInstances = pluginFactory.GetInstalledInstances(conn);
                        
                        TreeNode pluginNode = new TreeNode();
                        pluginNode.Tag = pluginFactory;
                        // An uninstalled plugin's node carries the "Database.bmp" key.
                        // AfterExpand, RefreshButtonStates and Refresh branch on that key, so they
                        // treat this node as a database node.
                        if (pluginFactory.IsPluginInstalled(conn))
                        {
                            // Name is set equal to Text, so looking a child up by key means using
                            // the command text.
                            pluginNode.Name = pluginFactory.ServerCommandNameOpen;
                            pluginNode.Text = pluginNode.Name;
                            pluginNode.ImageKey = pluginFactory.PluginId.ToString();
                            pluginNode.SelectedImageKey = pluginFactory.PluginId.ToString();
                        }
                        else
                        {
                            pluginNode.Name = pluginFactory.ServerCommandNameInstall;
                            pluginNode.Text = pluginNode.Name;
                            pluginNode.ImageKey = "Database.bmp";
                            pluginNode.SelectedImageKey = "Database.bmp";
                        }

                        // The factory node whose PluginId equals this Guid goes under the Trace
                        // Scheduling node, and that group node takes the plugin's image. Every
                        // other factory node is added directly under the server.
                        if (pluginFactory.PluginId == new Guid("{54E2298C-EF54-4731-B514-E0A4A022D164}"))
                        {
                            pluginAndTraceSchedulingNodes.Add(pluginNode);
                            traceSchedulingNode.ImageKey = pluginFactory.PluginId.ToString();
                            traceSchedulingNode.SelectedImageKey = pluginFactory.PluginId.ToString();
                        }
                        else
                        {
                            node.Nodes.Add(pluginNode);
                        }

                        foreach (IPlugin instance in installedPluginInstances)
                        {
                            TreeNode instanceNode = new TreeNode();
                            instanceNode.Tag = instance;

                            pluginAndTraceSchedulingNodes.Add(instanceNode);
                            // The text joins the open-command text, the instance's display name
                            // and its PLUGIN_STATE parameter in parentheses. For example, "Open",
                            // "Job1" and "Stopped" give "OpenJob1 (Stopped)".
                            instanceNode.Name = pluginFactory.ServerCommandNameOpen + instance.DisplayName + " ("
                                + instance.Parameters["PLUGIN_STATE"].ToString() + ")";
                            instanceNode.Text = instanceNode.Name;
                            instanceNode.ImageKey = pluginFactory.PluginId.ToString();
                            instanceNode.SelectedImageKey = pluginFactory.PluginId.ToString();
                        }
                    }
                }

                traceSchedulingNode.Nodes.AddRange(pluginAndTraceSchedulingNodes.ToArray());

                // The group node is added only if it received children. With no matching plugin
                // and no instances, the server shows only the plain factory nodes.
                if (traceSchedulingNode.Nodes.Count > 0)
                {
                    node.Nodes.Add(traceSchedulingNode);
                }
                traceSchedulingNode.Expand();
            }
            else
            {
                // When no plugin factories exist, the server is left with no children.
                node.Nodes.Clear();
            }
            MainForm.Instance.StatusText = Strings.Caption_Ready;
        }

        private void ExpandServer(TreeNode node)
        {
            RecentConnection conn = node.Tag as RecentConnection;
            // conn is null for nodes whose Tag is not a RecentConnection. The callers reach this
            // method only for server nodes, whose Tags are set by AddServer.
            if (!conn.Connected)
            {
                ServerConnectionForm connectionForm = new ServerConnectionForm(conn);
                DialogResult dlgResult = connectionForm.ShowDialog();
                connectionForm.Dispose();
                if (dlgResult != DialogResult.OK)
                {
                    node.Collapse();
                    return;
                }
                if (!node.IsExpanded)
                {
                    // Expanding raises AfterExpand, which runs this method again, now connected,
                    // and that run loads the children.
                    node.Expand();
                    return;
                }
            }

            Cursor = Cursors.WaitCursor;
            try
            {
                // After the rebuild, a server with exactly one child gets that child selected and
                // opened. If that child is the untagged Trace Scheduling node, menuOpen_Click
                // returns at once and nothing opens.
                RefreshServerNode(node);

                //open the traces plugin by default...
                if (node.Nodes.Count == 1)
                {
                    treeConnections.SelectedNode = node.Nodes[0];
                    menuOpen_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                // On failure the connection is dropped. If the rebuild had already cleared the
                // children, a placeholder is put back and the node collapsed, so the next
                // expansion tries again.
                conn.Disconnect();

                if (node.Nodes.Count == 0)
                {
                    TreeNode nodeDummy = new TreeNode(Strings.StatusMessage_RetrievingDatabases);
                    node.Nodes.Add(nodeDummy);
                    node.Collapse();
                }

                LogManager.Instance.WriteFatal(ex);
                MessageBox.Show(string.Format(Strings.Error_CouldNotRetrieveDatabases, ex.Message), Const.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void menuConnect_Click(object sender, EventArgs e)
        {
            ExpandServer(this.treeConnections.SelectedNode);
        }

        private void menuDisconnect_Click(object sender, EventArgs e)
        {
            // The node is reset to its unloaded state: one placeholder child and collapsed, so the
            // next expansion reconnects through ExpandServer. MainForm is told last. The menu
            // shows this item only for a connected server, so Tag is a RecentConnection here.
            TreeNode node = this.treeConnections.SelectedNode;
            RecentConnection conn = node.Tag as RecentConnection;
            
            conn.Disconnect();
            node.Nodes.Clear();

            TreeNode nodeDummy = new TreeNode(Strings.StatusMessage_RetrievingDatabases);
            node.Nodes.Add(nodeDummy);
            node.Collapse();

            MainForm.Instance.OnServerDisconnect(conn);
        }

        private void treeConnections_DoubleClick(object sender, EventArgs e)
        {
            Point clickPoint = this.treeConnections.PointToClient(Control.MousePosition);
            TreeNode clickNode = treeConnections.GetNodeAt(clickPoint);
            // The node under the mouse is selected first so menuOpen_Click acts on it. A double
            // click on empty space acts on the current selection.
            if (clickNode != treeConnections.SelectedNode && clickNode != null)
            {
                treeConnections.SelectedNode = clickNode;
            }
            menuOpen_Click(null, null);
        }

        private void menuRefresh_Click(object sender, EventArgs e)
        {
            TreeNode n = this.treeConnections.SelectedNode;
            Refresh(n);
        }

        private void menuClearServersList_Click(object sender, EventArgs e)
        {
            DialogResult dlgResult = MessageBox.Show(Strings.Message_ConfirmRemoveAllServers, Const.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dlgResult == DialogResult.Yes)
            {
                // After a Yes, both the stored server list and the server nodes are cleared. The
                // Servers root itself stays.
                MainForm.RecentServersManager.Items.Clear();
                TreeNode nodeServers =
                    treeConnections.Nodes["nodeServers"];
                nodeServers.Nodes.Clear();
            }
        }

        private void menuDelete_Click(object sender, EventArgs e)
        {
            TreeNode n = this.treeConnections.SelectedNode;
            if (n == null)
                return;

            // Only server nodes and recent-trace nodes are handled here. Each asks for
            // confirmation, naming the server or the table, and then removes the entry from its
            // manager and the node from the tree. Other node kinds do nothing.
            if (n.ImageKey.Equals("Server.bmp"))
            {
                RecentConnection conn = n.Tag as RecentConnection;
                string msg = string.Format(Strings.Message_ConfirmRemoveServer, conn.ServerName);
                DialogResult dlgResult = MessageBox.Show(msg, Const.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dlgResult == DialogResult.Yes)
                {
                    MainForm.RecentServersManager.Items.Remove(conn);
                    n.Remove();
                }
            }
            else if (n.ImageKey.Equals("RecentTrace.bmp"))
            {
                RecentConnection conn = n.Tag as RecentConnection;
                string msg = string.Format(Strings.Message_ConfirmRemoveTrace, conn.TableName);
                DialogResult dlgResult = MessageBox.Show(msg, Const.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dlgResult == DialogResult.Yes)
                {
                    MainForm.RecentConnectionsManager.Items.Remove(conn);
                    n.Remove();
                }
            }
        }

        private void treeConnections_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void treeConnections_KeyDown(object sender, KeyEventArgs e)
        {
            TreeNode n = this.treeConnections.SelectedNode;
            // Delete works only on a server node. Return expands any selected node, which for a
            // server starts the connect and load through AfterExpand. The two checks are
            // independent of each other.
            if (e.KeyCode == Keys.Delete
                && n != null
                && n.ImageKey.Equals("Server.bmp"))
            {
                menuDelete_Click(null, null);
            }
            if (e.KeyCode == Keys.Return
                && n != null)
            {
                n.Expand();
            }
        }

        private void treeConnections_AfterSelect(object sender, TreeViewEventArgs e)
        {
            RefreshButtonStates(this.treeConnections.SelectedNode);
        }

        private void RefreshButtonStates(TreeNode selectedNode)
        {
            // The button is enabled only for the two image keys that Refresh acts on. No
            // selection, or any other node, disables it.
            if (selectedNode != null)
            {
                if (selectedNode.ImageKey.Equals("Server.bmp") || selectedNode.ImageKey.Equals("Database.bmp"))
                {
                    this.btnRefresh.Enabled = true;
                    return;
                }
            }
            btnRefresh.Enabled = false;
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            TreeNode n = this.treeConnections.SelectedNode;
            Refresh(n);
        }

        private void Refresh(TreeNode node)
        {
            // A server is reconnected if needed, cleared, rebuilt and expanded. If it was
            // collapsed, node.Expand raises AfterExpand, whose ExpandServer call runs
            // RefreshServerNode again on the now connected server.
            if (node != null
                && node.ImageKey.Equals("Server.bmp")
                && node.Tag is RecentConnection)
            {
                RecentConnection conn = node.Tag as RecentConnection;
                if (!conn.Connected)
                {
                    ServerConnectionForm connectionForm = new ServerConnectionForm(conn);
                    DialogResult dlgResult = connectionForm.ShowDialog();
                    connectionForm.Dispose();
                    if (dlgResult != DialogResult.OK)
                    {
                        node.Collapse();
                        return;
                    }
                }
                node.Nodes.Clear();
                RefreshServerNode(node);
                node.Expand();
            }
            else if (node != null
                && node.ImageKey.Equals("Database.bmp"))
            {
                node.Nodes.Clear();
                RefreshDatabase(node);
            }
        }

        private void menuOpen_Click(object sender, EventArgs e)
        {
            // Root nodes and the Trace Scheduling node have no Tag, so they open nothing. This
            // needs a selected node.
            if (this.treeConnections.SelectedNode.Tag == null) //also traces folder!
                return;

            IPluginFactory pluginFactory = this.treeConnections.SelectedNode.Tag as IPluginFactory;
            TreeNode serverNode = this.treeConnections.SelectedNode.Parent;
            // The server is the parent, or the grandparent when the parent is the untagged Trace
            // Scheduling node. For an instance under Trace Scheduling, the grandparent is the
            // server. For a server node, the walk gives the Servers root and then null, and the
            // checks below reject it.
            if (serverNode.Tag == null)
            {
                serverNode = serverNode.Parent;
            }
            if (pluginFactory != null && serverNode != null && serverNode.Tag is RecentConnection)
            {
                this.treeConnections.SelectedNode.Expand();
                OpenPlugin(pluginFactory, serverNode.Tag as RecentConnection);
            }
            else
            {
                IPlugin instance = this.treeConnections.SelectedNode.Tag as IPlugin; 
                if (instance == null)
                    return;

                // An instance node opens through the factory taken from the instance itself, and
                // that existing instance is passed on to MainForm.
                pluginFactory = instance.PluginFactory;

                if (instance != null && pluginFactory != null && serverNode != null && serverNode.Tag is RecentConnection)
                {
                    OpenPlugin(pluginFactory, serverNode.Tag as RecentConnection, instance);
                }
            }
        }

        private void OpenServerNode(TreeNode node)
        {
            RecentConnection conn = node.Tag as RecentConnection;
            if (!conn.Connected)
            {
                ServerConnectionForm connectionForm = new ServerConnectionForm(conn);
                DialogResult dlgResult = connectionForm.ShowDialog();
                connectionForm.Dispose();
                if (dlgResult != DialogResult.OK)
                {
                    node.Collapse();
                    return;
                }
            }

            Cursor = Cursors.WaitCursor;
            try
            {
                for (int i = 1; i < contextMenuStrip1.Items.Count; i++)
                {
                    ToolStripItem menuCheck = contextMenuStrip1.Items[i];
                    if (menuCheck.Tag is IPluginFactory)
                    {
                        ServerPluginCommandClick(menuCheck, EventArgs.Empty);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.WriteFatal(ex);
                MessageBox.Show(string.Format(Strings.Error_CouldNotRetrieveDatabases, ex.Message), Const.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void ServerExplorerCtrl_Load(object sender, EventArgs e)
        {
            // With "nodeRecent" removed, RefreshData skips its recent-trace section for the rest
            // of the control's life.
            treeConnections.Nodes.RemoveByKey("nodeRecent");
        }

        private void menuDeinstallPlugin_Click(object sender, EventArgs e)
        {
            // This acts only when exactly one factory is loaded and the selected node carries a
            // RecentConnection. That plugin is opened for the connection, and its DeinstallUI is
            // called.
            if (Program.pluginLoader.PluginFactories.Count == 1)
            {
                RecentConnection conn = this.treeConnections.SelectedNode.Tag as RecentConnection;
                if (conn != null)
                {
                    IPlugin instance = MainForm.Instance.OpenPlugin(Program.pluginLoader.PluginFactories[0].PluginId, conn);
                    instance.DeinstallUI(true, true);
                }
            }
        }

        internal void RefreshPluginState()
        {
            // Only connected servers are rebuilt. Servers that are down keep their placeholder
            // until they are expanded.
            foreach (TreeNode serverNode in this.treeConnections.Nodes["nodeServers"].Nodes)
            {
                RecentConnection conn = serverNode.Tag as RecentConnection;
                if (conn != null && conn.Connected)
                {
                    RefreshServerNode(serverNode);
                }
            }
        }

        internal RecentConnection GetSelectedConnection()
        {
            TreeNode node = this.treeConnections.SelectedNode;
            // The walk goes up to the nearest ancestor that holds a RecentConnection. For example,
            // instance node, then Trace Scheduling node, then the server.
            while (node != null && ! (node.Tag is RecentConnection))
            {
                node = node.Parent;
            }
            //use the first connected server that we can find
            if (node == null || !(node.Tag is RecentConnection))
            {
                // Nodes[0] is the servers root only after Load has removed "nodeRecent", which sat
                // first. The first connected server found is returned, or null if none is
                // connected.
                foreach (TreeNode n in this.treeConnections.Nodes[0].Nodes)
                {
                    if (n.Tag is RecentConnection && (n.Tag as RecentConnection).Connected)
                        return n.Tag as RecentConnection;
                }
                return null;
            }
            else
                return node.Tag as RecentConnection;
        }

        private void treeConnections_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only left clicks are handled. Right clicks are left to the context menu's Opening
            // handler, and a click on the +/- box to the tree itself, which toggles the node.
            if (e.Button != MouseButtons.Left
                || treeConnections.HitTest(e.Location).Location == TreeViewHitTestLocations.PlusMinus)
                return;
            if (e.Node != treeConnections.SelectedNode && e.Node != null)
            {
                treeConnections.SelectedNode = e.Node;
            }

            // A left click on a server toggles its expansion, and expanding starts the connect and
            // load. Any other node goes to menuOpen_Click, so a single click opens plugin nodes
            // and instances.
            if (e.Node.Tag is RecentConnection)
            {
                if (e.Node.IsExpanded)
                    e.Node.Collapse();
                else
                    e.Node.Expand();
            }
            else
                menuOpen_Click(null, null);
        }

    }
}
