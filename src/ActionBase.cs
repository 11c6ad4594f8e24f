/*
 * Base for account actions: Initialize runs first and may cancel by returning false (default
 * true), then Invoke acts on one ScanObjectRow.
 */
namespace EvleTra.ActiveDirectoryJanitor
{
	abstract class ActionBase
	{
		protected string name;
		protected string caption;

		public string Name
		{
			get { return name; }
		}

		public string Caption
		{
			get { return caption; }
		}

		public virtual bool Initialize(System.Windows.Forms.IWin32Window owner)
		{
			return true;
		}

		public abstract void Invoke(ScanObjectRow row);
	}
}
