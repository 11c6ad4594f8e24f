// Stands in for the maker's SpecopsSoft.Gui library: colour themes, the headed link menu of the
// main window's left panel, the ImageLink control and gradient painting.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SpecopsSoft.Gui
{
	public delegate void Notification();
	public delegate void MenuItemClicked(string itemName);
	public delegate void ThemeChangedDelegate(Theme newTheme);

	public class Theme
	{
		public Theme(string name, Color specopsGray, Color darkGray, Color gray, Color lightGray)
		{
			Name = name;
			SpecopsGray = specopsGray;
			DarkGray = darkGray;
			Gray = gray;
			LightGray = lightGray;
		}

		public string Name { get; }
		public Color SpecopsGray { get; }
		public Color DarkGray { get; }
		public Color Gray { get; }
		public Color LightGray { get; }
	}

	public static class ThemeManager
	{
		private static readonly Theme[] themes =
		{
			new Theme("Blue", Color.FromArgb(100, 135, 220), Color.FromArgb(140, 170, 230), Color.FromArgb(200, 212, 240), Color.FromArgb(235, 240, 250)),
			new Theme("Green", Color.FromArgb(70, 140, 90), Color.FromArgb(130, 185, 140), Color.FromArgb(200, 225, 205), Color.FromArgb(235, 245, 237)),
		};
		private static Theme current = themes[0];

		public static event ThemeChangedDelegate ThemeChanged;

		public static Theme DefaultTheme
		{
			get { return themes[0]; }
		}

		public static Theme CurrentTheme
		{
			get { return current; }
			set
			{
				current = value;
				ThemeChanged?.Invoke(value);
			}
		}

		public static Theme GetNextTheme(Theme theme)
		{
			return themes[(Array.IndexOf(themes, theme) + 1) % themes.Length];
		}
	}

	public static class Gradient
	{
		public static void DrawOnControl(Control control, Color from, Color to, float angle, Graphics graphics)
		{
			Rectangle area = control.ClientRectangle;
			if (area.Width <= 0 || area.Height <= 0)
				return;
			using (LinearGradientBrush brush = new LinearGradientBrush(area, from, to, angle))
				graphics.FillRectangle(brush, area);
		}
	}

	public static class GuiPersistance
	{
		/// <summary>Registry key under CurrentUser where window and layout state is kept.</summary>
		public static string RegistryRoot { get; private set; }

		public static void InitializeGuiPersistance(string registryRoot)
		{
			RegistryRoot = registryRoot;
		}
	}

	public enum VisibleImageIndex { image1, image2 }

	/// <summary>A link: the visible image followed by underlined-on-hover text. While LinkEnabled is false it is greyed and raises no Click.</summary>
	public class ImageLink : Control
	{
		private Image image1, image2;
		private VisibleImageIndex visibleImage;
		private Color linkColor = Color.Blue;
		private bool linkEnabled = true, hot;

		public ImageLink()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
				| ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			BackColor = Color.Transparent;
			Cursor = Cursors.Hand;
		}

		public Image Image1 { get { return image1; } set { image1 = value; Invalidate(); } }
		public Image Image2 { get { return image2; } set { image2 = value; Invalidate(); } }
		public VisibleImageIndex VisibleImage { get { return visibleImage; } set { visibleImage = value; Invalidate(); } }
		public Color LinkColor { get { return linkColor; } set { linkColor = value; Invalidate(); } }

		public bool LinkEnabled
		{
			get { return linkEnabled; }
			set
			{
				linkEnabled = value;
				Cursor = value ? Cursors.Hand : Cursors.Default;
				Invalidate();
			}
		}

		private Image ShownImage
		{
			get { return visibleImage == VisibleImageIndex.image2 && image2 != null ? image2 : image1; }
		}

		private int TextOffset
		{
			get { return ShownImage == null ? 0 : ShownImage.Width + 4; }
		}

		/// <summary>X, in the parent's coordinates, where the link text starts.</summary>
		public int LinkLeft
		{
			get { return Left + TextOffset; }
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			hot = true;
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			hot = false;
			Invalidate();
		}

		protected override void OnClick(EventArgs e)
		{
			if (linkEnabled)
				base.OnClick(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Image image = ShownImage;
			if (image != null)
				e.Graphics.DrawImage(image, 0, (Height - image.Height) / 2, image.Width, image.Height);
			bool active = linkEnabled && Enabled;
			using (Font font = new Font(Font, active && hot ? Font.Style | FontStyle.Underline : Font.Style))
				TextRenderer.DrawText(e.Graphics, Text, font, new Rectangle(TextOffset, 0, Width - TextOffset, Height),
					active ? linkColor : SystemColors.GrayText, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
		}
	}

	/// <summary>Lays headed boxes of links out from the top of a panel; clicking a link calls back with its item name.</summary>
	public class MenuManager
	{
		public static int OuterMargin = 10;
		public static int HeaderHeight = 20;
		public static float HeaderFontSize = 9f;

		private readonly Panel parent;
		private readonly MenuItemClicked onClick;
		private readonly List<MenuBox> boxes = new List<MenuBox>();
		private Theme theme = ThemeManager.DefaultTheme;

		/// <param name="itemImage">Image shown before every item's text, or null for none.</param>
		public MenuManager(string name, Panel parent, MenuItemClicked onClick, Image itemImage)
		{
			Name = name;
			this.parent = parent;
			this.onClick = onClick;
			ItemImage = itemImage;
		}

		public string Name { get; }
		internal Image ItemImage { get; }

		public Theme Theme
		{
			get { return theme; }
			set
			{
				theme = value;
				foreach (MenuBox box in boxes)
					box.ApplyTheme(value);
			}
		}

		public MenuBox AddMenuBox(string title)
		{
			MenuBox box = new MenuBox(this, title, parent.ClientSize.Width - 2 * OuterMargin);
			box.ApplyTheme(theme);
			boxes.Add(box);
			parent.Controls.Add(box);
			LayoutBoxes();
			return box;
		}

		internal void LayoutBoxes()
		{
			int top = OuterMargin;
			foreach (MenuBox box in boxes)
			{
				box.Location = new Point(OuterMargin, top);
				top = box.Bottom + OuterMargin;
			}
		}

		internal void ItemClicked(string itemName)
		{
			onClick?.Invoke(itemName);
		}
	}

	public class MenuBox : Panel
	{
		private const int ItemHeight = 20;
		private readonly MenuManager manager;
		private readonly Label header;
		private readonly List<ImageLink> links = new List<ImageLink>();
		private readonly List<Label> splitters = new List<Label>();
		private ToolTip toolTip;

		internal MenuBox(MenuManager manager, string title, int width)
		{
			this.manager = manager;
			Name = title;
			Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			header = new Label();
			header.Text = title;
			header.Dock = DockStyle.Top;
			header.Height = MenuManager.HeaderHeight;
			header.Font = new Font(Control.DefaultFont.FontFamily, MenuManager.HeaderFontSize, FontStyle.Bold);
			header.TextAlign = ContentAlignment.MiddleLeft;
			header.Padding = new Padding(6, 0, 0, 0);
			header.ForeColor = Color.White;
			Controls.Add(header);
			Size = new Size(width, MenuManager.HeaderHeight + 6);
		}

		public string Title
		{
			get { return header.Text; }
		}

		public void AddMenuItem(string name, string text)
		{
			AddMenuItem(name, text, "", false);
		}

		/// <param name="toolTip">Shown on hover when not empty.</param>
		/// <param name="external">The item leaves the program (browser, download); its text is set in italics.</param>
		public void AddMenuItem(string name, string text, string toolTip, bool external)
		{
			ImageLink link = new ImageLink();
			link.Name = name;
			link.Text = text;
			link.Image1 = manager.ItemImage;
			if (external)
				link.Font = new Font(link.Font, FontStyle.Italic);
			link.Click += delegate { manager.ItemClicked(name); };
			if (!string.IsNullOrEmpty(toolTip))
			{
				if (this.toolTip == null)
					this.toolTip = new ToolTip();
				this.toolTip.SetToolTip(link, toolTip);
			}
			links.Add(link);
			Append(link, ItemHeight);
		}

		public void AddMenuSplitter()
		{
			Label line = new Label();
			line.BorderStyle = BorderStyle.None;
			splitters.Add(line);
			Append(line, 1);
			line.Top += 2;
			Height += 4;
		}

		private void Append(Control control, int height)
		{
			control.SetBounds(12, Height - 4, Width - 24, height);
			control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(control);
			Height = control.Bottom + 6;
			ApplyTheme(manager.Theme);
			manager.LayoutBoxes();
		}

		internal void ApplyTheme(Theme theme)
		{
			header.BackColor = theme.SpecopsGray;
			BackColor = theme.LightGray;
			foreach (ImageLink link in links)
				link.LinkColor = theme.SpecopsGray;
			foreach (Label line in splitters)
				line.BackColor = theme.Gray;
		}
	}
}
