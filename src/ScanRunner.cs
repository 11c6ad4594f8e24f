/*
 * Scans one row on its own worker thread. GetComputerInfo fills the row's optional property
 * columns from a property scanner made for the row's object, then sets the row's final state.
 * Whatever happens, it releases its semaphore slot so ScanManager can start the next worker, and
 * it reports completion unless aborted.
 */
using System;
using System.Threading;
using SpecopsSoft.Diagnostics;
using SpecopsSoft.Threading;
using Xceed.Grid;
using Semaphore = SpecopsSoft.Threading.Semaphore;

namespace EvleTra.ActiveDirectoryJanitor {
    internal class ScanRunner {
        private readonly ScanGrid grid;
        private readonly ComputerCompleted onComputerCompleted;
        private readonly PropertyScannerBase propertyScanner;
        private readonly ScanObjectRow row;
        private readonly Semaphore semaphore;

        public ScanRunner(
            ScanGrid grid, ScanObjectRow row, Semaphore semaphore,
            ComputerCompleted onComputerCompleted) {
            this.grid = grid;
            this.row = row;
            this.semaphore = semaphore;
            this.onComputerCompleted = onComputerCompleted;
            propertyScanner = Program.CurrentScanOperation
                .CreatePropertyScanner(this.row.ScanObject);
        }
        public void GetComputerInfo() {
            try {
                try {
                    row.State = ScanningState.Scanning;
                    string errorMessage = "";
                    // Every column is cast to ScanPropertyColumn, the only type ScanGrid adds. A
                    // failing property does not stop the others, and only the last failure's
                    // message is kept.
                    foreach (ScanPropertyColumn column in grid.Columns) {
                        ScanProperty property = column.Property;
                        if (property.Optional) {
                            try {
                                object value =
                                    property.InvokeProperty(propertyScanner);
                                row.SetCellValue(column.FieldName, value);
                            } catch (Exception ex) {
                                errorMessage = ex.Message;
                            }
                        }
                    }
                    // Errors are checked first, so a single failed property marks the row Error
                    // even when the scanner is online.
                    if (!string.IsNullOrEmpty(errorMessage)) {
                        row.State = ScanningState.Error;
                        row.SetCellValue("State", errorMessage);
                    } else if (propertyScanner.Online) {
                        row.State = ScanningState.Done;
                    } else {
                        row.State = ScanningState.DoneOffline;
                    }
                } catch (ThreadAbortException) {
                    // Raised when ScanManager aborts this thread; the runtime raises it again
                    // after this block, but the finally below still runs.
                    row.State = ScanningState.Aborted;
                } catch (Exception ex) {
                    row.State = ScanningState.Error;
                    // Reporting the error must not throw out of the worker, so any failure here is
                    // ignored.
                    try {
                        row.SetCellValue("State", "Error: " + ex.Message);
                        Tracer.Log("[EXCPETION}: " + ex);
                    } catch {
                    }
                }
            } finally {
                semaphore.release();
                // Aborted rows are not counted, so after a stop ScanManager.AbortScanThread ends
                // the scan instead of onComputerCompleted.
                if (row.State != ScanningState.Aborted) {
                    onComputerCompleted(row);
                }
            }
        }
    }
}
