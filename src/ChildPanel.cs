/*
 * A base user control for panels linked into a back-and-forth sequence. Each panel holds its
 * previous and next neighbours and a callback supplied by its owner. The Show methods never switch
 * panels themselves; they pass the target panel to that callback. Derived panels override
 * Initialize, OkToClose and Theme to add their own behaviour.
 */
using System.ComponentModel;
using System.Windows.Forms;

using SpecopsSoft.Gui;


namespace EvleTra.ActiveDirectoryJanitor
{
	internal class ChildPanel : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// The public field and the NextPanel property share this storage. The next link is set
        /// after construction, unlike previousPanel, which the two-argument constructor fills.
        /// </summary>
        public ChildPanel nextPanel = null;
        protected OnSelectPanel onSelectPanel = null;
        protected ChildPanel previousPanel = null;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Skips InitializeComponent, so components, previousPanel and onSelectPanel all stay null.
		/// </summary>
		public ChildPanel()
		{
		}

        public ChildPanel(ChildPanel previousPanel, OnSelectPanel onSelectPanel)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            this.previousPanel = previousPanel;
            this.onSelectPanel = onSelectPanel;
        }

        public virtual Theme Theme
        {
            get; set;
        }

        public ChildPanel NextPanel
        {
            get { return this.nextPanel; }
            set { this.nextPanel = value; }
        }

        public ChildPanel PreviousPanel
        {
            get { return this.previousPanel; }
            set { this.previousPanel = value; }
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

        public virtual void Initialize()
        {
        }
        public virtual void ShowNextPanel()
        {
            if (nextPanel != null)
                onSelectPanel(nextPanel);
        }
        /// <summary>
        /// Jumps two steps ahead, and does nothing unless both the next panel and that panel's next
        /// panel are set.
        /// </summary>
        public virtual void ShowNextNextPanel()
        {
            if (nextPanel != null && nextPanel.nextPanel != null)
                onSelectPanel(nextPanel.nextPanel);
        }
        /// <summary>
        /// Does nothing when there is no previous panel, as on the first panel of a sequence.
        /// </summary>
        public virtual void ShowPreviousPanel()
        {
            if (previousPanel != null)
                onSelectPanel(previousPanel);
        }

        /// <summary>
        /// The default lets the panel close; overrides return false to keep it open.
        /// </summary>
        public virtual bool OkToClose()
        {
            return true;
        }
	}
}
