namespace Zalbemex.DbTools.Studio.Controls
{
    partial class ServerExplorerCtrl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnRefresh;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem menuRefresh;
        private System.Windows.Forms.ToolStripMenuItem menuDelete;
        private System.Windows.Forms.ToolStripMenuItem menuAddServer;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.TreeView treeConnections;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnAddServer;
        private System.Windows.Forms.ToolStripSeparator sepTopSeparator;
        private System.Windows.Forms.ToolStripMenuItem menuConnect;
        private System.Windows.Forms.ToolStripMenuItem menuDisconnect;
        private System.Windows.Forms.ToolStripSeparator menuSplitDeinstallPlugin;
        private System.Windows.Forms.ToolStripMenuItem menuDeinstallPlugin;
        private System.Windows.Forms.ToolStripMenuItem menuClearServersList;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Recent connections", 3, 3);
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Servers");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerExplorerCtrl));
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.treeConnections = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.sepTopSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.menuConnect = new System.Windows.Forms.ToolStripMenuItem();
            this.menuDisconnect = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAddServer = new System.Windows.Forms.ToolStripMenuItem();
            this.menuClearServersList = new System.Windows.Forms.ToolStripMenuItem();
            this.menuDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.menuRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSplitDeinstallPlugin = new System.Windows.Forms.ToolStripSeparator();
            this.menuDeinstallPlugin = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAddServer = new System.Windows.Forms.ToolStripButton();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(283, 467);
            this.panel1.TabIndex = 0;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.treeConnections);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 26);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(283, 441);
            this.panel3.TabIndex = 1;
            // 
            // treeConnections
            // 
            this.treeConnections.ContextMenuStrip = this.contextMenuStrip1;
            this.treeConnections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeConnections.HideSelection = false;
            this.treeConnections.HotTracking = true;
            this.treeConnections.ImageIndex = 0;
            this.treeConnections.ImageList = this.imageList1;
            this.treeConnections.Location = new System.Drawing.Point(0, 0);
            this.treeConnections.Name = "treeConnections";
            treeNode1.ImageIndex = 3;
            treeNode1.Name = "nodeRecent";
            treeNode1.SelectedImageIndex = 3;
            treeNode1.Text = "Recent connections";
            treeNode2.ImageKey = "Servers.bmp";
            treeNode2.Name = "nodeServers";
            treeNode2.SelectedImageKey = "Servers.bmp";
            treeNode2.Text = "Servers";
            this.treeConnections.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2});
            this.treeConnections.SelectedImageIndex = 0;
            this.treeConnections.Size = new System.Drawing.Size(283, 441);
            this.treeConnections.TabIndex = 0;
            this.treeConnections.DoubleClick += new System.EventHandler(this.treeConnections_DoubleClick);
            this.treeConnections.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeConnections_AfterSelect);
            this.treeConnections.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.treeConnections_KeyPress);
            this.treeConnections.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeConnections_NodeMouseClick);
            this.treeConnections.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeConnections_KeyDown);
            this.treeConnections.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeConnections_AfterExpand);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sepTopSeparator,
            this.menuConnect,
            this.menuDisconnect,
            this.menuAddServer,
            this.menuClearServersList,
            this.menuDelete,
            this.menuRefresh,
            this.menuSplitDeinstallPlugin,
            this.menuDeinstallPlugin});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(166, 170);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // sepTopSeparator
            // 
            this.sepTopSeparator.Name = "sepTopSeparator";
            this.sepTopSeparator.Size = new System.Drawing.Size(162, 6);
            // 
            // menuConnect
            // 
            this.menuConnect.Image = global::Zalbemex.DbTools.Studio.Properties.Resources.data_connection1;
            this.menuConnect.Name = "menuConnect";
            this.menuConnect.Size = new System.Drawing.Size(165, 22);
            this.menuConnect.Text = "Connect...";
            this.menuConnect.Click += new System.EventHandler(this.menuConnect_Click);
            // 
            // menuDisconnect
            // 
            this.menuDisconnect.Name = "menuDisconnect";
            this.menuDisconnect.Size = new System.Drawing.Size(165, 22);
            this.menuDisconnect.Text = "Disconnect";
            this.menuDisconnect.Click += new System.EventHandler(this.menuDisconnect_Click);
            // 
            // menuAddServer
            // 
            this.menuAddServer.Image = global::Zalbemex.DbTools.Studio.Properties.Resources.AddServer;
            this.menuAddServer.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuAddServer.Name = "menuAddServer";
            this.menuAddServer.Size = new System.Drawing.Size(165, 22);
            this.menuAddServer.Text = "Add Server...";
            this.menuAddServer.Click += new System.EventHandler(this.addServerToolStripMenuItem_Click);
            // 
            // menuClearServersList
            // 
            this.menuClearServersList.Image = global::Zalbemex.DbTools.Studio.Properties.Resources.Delete;
            this.menuClearServersList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuClearServersList.Name = "menuClearServersList";
            this.menuClearServersList.Size = new System.Drawing.Size(165, 22);
            this.menuClearServersList.Text = "Clear servers list";
            this.menuClearServersList.Click += new System.EventHandler(this.menuClearServersList_Click);
            // 
            // menuDelete
            // 
            this.menuDelete.Image = global::Zalbemex.DbTools.Studio.Properties.Resources.Delete;
            this.menuDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.menuDelete.Name = "menuDelete";
            this.menuDelete.Size = new System.Drawing.Size(165, 22);
            this.menuDelete.Text = "Remove from list";
            this.menuDelete.Click += new System.EventHandler(this.menuDelete_Click);
            // 
            // menuRefresh
            // 
            this.menuRefresh.Image = global::Zalbemex.DbTools.Studio.Properties.Resources.Refresh;
            this.menuRefresh.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.menuRefresh.Name = "menuRefresh";
            this.menuRefresh.Size = new System.Drawing.Size(165, 22);
            this.menuRefresh.Text = "Refresh";
            this.menuRefresh.Click += new System.EventHandler(this.menuRefresh_Click);
            // 
            // menuSplitDeinstallPlugin
            // 
            this.menuSplitDeinstallPlugin.Name = "menuSplitDeinstallPlugin";
            this.menuSplitDeinstallPlugin.Size = new System.Drawing.Size(162, 6);
            // 
            // menuDeinstallPlugin
            // 
            this.menuDeinstallPlugin.Image = global::Zalbemex.DbTools.Studio.Properties.Resources.data_previous;
            this.menuDeinstallPlugin.Name = "menuDeinstallPlugin";
            this.menuDeinstallPlugin.Size = new System.Drawing.Size(165, 22);
            this.menuDeinstallPlugin.Text = "Uninstall {0}";
            this.menuDeinstallPlugin.Click += new System.EventHandler(this.menuDeinstallPlugin_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList1.Images.SetKeyName(0, "Servers.bmp");
            this.imageList1.Images.SetKeyName(1, "Server.bmp");
            this.imageList1.Images.SetKeyName(2, "RecentTrace.bmp");
            this.imageList1.Images.SetKeyName(3, "RecentTraces.bmp");
            this.imageList1.Images.SetKeyName(4, "Database.bmp");
            this.imageList1.Images.SetKeyName(5, "Table.bmp");
            this.imageList1.Images.SetKeyName(6, "RecentTraceFiles.bmp");
            this.imageList1.Images.SetKeyName(7, "RecentTraceFile.bmp");
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.toolStrip1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(283, 26);
            this.panel2.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRefresh,
            this.toolStripSeparator1,
            this.btnAddServer});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip1.Size = new System.Drawing.Size(283, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnRefresh
            // 
            this.btnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRefresh.Image = global::Zalbemex.DbTools.Studio.Properties.Resources.Refresh;
            this.btnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(23, 22);
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // btnAddServer
            // 
            this.btnAddServer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAddServer.Image = global::Zalbemex.DbTools.Studio.Properties.Resources.AddServer;
            this.btnAddServer.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddServer.Name = "btnAddServer";
            this.btnAddServer.Size = new System.Drawing.Size(23, 22);
            this.btnAddServer.Text = "Add Server...";
            this.btnAddServer.Click += new System.EventHandler(this.addServerToolStripMenuItem_Click);
            // 
            // ServerExplorerCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.panel1);
            this.Name = "ServerExplorerCtrl";
            this.Size = new System.Drawing.Size(283, 467);
            this.Load += new System.EventHandler(this.ServerExplorerCtrl_Load);
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion


    }
}
