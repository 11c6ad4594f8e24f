namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// Defines the possible state of a scan operation
    /// </summary>
    public enum ScanningState
    {
        /// <summary>
        /// The scanning operation is currently running
        /// </summary>
        Scanning,

        /// <summary>
        /// The scanning operation is currently being aborted
        /// </summary>
        Aborting,

        /// <summary>
        /// The scanning operation has been aborted
        /// </summary>
        Aborted,

        /// <summary>
        /// The scanning operation has completed, all objects were scanned
        /// </summary>
        Done,

        /// <summary>
        /// The scanning operation has completed, however at least 1 object was offline
        /// </summary>
        DoneOffline,

        /// <summary>
        /// An error occured during the scanning operation, the scan should not be saved
        /// </summary>
        Error
    }
}
