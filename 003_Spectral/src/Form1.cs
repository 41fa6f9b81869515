using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AudioReader;
using FunkyStuff;

namespace Spectral
{
	/// <summary>
	/// The main window: the waveform view with its selection above the spectrogram and the effect
	/// curve, scrolled by a FunkyHScroll and zoomed by a FunkyVScroll.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItemFile;
		private System.Windows.Forms.MenuItem menuItemOpen;
		private System.Windows.Forms.MenuItem menuItemExit;
		internal System.Windows.Forms.Panel timePanel;
		internal System.Windows.Forms.Panel curvePanel;
		internal FunkyStuff.FunkyHScroll hScroll;
		internal FunkyStuff.FunkyVScroll vScroll;
		internal System.Windows.Forms.StatusBar statusBar;

		internal VoiceFXDocument document = null;
		internal TimeDomainView timeDomainView = new TimeDomainView();
		internal ViewCurve pitchCurve = new ViewCurve();

		public Form1()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
			this.menuItemFile = new System.Windows.Forms.MenuItem();
			this.menuItemOpen = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.timePanel = new System.Windows.Forms.Panel();
			this.curvePanel = new System.Windows.Forms.Panel();
			this.hScroll = new FunkyStuff.FunkyHScroll();
			this.vScroll = new FunkyStuff.FunkyVScroll();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.SuspendLayout();
			//
			// mainMenu
			//
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItemFile});
			//
			// menuItemFile
			//
			this.menuItemFile.Text = "&File";
			this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItemOpen,
				this.menuItemExit});
			this.menuItemOpen.Text = "&Open...";
			this.menuItemOpen.Click += new System.EventHandler(this.menuItemOpen_Click);
			this.menuItemExit.Text = "E&xit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			//
			// timePanel
			//
			this.timePanel.BackColor = System.Drawing.Color.Black;
			this.timePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.timePanel.Height = 160;
			this.timePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.timePanel_Paint);
			this.timePanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.timePanel_MouseDown);
			this.timePanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.timePanel_MouseMove);
			this.timePanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.timePanel_MouseUp);
			this.timePanel.Resize += new System.EventHandler(this.vScroll_Scroll);
			//
			// curvePanel
			//
			this.curvePanel.BackColor = System.Drawing.Color.Black;
			this.curvePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.curvePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.curvePanel_Paint);
			//
			// hScroll
			//
			this.hScroll.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hScroll.Height = 16;
			this.hScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScroll_Scroll);
			//
			// vScroll
			//
			this.vScroll.Dock = System.Windows.Forms.DockStyle.Right;
			this.vScroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScroll_Scroll);
			//
			// statusBar
			//
			this.statusBar.Text = "Open an AIFF or WAV file.";
			//
			// Form1
			//
			this.ClientSize = new System.Drawing.Size(800, 560);
			this.Controls.Add(this.curvePanel);
			this.Controls.Add(this.timePanel);
			this.Controls.Add(this.vScroll);
			this.Controls.Add(this.hScroll);
			this.Controls.Add(this.statusBar);
			this.Menu = this.mainMenu;
			this.Text = "Spectral";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Pixels per sample: the whole file fits the view at zoom 0, each 10 steps double it.
		/// </summary>
		protected float ViewScale
		{
			get { return (float)timePanel.Width / document.frames * (float)Math.Pow(2, vScroll.Value / 10.0); }
		}

		/// <summary>
		/// Pixels scrolled from the start of the file.
		/// </summary>
		protected float ViewOffset
		{
			get { return hScroll.Value; }
		}

		public static AudioType DetermineFileAudioType(string filename)
		{
			switch (Path.GetExtension(filename).ToLowerInvariant())
			{
				case ".aif":
				case ".aiff":
					return AudioType.AIFF;
				case ".wav":
					return AudioType.WAV;
			}
			return AudioType.Unknown;
		}

		protected virtual void Tell(string message)
		{
			MessageBox.Show(this, message, "Spectral");
		}

		/// <summary>
		/// Opens an AIFF or WAV file as the document; a file that can't be read, or that has no
		/// samples, is told and the window stays as it was.
		/// </summary>
		public bool OpenFile(string filename)
		{
			VoiceFXDocument opened;
			try
			{
				opened = new VoiceFXDocument(filename);
			}
			catch (Exception e)
			{
				Tell(filename + " can't be opened: " + e.Message);
				return false;
			}
			if (opened.frames == 0)
			{
				Tell(filename + " holds no samples.");
				return false;
			}
			ShowDocument(opened);
			statusBar.Text = filename + ": " + document.frames + " samples";
			return true;
		}

		protected void ShowDocument(VoiceFXDocument shown)
		{
			document = shown;
			timeDomainView.document = shown;
			hScroll.Value = 0;
			DocumentChanged();
		}

		/// <summary>
		/// Redraws the spectrogram, each hop a column with the lowest bin at the bottom, 60 dB
		/// below totalMaxv black, and repaints the views.
		/// </summary>
		protected void DocumentChanged()
		{
			int hops = document.spectralData.GetLength(1);
			Bitmap spectrogram = new Bitmap(hops, 1024);
			for (int j = 0; j < hops; j++)
			{
				for (int w = 0; w < 1024; w++)
				{
					double db = 20 * Math.Log10(document.spectralData[w * 2, j] / document.totalMaxv);
					double level = (db + 60) / 60;
					int c = level > 0 ? (int)(Math.Min(level, 1) * 255) : 0;
					spectrogram.SetPixel(j, 1023 - w, Color.FromArgb(c / 4, c / 2, c));
				}
			}
			pitchCurve.backGround = spectrogram;
			vScroll_Scroll(null, null);
		}

		public float[] GetRootNotes()
		{
			return document.rootNotes;
		}

		public bool OverTimeDomainLeftMarker(int x)
		{
			return timeDomainView.OverTimeDomainLeftMarker(x, ViewScale, ViewOffset);
		}

		public bool OverTimeDomainRightMarker(int x)
		{
			return timeDomainView.OverTimeDomainRightMarker(x, ViewScale, ViewOffset);
		}

		public void SetLeftSelect(int x)
		{
			timeDomainView.SetLeftSelect(x, ViewScale, ViewOffset);
		}

		public void SetRightSelect(int x)
		{
			timeDomainView.SetRightSelect(x, ViewScale, ViewOffset);
		}

		public void PreResize()
		{
			timeDomainView.PreResize();
		}

		/// <summary>
		/// Time-stretches the span that PreResize recorded to the selection.
		/// </summary>
		public void ResizeSelection()
		{
			timeDomainView.Resize();
			DocumentChanged();
		}

		/// <summary>
		/// Shows the root note, the formants and the formant-based root note of the hop at x.
		/// </summary>
		public void Inspect(int x)
		{
			document.selectedX = (int)((x + ViewOffset) / ViewScale);
			int hop = document.selectedX / 512;
			int[] formants;
			float rootnote2;
			document.get_formants(hop, out formants);
			document.get_rootnote_2(formants, hop, out rootnote2);
			string[] frequencies = Array.ConvertAll(formants, f => document.spectralData[f * 2 + 1, hop].ToString("0"));
			statusBar.Text = "Hop " + hop + ": root note " + document.rootNotes[hop].ToString("0.0") + " Hz; formants "
				+ string.Join(", ", frequencies) + " Hz; formant root note " + rootnote2.ToString("0.0") + " Hz";
		}

		private void menuItemOpen_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Audio (*.aif;*.aiff;*.wav)|*.aif;*.aiff;*.wav";
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				OpenFile(dialog.FileName);
			}
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void hScroll_Scroll(object sender, ScrollEventArgs e)
		{
			timePanel.Invalidate();
			curvePanel.Invalidate();
		}

		/// <summary>
		/// A new zoom or view width: the scroll range follows the zoomed file's width in pixels.
		/// </summary>
		private void vScroll_Scroll(object sender, EventArgs e)
		{
			if (document != null)
			{
				hScroll.Maximum = Math.Max(1, (int)(document.frames * ViewScale) - timePanel.Width);
				hScroll.Value = hScroll.Value;
			}
			hScroll.Invalidate();
			hScroll_Scroll(null, null);
		}

		/// <summary>
		/// Hands the pointer on to the waveform view's mouse state, kept within the file.
		/// </summary>
		internal void timePanel_MouseDown(object sender, MouseEventArgs e)
		{
			if (document == null)
				return;
			int x = Math.Max(0, Math.Min(e.X, (int)(document.frames * ViewScale - ViewOffset)));
			if (e.Button == MouseButtons.Right)
				timeDomainView.RightMouseDown(this, x, e.Y);
			else
				timeDomainView.MouseDown(this, x, e.Y);
			timePanel.Invalidate();
		}

		internal void timePanel_MouseMove(object sender, MouseEventArgs e)
		{
			if (document == null)
				return;
			timeDomainView.MouseMove(this, Math.Max(0, Math.Min(e.X, (int)(document.frames * ViewScale - ViewOffset))), e.Y);
			timePanel.Invalidate();
		}

		internal void timePanel_MouseUp(object sender, MouseEventArgs e)
		{
			if (document == null)
				return;
			int x = Math.Max(0, Math.Min(e.X, (int)(document.frames * ViewScale - ViewOffset)));
			if (e.Button == MouseButtons.Right)
				timeDomainView.RightMouseUp(this, x, e.Y);
			else
				timeDomainView.MouseUp(this, x, e.Y);
			timePanel.Invalidate();
		}

		/// <summary>
		/// The waveform, each pixel column the span of its samples, over the selection and its
		/// two markers.
		/// </summary>
		private void timePanel_Paint(object sender, PaintEventArgs e)
		{
			if (document == null)
				return;
			Graphics g = e.Graphics;
			float middle = timePanel.Height / 2f;
			int left = (int)(document.startX * ViewScale - ViewOffset);
			int right = (int)(document.endX * ViewScale - ViewOffset);
			g.FillRectangle(Brushes.DimGray, left, 0, right - left, timePanel.Height);
			for (int x = 0; x < timePanel.Width; x++)
			{
				float min = 0, max = 0;
				for (int i = (int)((x + ViewOffset) / ViewScale); i <= (int)((x + 1 + ViewOffset) / ViewScale) && i < document.frames; i++)
				{
					min = Math.Min(min, document.aiffData[i]);
					max = Math.Max(max, document.aiffData[i]);
				}
				g.DrawLine(Pens.LightGreen, x, middle - max * middle, x, middle - min * middle);
			}
			g.DrawLine(Pens.Yellow, left, 0, left, timePanel.Height);
			g.DrawLine(Pens.Yellow, right, 0, right, timePanel.Height);
		}

		/// <summary>
		/// The spectrogram and the curve, both in hops, scrolled and zoomed with the waveform.
		/// </summary>
		private void curvePanel_Paint(object sender, PaintEventArgs e)
		{
			if (document == null)
				return;
			float hopWidth = 512 * ViewScale;
			e.Graphics.DrawImage(pitchCurve.backGround, -ViewOffset, 0, pitchCurve.backGround.Width * hopWidth, curvePanel.Height);
			pitchCurve.Display(e.Graphics, hopWidth, -ViewOffset, 1, 0);
		}
	}
}
