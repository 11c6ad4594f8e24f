/*
 * A welcome panel with two links that start a computer scan or a user scan. Each click sets the
 * program-wide CurrentScanOperation to the matching scan type, keeping an existing operation of
 * that type, and then moves on through ShowNextPanel. The Theme setter recolors the background,
 * help text, heading and links.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SpecopsSoft.Gui;
using System.Resources;

namespace EvleTra.ActiveDirectoryJanitor
{
    class Panel1Welcome : ChildPanel
    {
        private ImageLink imageLink1;
        private ImageLink imageLink2;
        private Label lblWelcome;
        private TextBox txtHelp;

        public Panel1Welcome(ChildPanel previousPanel, OnSelectPanel onSelectPanel)
            : base(previousPanel, onSelectPanel)
        {
            InitializeComponent();
            // The help box is borderless, and giving it its parent's background makes it read as a
            // label; the parent is this panel, because InitializeComponent added the box to
            // Controls.
            this.txtHelp.ReadOnly = true;
            this.txtHelp.BackColor = this.txtHelp.Parent.BackColor;
        }
        private void InitializeComponent()
        {
            ResourceManager resources = new ResourceManager(typeof(Panel1Welcome));
            this.txtHelp = new System.Windows.Forms.TextBox();
            this.lblWelcome = new System.Windows.Forms.Label();
            this.imageLink1 = new SpecopsSoft.Gui.ImageLink();
            this.imageLink2 = new SpecopsSoft.Gui.ImageLink();
            this.SuspendLayout();
            // 
            // txtHelp
            // 
            this.txtHelp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtHelp.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtHelp.Location = new System.Drawing.Point(24, 56);
            this.txtHelp.Multiline = true;
            this.txtHelp.Name = "txtHelp";
            this.txtHelp.Size = new System.Drawing.Size(472, 80);
            this.txtHelp.TabIndex = 40;
            this.txtHelp.TabStop = false;
            this.txtHelp.Text = "Northwind Active Directory Janitor is a tool that helps you find old outdated or un" +
                "used computer or user accounts in Active Directory. You will also be informed abo" +
                "ut which user accounts may pose security risks. Many different properties of the" +
                " objects are collected. You can then sort resulting information in any way you " +
                "want and select which objects that should be deleted, disabled or moved. Click " +
                "Scan Computers or Scan Users to continue.";
            // 
            // lblWelcome
            // 
            this.lblWelcome.AutoSize = true;
            this.lblWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblWelcome.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(135)))), ((int)(((byte)(220)))));
            this.lblWelcome.Location = new System.Drawing.Point(16, 16);
            this.lblWelcome.Name = "lblWelcome";
            this.lblWelcome.Size = new System.Drawing.Size(316, 25);
            this.lblWelcome.TabIndex = 39;
            this.lblWelcome.Text = "Welcome to Northwind Active Directory Janitor";
            // 
            // imageLink1
            // 
            this.imageLink1.Image1 = ((System.Drawing.Image)(resources.GetObject("imageLink1.Image1")));
            this.imageLink1.Image2 = ((System.Drawing.Image)(resources.GetObject("imageLink1.Image2")));
            this.imageLink1.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(255)))));
            this.imageLink1.Location = new System.Drawing.Point(56, 168);
            this.imageLink1.Name = "imageLink1";
            this.imageLink1.Size = new System.Drawing.Size(167, 32);
            this.imageLink1.TabIndex = 41;
            this.imageLink1.Text = "Scan computers";
            this.imageLink1.Click += new System.EventHandler(this.lnkComputers_Click);
            // 
            // imageLink2
            // 
            this.imageLink2.Image1 = ((System.Drawing.Image)(resources.GetObject("imageLink2.Image1")));
            this.imageLink2.Image2 = ((System.Drawing.Image)(resources.GetObject("imageLink2.Image2")));
            this.imageLink2.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(255)))));
            this.imageLink2.Location = new System.Drawing.Point(56, 208);
            this.imageLink2.Name = "imageLink2";
            this.imageLink2.Size = new System.Drawing.Size(181, 32);
            this.imageLink2.TabIndex = 42;
            this.imageLink2.Text = "Scan users";
            this.imageLink2.Click += new System.EventHandler(this.lnkUsers_Click);
            // 
            // Panel1Welcome
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.imageLink2);
            this.Controls.Add(this.imageLink1);
            this.Controls.Add(this.txtHelp);
            this.Controls.Add(this.lblWelcome);
            this.Name = "Panel1Welcome";
            this.Size = new System.Drawing.Size(557, 474);
            this.ResumeLayout(false);

        }
        public override SpecopsSoft.Gui.Theme Theme
        {
            get { return base.Theme; }
            set
            {
                base.Theme = value;
                this.BackColor = value.LightGray;
                this.txtHelp.BackColor = value.LightGray;

                this.lblWelcome.ForeColor = value.SpecopsGray;

                this.imageLink1.LinkColor = value.SpecopsGray;
                this.imageLink2.LinkColor = value.SpecopsGray;
            }
        }

        private void lnkComputers_Click(object sender, EventArgs e)
        {
            // A scan of the same type is kept with its state; only a change of type creates a new
            // operation and has it clear the selection.
            if (!(Program.CurrentScanOperation is ComputerScanOperation))
            {
                Program.CurrentScanOperation = new ComputerScanOperation(this);
                Program.CurrentScanOperation.ClearSelection = true;
            }
            ShowNextPanel();
        }

        private void lnkUsers_Click(object sender, EventArgs e)
        {
            if (!(Program.CurrentScanOperation is UserScanOperation))
            {
                Program.CurrentScanOperation = new UserScanOperation(this);
                Program.CurrentScanOperation.ClearSelection = true;
            }
            ShowNextPanel();
        }
    }
}
