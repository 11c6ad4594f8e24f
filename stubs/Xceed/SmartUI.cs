// Stand-in for the commercial toolbar controls (Xceed.SmartUI: its toolbar, tools and menu items).
// Each hands on to a WinForms ToolStrip part; a tool's Click goes through the ToolStrip's click path.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Xceed.SmartUI {
	public static class Licenser {
		public static string LicenseKey { get; set; }
	}

	public delegate void SmartItemClickEventHandler(object sender, SmartItemClickEventArgs e);

	public class SmartItemClickEventArgs : EventArgs { }

	/// <summary>The toolbar's items as the designer fills them.</summary>
	public class SmartItemCollection {
		private readonly ToolStripItemCollection items;
		internal SmartItemCollection(ToolStripItemCollection items) { this.items = items; }
		public void AddRange(object[] tools) {
			foreach (ToolStripItem tool in tools) items.Add(tool);
		}
	}
}

namespace Xceed.SmartUI.Controls.ToolBar {
	public class SmartToolBar : ToolStrip, ISupportInitialize {
		public SmartToolBar(IContainer container) {
			container?.Add(this);
			GripStyle = ToolStripGripStyle.Hidden;
			Items = new SmartItemCollection(base.Items);
		}
		public new SmartItemCollection Items { get; }
		/// <summary>Images by index for the tools; an index the list lacks shows no image.</summary>
		public ImageList ItemsImageList { get => ImageList; set => ImageList = value; }
		void ISupportInitialize.BeginInit() => SuspendLayout();
		void ISupportInitialize.EndInit() => ResumeLayout();
	}

	public class Tool : ToolStripButton {
		public Tool(string text) : base(text) { }
		public Tool(string text, int imageIndex) : base(text) { ImageIndex = imageIndex; }
		public new event SmartItemClickEventHandler Click;
		protected override void OnClick(EventArgs e) {
			base.OnClick(e);
			if (Enabled) Click?.Invoke(this, new SmartItemClickEventArgs());
		}
	}

	/// <summary>A tool that drops down a menu of MenuBar.MenuItem.</summary>
	public class MenuTool : ToolStripDropDownButton {
		public MenuTool(string text) : base(text) { }
		public ToolStripItemCollection Items => DropDownItems;
	}

	public class SeparatorTool : ToolStripSeparator { }
}

namespace Xceed.SmartUI.Controls.MenuBar {
	public class MenuItem : ToolStripMenuItem {
		public MenuItem(string text) : base(text) { }
		public new event SmartItemClickEventHandler Click;
		protected override void OnClick(EventArgs e) {
			base.OnClick(e);
			if (Enabled) Click?.Invoke(this, new SmartItemClickEventArgs());
		}
	}
}
