/*
 * Drives a scan over every row in the grid. StartScanning runs on the UI thread and starts a
 * dispatcher thread, which starts one worker thread per row; a semaphore sized by
 * SettingsManager.ThreadCount limits how many run at once. Each worker reports back through
 * onComputerCompleted, which counts completions under a lock and, once the count reaches the row
 * total, ends the scan and notifies the form. StopScanning aborts the dispatcher and then the
 * workers on a separate thread and ends the scan itself, since aborted workers do not report.
 * IsScanning, ScanTime and the counters are shared between these threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using SpecopsSoft.Diagnostics;
using SpecopsSoft.Gui;
using SpecopsSoft.Net.ActiveDirectory;
using SpecopsSoft.Threading;
using Xceed.Grid;
using Semaphore = SpecopsSoft.Threading.Semaphore;

namespace EvleTra.ActiveDirectoryJanitor {
    internal class ScanManager {
        private readonly ScanGrid grid;
        private readonly ComputerCompleted onComputerCompletedForm;
        private readonly Notification onScanCompletedForm;
        private readonly IWin32Window owner;
        /// <summary>
        /// Set once the scan thread has initialised the counters and the semaphore; nothing in this
        /// class resets it.
        /// </summary>
        private readonly ManualResetEvent waitHandle = new ManualResetEvent(false);

        private int computerCount;
        private int computerCountSinceLastGcCollect;
        private int currentComputerCount;
        /// <summary>
        /// Set by each scan so that the next StartScanning rebuilds the rows first.
        /// </summary>
        private bool listNeedsToBeCleared;
        private DateTime scanStartTime;
        private Thread scanThread;
        private Semaphore semaphore;

        public ScanManager(IWin32Window owner, ScanGrid grid,
            ComputerCompleted onComputerCompleted,
            Notification onScanCompleted) {
            onComputerCompletedForm = onComputerCompleted;
            onScanCompletedForm = onScanCompleted;
            this.grid = grid;
            this.owner = owner;
        }
        public bool IsScanning { get; private set; }

        public TimeSpan ScanTime { get; private set; }

        public ManualResetEvent WaitHandle => waitHandle;

        public void AddComputersToList(
            List<AdObjectName> computers) {
            // Ignored while a scan runs.
            if (!IsScanning) {
                grid.DataRows.Clear();
                grid.InitializePropertyColumns(Program.CurrentScanOperation
                    .ScanProperties);
                listNeedsToBeCleared = false;
                if (computers != null) {
                    int count = computers.Count;
                    // Without a valid license, only the first tenth of the list, rounded up, shows
                    // names: 25 computers give Math.Ceiling(2.5) = 3 named rows and 22 hidden
                    // ones, and an empty list gives 0.
                    int trialVisibleCount = (int)Math.Ceiling(count * 0.1);
                    int index = 0;
                    foreach (AdObjectName computer in computers) {
                        string name;
                        AdjObjectName adjObjectName = new AdjObjectName(computer);
                        if (Licensing.LicenseIsOk || index < trialVisibleCount) {
                            name = adjObjectName.Name;
                            adjObjectName.HideName = false;
                        } else {
                            name = "(Hidden in trial)";
                            adjObjectName.HideName = true;
                        }
                        ScanObjectRow scanObjectRow =
                            (ScanObjectRow)grid.DataRows.AddNew();
                        scanObjectRow.ScanObject = adjObjectName;
                        // Check starts as false, and EndEdit commits the new row.
                        scanObjectRow.Cells["Check"].Value = false;
                        scanObjectRow.Cells["Name"].Value = name;
                        scanObjectRow.EndEdit();
                        index++;
                    }
                }
            }
        }
        /// <summary>
        /// Runs on worker threads. The counters and the form callback run under the lock, so
        /// callbacks never overlap, and only the call that brings the count to computerCount ends
        /// the scan.
        /// </summary>
        private void onComputerCompleted(ScanObjectRow row) {
            bool allCompleted;
            bool collectNeeded;
            lock (this) {
                currentComputerCount++;
                computerCountSinceLastGcCollect++;
                allCompleted = currentComputerCount == computerCount;
                // Every 1000th completion forces a collection outside the lock, after completions
                // 1000, 2000 and so on.
                collectNeeded = computerCountSinceLastGcCollect == 1000;
                if (collectNeeded)
                    computerCountSinceLastGcCollect = 0;
                onComputerCompletedForm(row);
            }
            Tracer.Log(
                $"{row.ScanObject.Name} completed, {currentComputerCount} / {computerCount}");
            // The scan is ended outside the lock, after the form has already handled this row.
            if (allCompleted) {
                Tracer.Log("Scanning completed");
                IsScanning = false;
                semaphore.close();
                ScanTime = DateTime.Now - scanStartTime;
                Tracer.Log("Performing GC.Collect()");
                GC.Collect();
                onScanCompletedForm();
            }
            if (collectNeeded) {
                Tracer.Log("Performing GC.Collect()");
                GC.Collect();
            }
        }
        private void AbortScanThread() {
            // The dispatcher is stopped and joined first, so no new workers start while the live
            // ones are being aborted.
            scanThread.Abort();
            scanThread.Join();
            List<Thread> list = new List<Thread>();
            foreach (ScanObjectRow dataRow in grid.DataRows) {
                if (dataRow.WorkerThread != null && dataRow.WorkerThread.IsAlive) {
                    dataRow.SetCellValue("State", "Aborting...");
                    // An exception from Abort is ignored, and that thread is not waited on.
                    try {
                        dataRow.WorkerThread.Abort();
                        list.Add(dataRow.WorkerThread);
                    } catch {
                    }
                }
            }
            foreach (Thread thread in list) {
                thread.Join();
            }
            // Aborted workers skip onComputerCompleted, so the scan is ended here.
            IsScanning = false;
            semaphore.close();
            ScanTime = DateTime.Now - scanStartTime;
            onScanCompletedForm();
        }

        public void StopScanning() {
            // Runs on its own thread because the joins would otherwise block the UI thread, which
            // the threads being aborted need for their Invoke calls.
            Thread thread = new Thread(AbortScanThread);
            thread.Start();
        }

        public void StartScanning() {
            // After the first scan, the rows are rebuilt from their own objects so the
            // previous results are cleared, here on the UI thread that owns the grid.
            // AddComputersToList does nothing once IsScanning is true, so it must run before the
            // scan thread sets that flag.
            if (listNeedsToBeCleared) {
                List<AdObjectName> list = new List<AdObjectName>();
                foreach (ScanObjectRow dataRow in grid.DataRows) {
                    list.Add(dataRow.ScanObject.AdObjectName);
                }
                AddComputersToList(list);
            }
            scanThread = new Thread(InnerStartScanning);
            scanThread.Name = "Scanning";
            scanThread.Start();
        }
        private void InnerStartScanning() {
            // A ThreadAbortException from StopScanning during dispatch is swallowed, leaving
            // AbortScanThread to end the scan; other errors are shown in a dialog owned by the
            // form window.
            try {
                scanStartTime = DateTime.Now;
                // Marked at once, so the next StartScanning rebuilds the rows even if this scan is
                // stopped.
                listNeedsToBeCleared = true;
                // Success and failure counts restart at zero for each scan, but only in domains
                // whose controllers are loaded.
                foreach (AdjDomain domain in DomainManager.LoadedDomains) {
                    if (domain.DcsLoaded) {
                        foreach (AdjDomainController dc in domain
                            .DomainControllers) {
                            dc.Successes = 0;
                            dc.Failures = 0;
                        }
                    }
                }
                // Fixed from the row count before any worker starts; onComputerCompleted compares
                // against it.
                computerCount = grid.DataRows.Count;
                currentComputerCount = 0;
                computerCountSinceLastGcCollect = 0;
                IsScanning = true;
                // The semaphore's name includes this thread's id, and its size is
                // SettingsManager.ThreadCount.
                semaphore = new Semaphore("_AdjScanThreads" +
                    Thread.CurrentThread.ManagedThreadId,
                    SettingsManager.ThreadCount);
                WaitHandle.Set();
                foreach (ScanObjectRow scanObjectRow in grid.DataRows) {
                    // Blocks while ThreadCount workers hold slots; each ScanRunner releases its
                    // slot when it finishes, so at most that many workers run at once.
                    semaphore.take();
                    ScanRunner scanRunner = new ScanRunner(grid, scanObjectRow,
                        semaphore,
                        onComputerCompleted);
                    Thread thread =
                        new Thread(scanRunner.GetComputerInfo);
                    thread.Name = "Computer: " +
                        scanObjectRow.ScanObject.Name;
                    // Stored so AbortScanThread can find and abort it.
                    scanObjectRow.WorkerThread = thread;
                    thread.Start();
                }
                // With no rows no worker completes, so the scan completes here.
                if (computerCount == 0) {
                    IsScanning = false;
                    semaphore.close();
                    ScanTime = DateTime.Now - scanStartTime;
                    onScanCompletedForm();
                }
            } catch (ThreadAbortException) {
            } catch (Exception ex) {
                ErrorDialog.DisplayError(owner, ex,
                    "An error occured when initializing the scanning process.");
            }
        }
    }
}
