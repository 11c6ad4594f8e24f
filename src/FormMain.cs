/*
 * Hosts the main window of a desktop tool that scans Active Directory computer and user accounts,
 * plus small directory helpers and the program entry point. Main sets up event logging and
 * tracing, then runs FormMain, which builds a left-hand menu and a stack of hidden child panels in
 * the middle area. Menu clicks and the panels' own notifier callbacks both go through
 * DisplayPanel, which shows one panel at a time. The static Program.CurrentScanOperation is the
 * state shared by the menu, the panels and shutdown: menu choices replace it, and closing the form
 * persists its settings. Window bounds are kept in a per-user registry key, and
 * ActiveDirectoryManager resolves domain names, finds accounts and converts directory large
 * integers.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.DirectoryServices;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Main window: owns the menu, the child panels and the theme, and is the only place that
	/// switches the visible panel.
	/// </summary>
	class FormMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Builds the menu inside pnlLeft and calls MenuItemClicked with the item's name, the first
		/// argument of each AddMenuItem call.
		/// </summary>
		private SpecopsSoft.Gui.MenuManager _menuManager;
		private Panel1Welcome _pnlWelcome;
		private Panel2Pick _pnlPick;
		private Panel3Scan _pnlScan;
		private Panel4About _pnlAbout;
		private Panel6Options _pnlOptions;

        private Panel7Dcs _pnlDcs;
        private Panel5Register _pnlRegister;
        private Panel8Properties _pnlProperties;
        /// <summary>
        /// Passed with AdjProductName and AdjProductVersion to both the startup and the on-demand
        /// version check.
        /// </summary>
        private const string AdjComponentName = "Main";
        private const string AdjProductName = "Specops Active Directory Janitor";
        /// <summary>
        /// Opened by DisplayPurchase only when it is non-empty.
        /// </summary>
        private const string ADJPurchaseUrl = "http://www.purchase.example/active-directory-janitor-buy.aspx";
		/// <summary>
		/// Panel currently shown; null until the first DisplayPanel call, which Initialize makes
		/// with the welcome panel.
		/// </summary>
		private ChildPanel _selectedPanel;
		#region Controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.Panel pnlMiddle;
        private System.Windows.Forms.Panel pnlLeft;
        private System.Windows.Forms.Panel pnlBrowser;
        private System.Windows.Forms.WebBrowser webBrowser;
        private System.Windows.Forms.Label lblUnregistered;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Splitter splitter1;

        #endregion

        #region Initialization
		/// <summary>
		/// Initialize reports its own errors through an error dialog, so these handlers only see
		/// exceptions thrown by InitializeComponent.
		/// </summary>
		public FormMain()
		{
			try
			{
				InitializeComponent();
				Initialize();
			}
			catch(System.Security.SecurityException)
			{
				MessageBox.Show(this, "A .NET Framework related problem occurred, this is most likely because the application was started from a network share. Install and run AD Janitor locally instead.", ".NET Framework Security Message!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "An error occurred when initializing AD Janitor. The following text describes the error in more detail: '" + ex.Message + "'", "An error occured!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

        /// <summary>
        /// Write-only; pushes the colours to the frame panels, the menu and every child panel, so
        /// it may only be set once all panels have been created in Initialize.
        /// </summary>
        private SpecopsSoft.Gui.Theme Theme
        {
            set
            {
                pnlTop.BackColor = value.SpecopsGray;
                pnlBottom.BackColor = value.SpecopsGray;
                pnlLeft.BackColor = value.DarkGray;
                splitter1.BackColor = value.SpecopsGray;
                pnlMiddle.BackColor = value.SpecopsGray;
                _menuManager.Theme = value;
                _pnlWelcome.Theme = value;
                _pnlPick.Theme = value;
                _pnlScan.Theme = value;
                _pnlAbout.Theme = value;
                _pnlProperties.Theme = value;
                _pnlDcs.Theme = value;
                _pnlOptions.Theme = value;
                _pnlRegister.Theme = value;
            }
        }
		
		private void Initialize()
		{
			try
			{
                // Subscribed first so a theme switch later, such as a double-click on the header
                // picture, reaches ThemeChanged and re-applies colours.
                SpecopsSoft.Gui.ThemeManager.ThemeChanged += new SpecopsSoft.Gui.ThemeChangedDelegate(ThemeManager_ThemeChanged);
                // These static layout values are set before the MenuManager is constructed so the
                // menu is built with them.
                SpecopsSoft.Gui.MenuManager.OuterMargin = 14;
                SpecopsSoft.Gui.MenuManager.HeaderHeight = 22;
                SpecopsSoft.Gui.MenuManager.HeaderFontSize = 10f;
				
                _menuManager = new SpecopsSoft.Gui.MenuManager("MainMenu", pnlLeft, new SpecopsSoft.Gui.MenuItemClicked(MenuItemClicked), null);

				SpecopsSoft.Gui.MenuBox menuBox;
				menuBox = _menuManager.AddMenuBox("Tasks");
                menuBox.AddMenuItem("Welcome", "Welcome");
				menuBox.AddMenuItem("Scan computers", "Scan computers");
                menuBox.AddMenuItem("Scan users", "Scan users");

				menuBox = _menuManager.AddMenuBox("Options");
				menuBox.AddMenuItem("DomainControllers", "Domain controllers");
				menuBox.AddMenuItem("Settings", "Settings");

				menuBox = _menuManager.AddMenuBox("Product Management");
				menuBox.AddMenuItem("Updates", "Check for updates", "", true);
				menuBox.AddMenuItem("Purchase", "Purchase full version", "", true);
				menuBox.AddMenuItem("Register", "Enter license key");
                menuBox.AddMenuSplitter();
				menuBox.AddMenuItem("Help", "Help", "", true);
                menuBox.AddMenuItem("About", "About");

				// One notifier is shared by all panels, so a panel asking to show another goes
				// through the same checks as a menu click.
				OnSelectPanel notifier = new OnSelectPanel(DisplayPanel);
                
				// The first constructor argument links Pick back to Welcome and both Properties
				// and Scan back to Pick; the standalone panels get null.
				_pnlWelcome = new Panel1Welcome(null, notifier);
				_pnlPick = new Panel2Pick(_pnlWelcome, notifier);
                _pnlProperties = new Panel8Properties(_pnlPick, notifier);
                _pnlScan = new Panel3Scan(_pnlPick, notifier);
                _pnlAbout = new Panel4About(null, notifier);
                _pnlRegister = new Panel5Register(null, notifier);
                _pnlOptions = new Panel6Options(null, notifier);
                _pnlDcs = new Panel7Dcs(null, notifier);

				// Forward chain of the scan wizard: Welcome, then Pick, then Properties, then
				// Scan.
				_pnlWelcome.NextPanel = _pnlPick;
				_pnlPick.NextPanel = _pnlProperties;
				_pnlProperties.NextPanel = _pnlScan;
                _pnlScan.PickPanel = _pnlPick; 

                AddChildPanel(_pnlWelcome);
                AddChildPanel(_pnlPick);
                AddChildPanel(_pnlScan);
                AddChildPanel(_pnlAbout);
                AddChildPanel(_pnlOptions);
                AddChildPanel(_pnlDcs);
                AddChildPanel(_pnlRegister);
                AddChildPanel(_pnlProperties);

                // Lets the register panel refresh the "Unregistered" label as soon as a key is
                // entered, without a restart.
                _pnlRegister.OnNotifyRegistration = new NotifyRegistration(UpdateRegistrationStatus);

                // The default theme is applied first so every control has colours before the
                // window is restored; the current theme is applied at the end.
                Theme = SpecopsSoft.Gui.ThemeManager.DefaultTheme;

                // Restore the last saved state of the form
				RestoreWindowState();

                // The stored licence is checked before UpdateRegistrationStatus reads
                // Licensing.LicenseIsOk.
                Licensing.VerifyStoredLicense();
                UpdateRegistrationStatus();

				// Move the browser up the same place as the menu:
				pnlBrowser.Padding = new System.Windows.Forms.Padding(-5, -5, -5, -14);
	
				// If autoupdate then check for a new version asynchronously to avoid a delay in startup,
				// otherwise the user has to use the "Check for updates" menu item.
				if (SettingsManager.CheckForUpdates)
				{
					// NewVersionChecked receives the result and shows nothing unless a newer
					// version with a download address is found.
					Specopssoft.VersionChecking.NewVersionChecker.CheckForNewVersionAsync(AdjProductName, AdjComponentName, AdjProductVersion, new Action<Specopssoft.VersionChecking.NewVersionInfo>(NewVersionChecked));
				}

                DomainManager.Initialize();
                // Shows the start page through the normal path, which also sets _selectedPanel for
                // the first time.
                DisplayPanel(_pnlWelcome);

                // Finally apply the current theme
                Theme = SpecopsSoft.Gui.ThemeManager.CurrentTheme;
			}
			catch(Exception ex)
			{
                SpecopsSoft.Diagnostics.ErrorDialog.DisplayError(this, ex, "An error occured when initializing the application.");
			}
		}

        private static string AdjProductVersion
        {
            get 
            {
                return Application.ProductVersion; 
            }
        }
        /// <summary>
        /// Startup check callback; keepSilent suppresses error and up-to-date messages.
        /// </summary>
        private void NewVersionChecked(Specopssoft.VersionChecking.NewVersionInfo versionInfo)
        {
            DisplayNewVersionInfo(versionInfo, true);
        }
        #endregion

        #region Public manipulation of MAIN
        /// <summary>
        /// The banner panel starts hidden in the designer settings, so it stays out of view until
        /// this is called.
        /// </summary>
        public void ShowAdPanel()
        {
            this.pnlBrowser.Visible = true;
        }
        public void HideAdPanel()
        {
            this.pnlBrowser.Visible = false;
        }
        #endregion

        #region Menu item selected
        /// <summary>
        /// Unknown item names fall through the switch and do nothing.
        /// </summary>
        private void MenuItemClicked(string itemName)
        {
            switch (itemName)
            {
                case "Welcome":
                    DisplayPanel(_pnlWelcome);
                    break;
                case "Scan computers":
                    // A new operation is made only when the current one is not already a computer
                    // scan, so returning to this item keeps the existing selection and settings.
                    if(!(Program.CurrentScanOperation is ComputerScanOperation))
                    {
                        // ClearSelection on a new operation starts the pick panel with nothing
                        // selected.
                        ComputerScanOperation cso = new ComputerScanOperation(this);
                        cso.ClearSelection = true;
                        Program.CurrentScanOperation = cso;
                    }
                    DisplayPanel(_pnlPick);
                    break;
                case "Scan users":
                    // Same rule as for computers: an existing user scan is reused, a computer scan
                    // is replaced.
                    if (!(Program.CurrentScanOperation is UserScanOperation))
                    {
                        UserScanOperation uso = new UserScanOperation(this);
                        uso.ClearSelection = true;
                        Program.CurrentScanOperation = uso;
                    }
                    DisplayPanel(_pnlPick);
                    break;
                case "Help":
                    DisplayHelp();
                    break;
                case "About":
                    DisplayPanel(_pnlAbout);
                    break;
                case "Settings":
                    DisplayPanel(_pnlOptions);
                    break;
                case "DomainControllers":
                    DisplayPanel(_pnlDcs);
                    break;
                case "Updates":
                    CheckForNewVersions();
                    break;
                case "Purchase":
                    DisplayPurchase();
                    break;
                case "Register":
                    DisplayPanel(_pnlRegister);
                    break;
            }
        }
        #endregion

        #region Panel Manipulation

        /// <summary>
        /// Index 0 puts the panel at the front of the z-order, so WinForms docks it last and Fill
        /// takes only the area left beside pnlLeft and the splitter. Each panel stays hidden until
        /// DisplayPanel shows it.
        /// </summary>
        private void AddChildPanel(Control pnl)
        {
            pnlMiddle.Controls.Add(pnl);
            pnlMiddle.Controls.SetChildIndex(pnl, 0);
            pnl.Dock = DockStyle.Fill;
            pnl.Visible = false;
        }

        private void UpdateRegistrationStatus()
        {
            // The label sits in the bottom bar and is shown while the licence check fails.
            lblUnregistered.Visible = !Licensing.LicenseIsOk;
        }
 
		public void SaveWindowState()
		{
			// Store the window's left, top, width and height in the registry.
			Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
			// Opened writable; if the key is missing it is created below, and a null from either
			// call skips the writes.
			Microsoft.Win32.RegistryKey regKey = hkcu.OpenSubKey(Program.ADJRegistryRoot, true);
			try
			{
				if (regKey == null)
				{
					regKey = hkcu.CreateSubKey(Program.ADJRegistryRoot);
				}

				// Setting Normal first means the stored bounds are the restored size rather than a
				// maximized or minimized one.
				this.WindowState = FormWindowState.Normal;
				if (regKey != null)
				{
					// Left and Top are floored at 0, so a window at -8 when snapped to the edge is
					// stored as 0.
					regKey.SetValue("Left", Math.Max(this.Left, 0));
					regKey.SetValue("Top", Math.Max(this.Top, 0));
					regKey.SetValue("Width", this.Width);
					regKey.SetValue("Height", this.Height);
				}
			}
			finally
			{
				if (regKey != null)
				{
					regKey.Close();
				}
			}
		}

		private void RestoreWindowState()
		{
			// Restore the last window state from the registry.
			
			Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
			// Opened read-only; a missing key leaves the designer's centred start position in
			// place.
			Microsoft.Win32.RegistryKey regKey = hkcu.OpenSubKey(Program.ADJRegistryRoot);
			
			if (regKey != null)
			{
				try
				{
					// A missing value makes ToString throw and a non-number makes Parse throw; the
					// empty catch keeps whatever was set before the failure.
					this.Left = int.Parse(regKey.GetValue("Left").ToString());
					this.Top = int.Parse(regKey.GetValue("Top").ToString());
					this.Width = int.Parse(regKey.GetValue("Width").ToString());
					this.Height = int.Parse(regKey.GetValue("Height").ToString());
					// Without this, CenterScreen would move the window when it is shown.
					this.StartPosition = FormStartPosition.Manual;

					// Make sure the left & top isn't outside the visible area.
					Rectangle screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
					// Keeps at least 200 pixels of the window on the primary screen: with a
					// 1920-wide screen a stored Left of 2500 becomes 1720, and -30 becomes 0.
					this.Left = Math.Max(Math.Min(this.Left, screen.Width - 200), 0);
					this.Top = Math.Max(Math.Min(this.Top, screen.Height - 200), 0);
				}
				catch{}
				finally
				{
					regKey.Close();
				}
			}
		}

		/// <summary>
		/// Returns true if the user is ready to close the panel.
		/// </summary>
		private bool OkToChangePanels(ChildPanel pnl) 
		{
			// Every move that does not leave the scan panel, and moves from it to the properties
			// panel, is allowed without asking.
			bool result = true;

			// Only warn when leaving the Scan panel for one of the other panels
			if (_selectedPanel is Panel3Scan)
			{
				// Properties is not in this list, so going back from Scan to Properties keeps the
				// scan result without a prompt.
				if((pnl is Panel1Welcome) || (pnl is Panel2Pick) || (pnl is Panel6Options)  || (pnl is Panel4About)  || (pnl is Panel5Register) || (pnl is Panel7Dcs))
				{
					if(_pnlScan.IsScanning)
					{
						MessageBox.Show(this, 
							"Please stop the current scanning operation before moving on.", 
							"Stop Scanning", 
							MessageBoxButtons.OK, 
							MessageBoxIcon.Asterisk);

						// A running scan always blocks the move; the user must stop it first.
						result = false;
					}
					else
					{
						// No is the default button, so pressing Enter keeps the scan result and
						// the current panel.
						if(MessageBox.Show(this, 
							"The current scan result will now be discarded. Are you sure that you wish to continue?", 
							"Discard scan result", 
							MessageBoxButtons.YesNo, 
							MessageBoxIcon.Exclamation, 
							MessageBoxDefaultButton.Button2) == DialogResult.No) 
						{
							return false;
						}
					}
				}
			}

			return result;
		}


		/// <summary>
		/// This function should be the only one to modify the visible panel.
		/// </summary>
		private bool DisplayPanel(ChildPanel pnl) 
		{
			try 
			{
				// The current panel can veto the move through OkToClose before the scan-specific
				// checks in OkToChangePanels run.
				if(_selectedPanel==null || _selectedPanel.OkToClose()) 
				{
					// When this refuses, the current panel stays but the method still returns
					// true; only an OkToClose refusal returns false.
					if(OkToChangePanels(pnl)) 
					{
						// Layout is suspended so hiding the old panel and showing the new one are
						// laid out in one pass.
						pnlMiddle.SuspendLayout();
						try 
						{
							if(_selectedPanel!=null) 
							{
								_selectedPanel.Visible = false;
							}
							pnl.Visible = true;
							_selectedPanel = pnl;
							pnl.Focus();
						}
						finally 
						{
							pnlMiddle.ResumeLayout(true);
						}
						// Runs after layout resumes, so the panel initializes at its final docked
						// size.
						pnl.Initialize();
					}
					return true;
				}
				else 
				{
					return false;
				}
			}
			catch(Exception ex) 
			{
                // Any failure is both logged and shown, and the caller gets false as if the move
                // had been refused.
                SpecopsSoft.Diagnostics.Logger.LogExceptionToEventLog(ex);
                SpecopsSoft.Diagnostics.ErrorDialog.DisplayError(this, ex, "An error occured when displaying the panel.");
				return false;
			}
		}

		#endregion

		/// <summary>
		/// Handles the form's Closing event; the visible panel can cancel the close through
		/// OkToClose.
		/// </summary>
		private void FormMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				if(_selectedPanel==null || _selectedPanel.OkToClose()) 
				{
					// Window bounds and the current scan operation's settings are only saved when
					// the close goes ahead.
					this.SaveWindowState();
	
                    if (Program.CurrentScanOperation != null)
                    {
                        Program.CurrentScanOperation.WriteSettingsToRegistry();
                    }
				}
                else
                {
                    // Cancelling keeps the form open without saving anything.
                    e.Cancel = true;
                }
			}
			catch(Exception ex)
			{
                SpecopsSoft.Diagnostics.ErrorDialog.DisplayError(this, ex, "An error occured when closing the application.");
			}
		}

		#region Helper Functions
		//------------------------ Helper functions------------------------

        private static void DisplayPurchase()
        {
            // Entry and exit trace records only reach the log file when Program turned tracing on.
            SpecopsSoft.Diagnostics.Tracer.LogEntrance();

            if(!string.IsNullOrEmpty(ADJPurchaseUrl))
            {
                // Process.Start with an address opens it in the shell's default handler.
                Process.Start(ADJPurchaseUrl);
            }

            SpecopsSoft.Diagnostics.Tracer.LogExit();
        }

        private static void DisplayHelp()
        {
            SpecopsSoft.Diagnostics.Tracer.LogEntrance();

            Process.Start("http://www.support.example/support/default.asp");

            SpecopsSoft.Diagnostics.Tracer.LogExit();
        }

        /// <summary>
        /// Runs synchronously on the UI thread, unlike the startup check, and shows every outcome
        /// because keepSilent is false.
        /// </summary>
        private void CheckForNewVersions()
        {
            Specopssoft.VersionChecking.NewVersionInfo versionInfo = Specopssoft.VersionChecking.NewVersionChecker.CheckForNewVersion(AdjProductName, AdjComponentName, AdjProductVersion);
            DisplayNewVersionInfo(versionInfo, false);
        }

        private void DisplayNewVersionInfo(Specopssoft.VersionChecking.NewVersionInfo versionInfo, bool keepSilent)
        {
            SpecopsSoft.Diagnostics.Tracer.LogEntrance(versionInfo, keepSilent);

            // When silent, an error result falls through to the checks below, which then show at
            // most the download prompt.
            if (versionInfo.Exception != null && !keepSilent)
            {
                MessageBox.Show(this, "An error occured when checking for a new version. The exception was:\n\n" + versionInfo.Exception.Message, "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // A newer version with a download address always prompts, even when silent, since
                // the user must choose Yes to open it.
                if (versionInfo.NewVersionIsAvailable && !string.IsNullOrEmpty(versionInfo.URL))
                {
                    if (MessageBox.Show(this, "A new version of Northwind Active Directory Janitor is available. Would you like to download the new version?", "Check for Updates", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    {
                        Process.Start(versionInfo.URL);
                    }
                }
                else if (versionInfo.NewVersionIsAvailable && string.IsNullOrEmpty(versionInfo.URL) && !keepSilent)
                {
                    MessageBox.Show(this, "Failed to get the update information URL.", "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if(!keepSilent)
                {
                    MessageBox.Show(this, "Northwind Active Directory Janitor is up to date!", "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            SpecopsSoft.Diagnostics.Tracer.LogExit();
        }

        private void pictureBox1_DoubleClick(object sender, EventArgs e)
        {
            // Cycling the theme raises ThemeChanged, which sets Theme and recolours the whole
            // window.
            SpecopsSoft.Gui.ThemeManager.CurrentTheme = SpecopsSoft.Gui.ThemeManager.GetNextTheme(SpecopsSoft.Gui.ThemeManager.CurrentTheme);
        }

        private void pnlLeft_Paint(object sender, PaintEventArgs e)
        {
            // Angle 0 draws the menu gradient across the panel, while pnlTop_Paint uses 90 for the
            // header.
            SpecopsSoft.Gui.Gradient.DrawOnControl(pnlLeft, SpecopsSoft.Gui.ThemeManager.CurrentTheme.DarkGray, SpecopsSoft.Gui.ThemeManager.CurrentTheme.SpecopsGray, 0, e.Graphics);
        }

        private void ThemeManager_ThemeChanged(SpecopsSoft.Gui.Theme newTheme)
        {
            Theme = newTheme;
        }

        private void pnlTop_Paint(object sender, PaintEventArgs e)
        {
            // The same handler can serve any Panel; other senders are ignored.
            Panel pnl = sender as Panel;
            if(pnl != null)
            {
                SpecopsSoft.Gui.Theme theme = SpecopsSoft.Gui.ThemeManager.CurrentTheme;
                SpecopsSoft.Gui.Gradient.DrawOnControl(pnl, theme.DarkGray, theme.SpecopsGray, 90, e.Graphics);
            }        
        }
        #endregion

		#region Windows Form Designer generated code
        /// <summary>
        /// Designer layout: a 64-pixel header with logo and hidden banner, a 24-pixel bottom bar
        /// with the "Unregistered" label, and a middle area holding the 237-pixel menu panel and a
        /// splitter that keeps the menu at least 230 pixels and the rest at least 300. It also
        /// wires the paint handlers, the logo double-click and the Closing handler, and titles the
        /// window from AdjProductName.
        /// </summary>
        private void InitializeComponent() 
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.pnlTop = new System.Windows.Forms.Panel();
            this.pnlBrowser = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.lblUnregistered = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pnlMiddle = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.pnlTop.SuspendLayout();
            this.pnlBrowser.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnlBottom.SuspendLayout();
            this.pnlMiddle.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(135)))), ((int)(((byte)(220)))));
            this.pnlTop.Controls.Add(this.pnlBrowser);
            this.pnlTop.Controls.Add(this.pictureBox1);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(909, 64);
            this.pnlTop.TabIndex = 3;
            this.pnlTop.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlTop_Paint);
            // 
            // pnlBrowser
            // 
            this.pnlBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlBrowser.BackColor = System.Drawing.Color.Black;
            this.pnlBrowser.Controls.Add(this.panel1);
            this.pnlBrowser.Location = new System.Drawing.Point(428, 7);
            this.pnlBrowser.Name = "pnlBrowser";
            this.pnlBrowser.Padding = new System.Windows.Forms.Padding(1);
            this.pnlBrowser.Size = new System.Drawing.Size(474, 50);
            this.pnlBrowser.TabIndex = 6;
            this.pnlBrowser.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.webBrowser);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(472, 48);
            this.panel1.TabIndex = 4;
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new System.Drawing.Size(472, 48);
            this.webBrowser.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 10);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(848, 45);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.DoubleClick += new System.EventHandler(this.pictureBox1_DoubleClick);
            // 
            // pnlBottom
            // 
            this.pnlBottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(135)))), ((int)(((byte)(220)))));
            this.pnlBottom.Controls.Add(this.lblUnregistered);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 542);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(909, 24);
            this.pnlBottom.TabIndex = 4;
            // 
            // lblUnregistered
            // 
            this.lblUnregistered.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUnregistered.AutoSize = true;
            this.lblUnregistered.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUnregistered.ForeColor = System.Drawing.Color.Orange;
            this.lblUnregistered.Location = new System.Drawing.Point(818, 4);
            this.lblUnregistered.Name = "lblUnregistered";
            this.lblUnregistered.Size = new System.Drawing.Size(98, 16);
            this.lblUnregistered.TabIndex = 5;
            this.lblUnregistered.Text = "Unregistered";
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 700;
            // 
            // pnlMiddle
            // 
            this.pnlMiddle.Controls.Add(this.splitter1);
            this.pnlMiddle.Controls.Add(this.pnlLeft);
            this.pnlMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMiddle.Location = new System.Drawing.Point(0, 64);
            this.pnlMiddle.Name = "pnlMiddle";
            this.pnlMiddle.Padding = new System.Windows.Forms.Padding(0, 1, 0, 1);
            this.pnlMiddle.Size = new System.Drawing.Size(909, 478);
            this.pnlMiddle.TabIndex = 5;
            // 
            // splitter1
            // 
            this.splitter1.BackColor = System.Drawing.Color.Navy;
            this.splitter1.Location = new System.Drawing.Point(237, 1);
            this.splitter1.MinExtra = 300;
            this.splitter1.MinSize = 230;
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(1, 476);
            this.splitter1.TabIndex = 17;
            this.splitter1.TabStop = false;
            // 
            // pnlLeft
            // 
            this.pnlLeft.AutoScroll = true;
            this.pnlLeft.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(140)))), ((int)(((byte)(170)))), ((int)(((byte)(230)))));
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 1);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(237, 476);
            this.pnlLeft.TabIndex = 16;
            this.pnlLeft.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlLeft_Paint);
            // 
            // FormMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(909, 566);
            this.Controls.Add(this.pnlMiddle);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.pnlTop);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(900, 600);
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = AdjProductName;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMain_Closing);
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.pnlBrowser.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottom.PerformLayout();
            this.pnlMiddle.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the tooltip; base.Dispose disposes the child controls.
            if (disposing)
                if (components != null)
                    components.Dispose();

            base.Dispose(disposing);
        }
		#endregion
	}	
    /// <summary>
    /// Static helpers for domain names, account lookup and the directory's 64-bit integer attribute
    /// values.
    /// </summary>
    class ActiveDirectoryManager
    {
        /// <summary>
        /// The domain name is first turned into a DN; the attribute is unboxed straight to int, so
        /// it must be present as an integer value.
        /// </summary>
        public static int GetDomainFunctionalityLevel(string domain)
        {
            string domainDN = GetDomainDn(domain);
            using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + domainDN))
                return (int)entry.Properties["msDS-Behavior-Version"].Value;
        }

        public static string GetDomainDn(string domain)
        {
            // Convert the domain name to its DN format 
            // (i.e. domain.name --> DC=domain,DC=name)
            // using the NameTranslate class.

            string domainDN = null;
            // A dotted DNS-style name is translated as a canonical name with a trailing slash; any
            // other name is treated as an NT4 domain name with a trailing backslash.
            if (domain.Contains("."))
            {
                domainDN = SpecopsSoft.Net.ActiveDirectory.NameTranslate.Translate(
                   domain + "/",
                   SpecopsSoft.Net.ActiveDirectory.NameFormat.CanonicalName,
                   SpecopsSoft.Net.ActiveDirectory.NameFormat.Dn);
            }
            else
            {
                domainDN = SpecopsSoft.Net.ActiveDirectory.NameTranslate.Translate(
                   domain + @"\",
                   SpecopsSoft.Net.ActiveDirectory.NameFormat.NT4AccountName,
                   SpecopsSoft.Net.ActiveDirectory.NameFormat.Dn);
            }

            return domainDN;
        }

        /// <summary>
        /// Searches the whole domain for a user or group with the given sAMAccountName and returns
        /// the entry of the first hit, or null when none matches; the returned entry belongs to the
        /// caller.
        /// </summary>
        public static DirectoryEntry FindAccount(string domainDn, string name)
        {
            DirectoryEntry result = null;

            DirectorySearcher ds = new DirectorySearcher(new DirectoryEntry("LDAP://" + domainDn));
            // The name is escaped so characters such as * or ( match literally instead of widening
            // or breaking the filter.
            ds.Filter = string.Format("(&(|(objectCategory=user)(objectCategory=group))(sAMAccountName={0}))", EscapeLdapFilterValue(name));
            ds.PropertiesToLoad.Add("distinguishedName");

            SearchResult sr = ds.FindOne();

            if (sr != null)
            {
                result = sr.GetDirectoryEntry();
            }

            ds.Dispose();

            return result;
        }

        /// <summary>
        /// Applies the LDAP filter escaping of RFC 4515: for example "a*b" becomes "a\2ab" and
        /// "x(1)" becomes "x\281\29". Null stays null.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
                return null;

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        #region Somewhat interesting...
        #region Convert AD IADsLargeInteger to long
        /// <summary>
        /// Rebuilds the 64-bit value from its two halves and returns its absolute value, with
        /// Int64.MinValue mapped to null. Example: HighPart -1 and LowPart -600000000 give
        /// -600000000, returned as 600000000.
        /// </summary>
        public static long? ConvertAdLargeIntPropertyToLong(PropertyValueCollection property)
        {
            IADsLargeInteger largeInt = (IADsLargeInteger)property.Value;
            // HighPart is sign-extended into the long before the shift moves it into the upper 32
            // bits.
            long dateLong = largeInt.HighPart;
            dateLong <<= 32;   //Left shift by 32 bits
            // The uint cast zero-extends LowPart; a negative int OR'ed in directly would
            // sign-extend and set all upper bits.
            dateLong |= (uint)largeInt.LowPart; //set the lower 32 bits

            if (dateLong == Int64.MinValue)
                return null;

            return Math.Abs(dateLong);
        }

        /// <summary>
        /// Inverse of the above for a count of seconds: 60 gives 600000000, stored negated as
        /// HighPart -1 and LowPart -600000000. Null becomes Int64.MinValue, which the reverse
        /// conversion turns back into null.
        /// </summary>
        public static IADsLargeInteger ConvertSecsToAdLargeInt(long? value)
        {
            long intValue = 0;
            if (value == null)
                intValue = Int64.MinValue;
            else
            {
                // Multiplying by 10,000,000 can overflow for very large second counts.
                intValue = ((long)value) * 10000000;
                // Subtracting twice the value negates it, so 600000000 becomes -600000000.
                intValue -= intValue * 2;
            }

            IADsLargeInteger largeInt = new LargeInteger();
            // The arithmetic shift keeps the sign in the upper half; the mask takes the low 32
            // bits, which the int cast turns into a possibly negative LowPart.
            largeInt.HighPart = (int)(intValue >> 32);
            largeInt.LowPart = (int)(intValue & 0xffffffff);
            return largeInt;
        }
        #endregion
        #endregion

        #region IADsLargeInteger
        // Tip from http://msdn2.microsoft.com/en-us/library/aa772256.aspx
        //
        // The ADsLargeInteger automation object is a private data structure that stores large integers. 
        // Code that use this interface must cast it into the IADsLargeInteger type, which provides 
        // access to the listed properties. For more information about IDispatch, refer to the platform SDK.
        //
        // The problem here is the .NET automatically casts to the IDispatch interface. This is how you can 
        // get around this problem and cast the IDispatch to IADsLargeInteger interface manually:
        [Guid("9068270b-0939-11d1-8be1-00c04fd8d503"),
        ComImport()]
        public interface IADsLargeInteger
        {
            /// <summary>
            /// The two properties are bound to the COM object by these dispatch IDs, not by their
            /// names.
            /// </summary>
            [DispId(2)]
            Int32 HighPart { get; set; }

            [DispId(3)]
            Int32 LowPart { get; set; }
        }

        // And then you need to add a new (.NET) class that derives from this: 
        private class LargeInteger : IADsLargeInteger
        {
            /// <summary>
            /// Plain managed implementation so ConvertSecsToAdLargeInt can build a value to write
            /// back.
            /// </summary>
            public Int32 HighPart { get; set; }
            public Int32 LowPart { get; set; }
        }
        #endregion
    }

    /// <summary>
    /// Entry point and process-wide state: the registry root, the trace file path and the current
    /// scan operation.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; window bounds, the logging switch and GUI persistence all
        /// live under this key.
        /// </summary>
        public const string ADJRegistryRoot = "Software\\SpecopsSoft\\Active Directory Janitor";
        public static string TraceFile;
        /// <summary>
        /// Replaced by the menu when the user switches between computer and user scans, and saved
        /// by FormMain on close.
        /// </summary>
        public static ScanOperationBase CurrentScanOperation { get; set; }

        /// <summary>
        /// True only when the "Logging" value under the root key reads "1" after trimming; a
        /// missing key or value gives false.
        /// </summary>
        private static bool LoggingActivated
        {
            get
            {
                bool result = false;
                Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
                Microsoft.Win32.RegistryKey regKey = hkcu.OpenSubKey(Program.ADJRegistryRoot);

                if (regKey != null)
                {
                    try
                    {
                        string activation = regKey.GetValue("Logging").ToString().Trim();
                        result = activation == "1";
                    }
                    catch { }
                    finally
                    {
                        regKey.Close();
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// WinForms and the COM-based directory and browser controls need a single-threaded
        /// apartment on the UI thread.
        /// </summary>
        [STAThread]
		static void Main()
		{
            // Logging and GUI persistence are set up before any form exists, so errors during
            // FormMain construction can be logged.
            SpecopsSoft.Diagnostics.Logger.InitializeLogging("Specops Active Directory Janitor");
            SpecopsSoft.Gui.GuiPersistance.InitializeGuiPersistance(ADJRegistryRoot);

            // Setup trace file
            string tempFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SpecOpsSoft";
            // The trace folder under the local application data folder is created on first run so
            // tracing can write its file there.
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }
            TraceFile = tempFolder + @"\ActiveDirectoryJanitor.log";
            // Whether tracing writes depends on the registry switch read by LoggingActivated.
            SpecopsSoft.Diagnostics.Tracer.InitializeTracing(LoggingActivated, TraceFile);
            SpecopsSoft.Diagnostics.Tracer.LogEntrance();

			Application.EnableVisualStyles();
			// Blocks until the main window closes; the exit trace is written after the message
			// loop ends.
			Application.Run(new FormMain());

            SpecopsSoft.Diagnostics.Tracer.LogExit();
        }
	}
}
