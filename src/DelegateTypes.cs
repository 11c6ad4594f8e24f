using SpecopsSoft.Net.ActiveDirectory;
using System.Windows.Forms;
using System.Drawing;

namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// The result of pinging one scan target.
    /// </summary>
    struct PingResult
    {
        public bool online;
        public string errorMessage;
        /// <summary>
        /// The round-trip time in milliseconds.
        /// </summary>
        public int pingTime;
    }


	/// <summary>
	/// Defines the signature for the delegate that is used to set the value of a column in 
	/// the fixed column of scan operation container
	/// </summary>
	/// <param name="colName">The name of the column to update</param>
	/// <param name="row">The index of the row in the fixed column to update</param>
	/// <param name="value">The the value to set to the specified cell.</param>
	internal delegate void SetCellValueDelegate(string colName, int row, object value);


	/// <summary>
	/// Defines the signature for the delegate that is used to notify the main scan operation view that
	/// a computer has completed scanning
	/// </summary>
	/// <param name="row">The row displaying the computer</param>
	internal delegate void ComputerCompleted(ScanObjectRow row);
	/// <summary>
	/// Raised once the whole scan has finished.
	/// </summary>
	internal delegate void ScanCompletedDelegate();

	/// <summary>
	/// Defines the signature for the delegate that is used to set an image in a specified column
	/// </summary>
	/// <param name="colName"></param>
	/// <param name="row"></param>
	/// <param name="image"></param>
	internal delegate void SetCellBackgroundImageDelegate(string colName, int row, Bitmap image);

	/// <summary>
	/// Defines the signature for the delegate that must be implemented in order to react to the
	/// completion of imports.
	/// </summary>
	internal delegate void OnFileImportCompleted();

	/// <summary>
	/// Notifies the target that a machine has been imported to the list of selected computers
	/// </summary>
	/// <param name="obj">The adObject of the imported computer</param>
	/// <param name="lsvSelected">The list of selected objects to add the computer to</param>
	/// <param name="onFileImportCompleted">Method called once all objects are imported to the list of selected objects</param>
	/// <param name="progFileImport">A reference to the progress bar on the GUI that should be updated at each computer.</param>
	internal delegate void OnObjectImported(AdObjectName obj, ListView lsvSelected, OnFileImportCompleted onFileImportCompleted, ProgressBar progFileImport);

	/// <summary>
	/// Used to signal a registration change; it takes no arguments.
	/// </summary>
	internal delegate void NotifyRegistration();

	/// <summary>
	/// Called when a panel is selected; the returned bool is the handler's answer to that
	/// selection.
	/// </summary>
	internal delegate bool OnSelectPanel(ChildPanel pnl);

}
