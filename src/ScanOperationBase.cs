using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SpecopsSoft.Diagnostics;
using SpecopsSoft.Net.ActiveDirectory;
using SpecopsSoft.Threading;
using Semaphore = SpecopsSoft.Threading.Semaphore;


namespace EvleTra.ActiveDirectoryJanitor {
    /// <summary>Base class for the scan operations</summary>
    internal abstract class ScanOperationBase {
        /// <summary>
        /// Actions run in the order they were added; ComputerScanOperation registers disable,
        /// enable, delete, move in that order.
        /// </summary>
        private readonly List<ActionBase> actions = new List<ActionBase>();
        private readonly IWin32Window owner;

        /// <summary>
        ///     Holds a list of unique computer names in lower case. Used for detecting whether a computer has been added to
        ///     selections.
        /// </summary>
        private readonly StringDictionary scanObjects;

        /// <summary>List of properties to scan (internal list that will be passed to the DataGrid)</summary>
        private readonly List<ScanProperty> scanProperties;

        /// <summary>The image to display on the search tab (that's where you search for computers in AD)</summary>
        private readonly Bitmap searchImage;

        /// <summary>
        /// The four import counters cover only the most recent file import, and AddObjectsFromFile
        /// resets them before any worker starts. Worker threads update them, so AddObjectsFromFile
        /// must not run again while an import is still in flight.
        /// </summary>
        private int currentImportCurrentCount;
        private int currentImportFailedCount;
        private int currentImportSucceededCount;
        private int currentImportTotalCount;

        /// <summary>
        /// This starts out true so the first scan always builds the grid, even before anything has
        /// been selected.
        /// </summary>
        private bool selectionIsDirty = true;

        /// <summary>Constructor</summary>
        protected ScanOperationBase() {
            // Keys are LDAP paths lowered with ToLower. Two paths that differ only in case count
            // as one selection, so every lookup, add and remove must lower the path the same way.
            scanObjects = new StringDictionary();
            CurrentDomain = DomainManager.LocalDomain;
            scanProperties = new List<ScanProperty>();

            //Load the search icon
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                "EvleTra.ActiveDirectoryJanitor.Images.search.png")) {
                // Not much we can do if this is null; our own resource is missing.
                if (stream != null) {
                    searchImage = new Bitmap(stream);
                }
            }

