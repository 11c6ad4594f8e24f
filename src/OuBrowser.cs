/*
 * Shows a domain's organizational units as a tree that loads lazily. LoadDomain places one domain
 * root with an empty placeholder child, so the tree draws an expand arrow. Expanding any node runs
 * LoadOu, which replaces its children with that container's OUs, each again given a placeholder.
 * SelectedContainer and the forwarded AfterSelect event let a host read the user's choice.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SpecopsSoft.Net.ActiveDirectory;
using SpecopsSoft.Diagnostics;

namespace EvleTra.ActiveDirectoryJanitor
{
    internal class OuBrowser : UserControl
    {
        private IContainer components;
        private ImageList imageList1;
        private TreeView treAd;

        public OuBrowser()
        {
            InitializeComponent();
        }

        public ADContainer SelectedContainer
        {
            get
            {
                // Null when nothing is selected; otherwise the node is cast, which holds because
                // every node added here is an AdContainerNode.
                ADContainer container = null;
                if (treAd.SelectedNode != null)
                    container = ((AdContainerNode)treAd.SelectedNode).Container;
                return container;
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void treAD_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            LoadOu(e.Node, treAd);
        }

        public void LoadOu(TreeNode node, TreeView tree)
        {
            // Clearing first removes the placeholder and earlier results, so each expansion
            // queries the directory again rather than adding duplicates; after an error the node
            // keeps only the OUs added before it.
            node.Nodes.Clear();
            try
            {
                treAd.Cursor = Cursors.WaitCursor;
                var parentContainer = (AdContainerNode)node;
                foreach (OU ou in parentContainer.Container.GetContainers(false))
                {
                    var subNode = new AdContainerNode(ou);
                    parentContainer.Nodes.Add(subNode);
                    // This empty placeholder gives the child an expand arrow, so its own OUs load
                    // only when it is expanded.
                    subNode.Nodes.Add(new AdContainerNode(null));
                }
            }
            catch (Exception e)
            {
                ErrorDialog.DisplayError(this, e, "An error occured when enumerating the OUs.");
            }
            finally
            {
                // The expand handler passes treAd as tree, so this restores the cursor set above.
                tree.Cursor = Cursors.Default;
            }
        }

        public void LoadDomain(Domain domain)
        {
            // Only one domain is shown at a time.
            treAd.Nodes.Clear();
            AdContainerNode domainNode = new AdContainerNode(domain);
            domainNode.ImageIndex = 0;
            domainNode.SelectedImageIndex = 0;
            treAd.Nodes.Add(domainNode);
            domainNode.Nodes.Add(new AdContainerNode(null));
        }

        private void treAd_AfterSelect(object sender, TreeViewEventArgs e)
        {
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// HideSelection is false, so the chosen container stays highlighted after focus leaves the
        /// tree; BeforeExpand is wired to the lazy loader.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OuBrowser));
            this.treAd = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // treAd
            // 
            this.treAd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treAd.HideSelection = false;
            this.treAd.ImageList = this.imageList1;
            this.treAd.Location = new System.Drawing.Point(0, 0);
            this.treAd.Name = "treAd";
            this.treAd.Size = new System.Drawing.Size(216, 248);
            this.treAd.TabIndex = 1;
            this.treAd.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treAd_AfterSelect);
            this.treAd.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treAD_BeforeExpand);
            // 
            // imageList1
            // 
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // OuBrowser
            // 
            this.Controls.Add(this.treAd);
            this.Name = "OuBrowser";
            this.Size = new System.Drawing.Size(216, 248);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Forwards subscriptions to the inner tree; handlers get its TreeNode, which can be cast
        /// to AdContainerNode.
        /// </summary>
        public event TreeViewEventHandler AfterSelect
        {
            add { treAd.AfterSelect += value; }
            remove { treAd.AfterSelect -= value; }
        }
    }
}