            // This call is virtual and runs before the derived constructor body. Overrides must
            // not rely on fields that the derived constructor sets.
            InitializeProperties();
            // Settings are read after InitializeProperties, because they apply to the properties
            // that call registered. Reversing the two would leave the saved widths and visibility
            // unapplied.
            ReadSettingsFromRegistry();
        }

        /// <summary>Constructor</summary>
        /// <param name="owner">The Window wrapper object that this dialog is to be a child of</param>
        protected ScanOperationBase(IWin32Window owner) : this() {
            this.owner = owner;
        }

        /// <summary>Gets the Search Icon.</summary>
        public Bitmap SearchImage {
            get { return searchImage; }
        }

        /// <summary>Gets or sets State that indicates whether all existing selection should be cleared</summary>
        public bool ClearSelection { get; set; }

        /// <summary>Gets the list of available actions</summary>
        public List<ActionBase> Actions {
            get { return actions; }
        }

        /// <summary>Gets the list of available scanning properties</summary>
        public List<ScanProperty> ScanProperties {
            get { return scanProperties; }
        }

        /// <summary>
        ///     Gets or sets indicatin whether the selection has been altered (and we need to refresh the scanning grid)
        ///     since we last scanned the objects
        /// </summary>
        public bool SelectionIsDirty {
            get { return selectionIsDirty; }
            set { selectionIsDirty = value; }
        }

        /// <summary>Gets or sets the domain the scan is occuring in</summary>
        public AdjDomain CurrentDomain { get; set; }

        #region Abstract methods

        /// <summary>Gets the image to use for scanned objects</summary>
        /// <value>The image to use for scanned objects.</value>
        public abstract Bitmap ObjectImage { get; }

        /// <summary>Gets the image to use for scanned objects that are disabled</summary>
        /// <value>The image to use for scanned objects that are disabled.</value>
        public abstract Bitmap ObjectImageDisabled { get; }

        /// <summary>Gets the image to use for scanned objects that was aborted during scan (disabled)</summary>
        /// <value>The image to use for scanned objects that was aborted during scan (disabled).</value>
        public abstract Bitmap ObjectImageAborted { get; }

        /// <summary>Gets the scan object icon index.</summary>
        /// <value>The scan object icon index.</value>
        protected abstract int ScanObjectIconIndex { get; }

        /// <summary>Gets the scan object icon index 2.</summary>
        /// <value>The scan object icon index 2.</value>
        public abstract int ScanObjectIconIndex2 { get; }

        /// <summary>Initializes the scan properties that the operation uses</summary>
        protected abstract void InitializeProperties();

        /// <summary>Returns a PropertyScannerBase instance to scan the specified object</summary>
        /// <param name="scanObject">The distinguished AD name of the computer to scan</param>
        /// <returns>
        ///     A PropertyScannerBase instance that will scan the properties of the
        ///     specified computer.
        /// </returns>
        public abstract PropertyScannerBase CreatePropertyScanner(AdjObjectName scanObject);

        /// <summary>Gets the ad objects from ad container.</summary>
        /// <param name="container">The container.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        protected abstract List<AdObjectName> GetAdObjectsFromAdContainer(ADContainer container, bool recursive);

        /// <summary>Gets the ad object from name.</summary>
        /// <param name="name">The name.</param>
        protected abstract AdObjectName GetAdObjectFromName(string name);

        /// <summary>Gets the user message.</summary>
        /// <param name="message">The message.</param>
        public abstract String GetUserMessage(UserMessages message);

        /// <summary>Gets the ad objects names from name.</summary>
        /// <param name="name">The name.</param>
        protected abstract AdObjectName[] GetAdObjectsNamesFromName(string name);

        #endregion

        /// <summary>Gets the track objects from file thread count.</summary>
        /// <value>The track objects from file thread count.</value>
        private static Int32 ImportFromFileThreadCount {
            get {
                // The default is 20 concurrent lookups. It is used when the key or value is
                // missing or cannot be parsed as an integer.
                Int32 threadCount = 20;
                // Load the preferences from HKLM.
                RegistryKey rootKey = Registry.LocalMachine;
                RegistryKey preferences = rootKey.OpenSubKey("Software\\CaltafenSoft\\Active Directory Janitor");
                if (preferences != null) {
                    try {
                        // A missing value makes GetValue return null, and ToString on it throws;
                        // the empty catch below absorbs that and keeps the default. Zero or
                        // negative values are passed on as they stand.
                        threadCount = Int32.Parse(preferences.GetValue("FileImportFileCount").ToString());
                    } catch {
                    } finally {
                        preferences.Close();
                    }
                }
                return threadCount;
            }
        }

        /// <summary>Adds an operation to the operation list</summary>
        /// <param name="action">The action.</param>
        public void AddAction(ActionBase action) {
            Actions.Add(action);
        }

        /// <summary>Adds a property to the list of scan properties</summary>
        /// <param name="property">The property.</param>
        public void AddScanProperty(ScanProperty property) {
            scanProperties.Add(property);
        }

        /// <summary>Collects all the computers in an Active Directory container and adds them to the specified queue</summary>
        /// <param name="container">The container where the search should start</param>
        /// <param name="recursive">Specifies whether the search is recursive or not</param>
        /// <param name="lsvSelected">The queue to add the computers to.</param>
        public void AddObjectsFromAd(ADContainer container, bool recursive, ListView lsvSelected) {
            try {
                // New objects are gathered into an array and added with one AddRange call rather
                // than one by one. Paths already selected are skipped, so count can be smaller
                // than objects.Count.
                List<AdObjectName> objects = GetAdObjectsFromAdContainer(container, recursive);
                ListViewItem[] objarr = new ListViewItem[objects.Count];
                ListViewItem item;
                int count = 0;

                foreach (AdObjectName obj in objects) {
                    if (!scanObjects.ContainsKey(obj.LdapPath.ToLower())) {
                        item = new ListViewItem(obj.Name, ScanObjectIconIndex);
                        item.Tag = obj;
                        objarr[count] = item;
                        scanObjects.Add(obj.LdapPath.ToLower(), null);
                        SelectionIsDirty = true;
                        count++;
                    }
                }

                // This trims the buffer to the number of new items. For example, 10 objects of
                // which 3 are already selected give an array of 7.
                ListViewItem[] itemsToAdd = new ListViewItem[count];
                for (int i=0; i<=(count-1); i++) {
                    itemsToAdd[i] = objarr[i];
                }
                lsvSelected.Items.AddRange(itemsToAdd);
                if (count > 0) {
                    // Nothing is shown when every object was already selected.
                    MessageBox.Show(owner, 
                        String.Format(GetUserMessage(UserMessages.ObjectsAddedFromOu), count, container.Name),
                        String.Format(GetUserMessage(UserMessages.ObjectsAddedFromOuCaption), new object[] {}), 
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            } catch (Exception ex) {
                ErrorDialog.DisplayError(owner, ex, "An error occured when adding the objects.");
            }
        }

        /// <summary>Collects all the computers specified in a comma,tabulated or linebreaked file</summary>
        /// <param name="fileName">The file containing the comma-delimited computer names.</param>
        /// <param name="excludeFirstLine">
        ///     Whether to exclude the first line in the specified file or not. True will exclude the
        ///     first line.
        /// </param>
        /// <param name="lsvSelected">The queue to add the computers to.</param>
        /// <param name="onImportCompleted">The on import completed.</param>
        /// <param name="progFileImport">The Progressbar for the file import</param>
        public void AddObjectsFromFile(string fileName, bool excludeFirstLine, ListView lsvSelected, 
            OnFileImportCompleted onImportCompleted, ProgressBar progFileImport) {
            // The list is built synchronously, then one thread is started per name. This method
            // returns before the lookups finish, and ObjectImported reports the completion.
            Tracer.LogEntrance();

            // Encoding.Default is used unless the file starts with a byte order mark. A missing
            // file makes the constructor throw, and that exception reaches the caller.
            using (StreamReader reader = new StreamReader(fileName, Encoding.Default, true)) {
                // Only the text before the first newline, tab, space, comma or semicolon is taken.
                // For example, the line "PC01,Sales" yields "PC01", and the line "\"PC02\"" yields
                // "PC02".
                Regex rx = new Regex("[\\n\\t ,;]");
                Match match;
                string line = reader.ReadLine();
                if (excludeFirstLine && (line != null)) {
                    line = reader.ReadLine();
                }

                string obj;
                List<string> all = new List<string>();

                Tracer.Log("Enumerating the file looking for matching object names.");

                while (line != null) {
                    match = rx.Match(line);

                    // A line that starts with a delimiter (match at index 0) falls through to the
                    // whole-line branch below, and Trim then strips the delimiter. A line starting
                    // with a comma keeps its comma and everything after it.
                    if (match.Success && (match.Index > 0)) {
                        obj = line.Substring(0, match.Index);
                        obj = obj.Replace("\"", "").Trim();
                        if (!string.IsNullOrEmpty(obj)) {
                            all.Add(obj);
                        }
                    } else if (!string.IsNullOrEmpty(line)) {
                        obj = line.Replace("\"", "").Trim();
                        if (!string.IsNullOrEmpty(obj)) {
                            all.Add(obj);
                        }
                    }
                    line = reader.ReadLine();
                }

                Tracer.Log(all.Count.ToString("0") + " object names found in file.");

                // An empty file gives a total of zero. No worker then runs, so onImportCompleted
                // is never called and no result message appears.
                currentImportTotalCount = all.Count;
                currentImportCurrentCount = 0;
                currentImportSucceededCount = 0;
                currentImportFailedCount = 0;

                progFileImport.Maximum = all.Count;
                progFileImport.Value = 0;

                // The name includes the calling thread's id, so imports started from different
                // threads get separate semaphores.
                Semaphore semaphore = new Semaphore(
                    "_ADJanitorFileImport" + Thread.CurrentThread.ManagedThreadId,
                    ImportFromFileThreadCount);

                foreach (string name in all) {
                    Tracer.Log("Spawning worker thread for object name " + name);
                    ObjectAdder adder = new ObjectAdder(name, lsvSelected, ObjectImported, onImportCompleted, progFileImport, this, semaphore);
                    // This blocks the calling thread once ImportFromFileThreadCount workers are
                    // running. AddObject releases the slot in its finally block, so a failed
                    // lookup still frees it.
                    semaphore.take();
                    Thread t = new Thread(adder.AddObject);
                    t.Name = name;
                    t.Start();
                }
            }

            Tracer.LogExit();
        }


        /// <summary>Methods that handles an object import</summary>
        /// <param name="obj">The object imported.</param>
        /// <param name="lsvSelected">The queue to add the computers to.</param>
        /// <param name="onFileImportCompleted">Delegate to send in when the import is completed.</param>
        /// <param name="progFileImport">The Progressbar for the file import</param>
        private void ObjectImported(AdObjectName obj, ListView lsvSelected, 
            OnFileImportCompleted onFileImportCompleted, ProgressBar progFileImport) {
            // Each worker posts this to the UI thread, so the ListView and ProgressBar are touched
            // on the thread that owns them.
            SelectionIsDirty = true;
            // The lock keeps the duplicate check and the add to scanObjects atomic across workers,
            // so the same path is never added twice. A name that is found but already selected
            // adds to neither counter.
            lock (this) {
                if (obj == null) {
                    currentImportFailedCount++;
                } else {
                    if (!scanObjects.ContainsKey(obj.LdapPath.ToLower())) {
                        currentImportSucceededCount++;
                        ListViewItem item = lsvSelected.Items.Add(obj.Name, ScanObjectIconIndex);
                        item.Tag = obj;
                        scanObjects.Add(obj.LdapPath.ToLower(), "");
                    }
                }
            }

            progFileImport.Increment(1);
            // Exactly one worker sees importedCount equal to the total, so the summary and
            // onFileImportCompleted run only once. The increment happens outside the lock, so it
            // uses Interlocked.
            int importedCount = Interlocked.Increment(ref currentImportCurrentCount);

            // These labels come from Program.CurrentScanOperation rather than this instance.
            string singular = Program.CurrentScanOperation.GetUserMessage(UserMessages.ObjectName);
            string plural = Program.CurrentScanOperation.GetUserMessage(UserMessages.ObjectsName);

            if (importedCount == currentImportTotalCount) {
                string message;
                MessageBoxIcon icon = MessageBoxIcon.Information;

                if (currentImportSucceededCount == 0) {
                    message = String.Format("No new {0} were added.", plural);
                    icon = MessageBoxIcon.Warning;
                } else if (currentImportSucceededCount == 1) {
                    message = String.Format("1 {0} was added.", singular);
                } else {
                    message = String.Format("{0} {1} were added.", currentImportSucceededCount, plural);
                }

                if (currentImportFailedCount > 0) {
                    icon = MessageBoxIcon.Warning;
                    if (currentImportFailedCount == 1) {
                        message += String.Format(" 1 {0} could not be added because no matching object could be found in the Active Directory.", singular);
                    } else {
                        message += String.Format(" {0} {1} could not be added because no matching objects could be found in the Active Directory.", currentImportFailedCount, plural);
                    }

                    // This advice is appended only when at least one lookup failed.
                    message += String.Format("\n\nThe file with {0} names must contain {0} names in the leftmost column and be separated with line breaks. Also make sure that the correct domain is selected in the domain box at the top of this panel.", singular);
                }

                MessageBox.Show(owner, message, "File result", MessageBoxButtons.OK, icon);
                onFileImportCompleted();
            }
        }

        /// <summary>Adds matching objects that begin with <paramref name="name" /> in the current domain</summary>
        /// <param name="name">The "Starts with" filter.</param>
        /// <param name="lsvSelected">The list of selected objects</param>
        /// <returns>The number of objects that were added.</returns>
        public int AddObjectsFromName(string name, ListView lsvSelected) {
            Tracer.LogEntrance();

            // A null result is treated as no matches, and the method returns 0.
            AdObjectName[] objects = GetAdObjectsNamesFromName(name);
            int count = 0;

            if (objects != null) {
                foreach (AdObjectName obj in objects) {
                    if (!scanObjects.ContainsKey(obj.LdapPath.ToLower())) {
                        ListViewItem item = lsvSelected.Items.Add(obj.Name, ScanObjectIconIndex);
                        item.Tag = obj;
                        scanObjects.Add(obj.LdapPath.ToLower(), "");
                        count++;
                    }
                }
            }

            // The selection is marked dirty only when something was actually added.
            if (count > 0) {
                SelectionIsDirty = true;
            }

            Tracer.LogExit();
            return count;
        }

        /// <summary>Removes a specified ListViewItem from the computerHashTable.</summary>
        /// <param name="itm">The itm.</param>
        public void RemoveObject(ListViewItem itm) {
            AdObjectName obj = (AdObjectName) itm.Tag;
            // The key is lowered the same way it was on add; otherwise the path would stay in
            // scanObjects and could never be added again.
            scanObjects.Remove(obj.LdapPath.ToLower());
            selectionIsDirty = true;
            itm.Remove();
        }

        /// <summary>
        ///     Loads column settings for the computer grid from the preference keys
        ///     specified in <see cref="Registry" /> HKCU: <b>"Software\\CaltafenSoft\\Active Directory Janitor\\ComputerColumns"</b>
        /// </summary>
        private void ReadSettingsFromRegistry() {
            // Load the preferences from HKCU.
            RegistryKey rootKey = Registry.CurrentUser;
            RegistryKey preferences = rootKey.OpenSubKey("Software\\CaltafenSoft\\Active Directory Janitor\\ComputerColumns");
            if (preferences != null) {
                try {
                    // Go through all the items in the colder and configure column widths and visibility
                    foreach (ScanProperty prop in scanProperties) {
                        RegistryKey rk = preferences.OpenSubKey(prop.Name);
                        if (rk != null) {
                            try {
                                if (prop.Optional) {
                                    // Visibility is applied only to optional properties. Required
                                    // ones stay enabled whatever is stored.
                                    string val = rk.GetValue("Visible", "").ToString();
                                    if (!String.IsNullOrEmpty(val)) {
                                        prop.Enabled = val == "1";
                                    }
                                }
                                // Width is clamped to at least 20. The cast expects a DWORD value,
                                // which is how WriteSettingsToRegistry stores the int; a value of
                                // another registry type throws here.
                                prop.ColumnWidth = Math.Max((int) rk.GetValue("Width", prop.ColumnWidth),20);
                            } finally {
                                rk.Close();
                            }
                        }
                    }
                } finally {
                    preferences.Close();
                }
            }
        }

        /// <summary>
        ///     Saves the the column settings for the computer grid to the preference keys
        ///     specified in <see cref="Registry" /> HKCU: <b>"Software\\CaltafenSoft\\Active Directory Janitor\\ComputerColumns"</b>
        /// </summary>
        public void WriteSettingsToRegistry() {
            // Load the preferences from HKCU.
            RegistryKey rootKey = Registry.CurrentUser;
            // CreateSubKey creates the key if it is missing, so saving works the first time too.
            RegistryKey preferences = rootKey.CreateSubKey("Software\\CaltafenSoft\\Active Directory Janitor\\ComputerColumns");
            if (preferences != null) {
                try {
                    // Go through all the items in the colder and configure column widths and visibility
                    foreach (ScanProperty prop in scanProperties) {
                        RegistryKey rk = preferences.CreateSubKey(prop.Name);
                        if (rk != null) {
                            try {
                                // Required properties are always written as visible.
                                rk.SetValue("Visible", prop.Enabled || !prop.Optional ? "1" : "0");
                                rk.SetValue("Width", prop.ColumnWidth);
                            } finally {
                                rk.Close();
                            }
                        }
                    }
                } finally {
                    preferences.Close();
                }
            }
        }

        /// <summary>Inner class to handle threading when importing objects from a file.</summary>
        private class ObjectAdder {
            private readonly ListView lsvSelected;
            private readonly Semaphore semaphore;
            private readonly string name;
            private readonly OnFileImportCompleted onFileImportCompleted;
            private readonly OnObjectImported onObjectImported;
            private readonly ProgressBar progFileImport;
            private readonly ScanOperationBase scanOperation;

            /// <summary>Constructor for the <see cref="ObjectAdder" /> class</summary>
            /// <param name="name">The object name to add.</param>
            /// <param name="lsvSelected">The list of selected objects.</param>
            /// <param name="onObjectImported">Delegate that is called when the object is successfully added.</param>
            /// <param name="onFileImportCompleted">The on import completed.</param>
            /// <param name="progFileImport">The Progressbar for the file import</param>
            /// <param name="scanOperation">The ScanOperation class belonging to the current global operation.</param>
            /// <param name="semaphore">The semaphore (thread locking) instance used to block the number of concurrent threads</param>
            public ObjectAdder(string name, ListView lsvSelected, OnObjectImported onObjectImported, 
                OnFileImportCompleted onFileImportCompleted, ProgressBar progFileImport, ScanOperationBase scanOperation,
                Semaphore semaphore) {
                this.name = name;
                this.onObjectImported = onObjectImported;
                this.onFileImportCompleted = onFileImportCompleted;
                this.progFileImport = progFileImport;
                this.lsvSelected = lsvSelected;
                this.scanOperation = scanOperation;
                this.semaphore = semaphore;
            }

            /// <summary>Method that is called by the spawned thread to resolve an object name.</summary>
            public void AddObject() {
                Tracer.LogEntrance();

                AdObjectName obj = null;
                try {
                    // Any lookup exception is only logged. obj stays null, and ObjectImported
                    // counts it as failed.
                    obj = scanOperation.GetAdObjectFromName(name);
                } catch (Exception ex) {
                    Tracer.Log("EXCEPTION: " + ex);
                } finally {
                    // This runs in finally so every name is counted exactly once. Otherwise the
                    // total would never be reached and the completion message would never show.
                    // It is posted to the UI thread, which owns the list and the progress bar.
                    lsvSelected.BeginInvoke(onObjectImported, obj, lsvSelected, onFileImportCompleted, progFileImport);
                    semaphore.release();
                }

                Tracer.LogExit();
            }
        }
    }
}
