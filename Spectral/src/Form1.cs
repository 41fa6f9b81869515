/*
 * Loads an AIFF or WAV file, or a saved work file, into a VoiceFXDocument and shows it in two
 * panels: the waveform with its selection on top, and below it a spectrogram under whichever of
 * three effect curves is active. Mouse input on the waveform goes to a TimeDomainView, always
 * paired with the form's current ViewScale and ViewOffset, while mouse input on the curve panel
 * edits the active ViewCurve and renders it into the document's per-hop arrays on release. Each
 * Edit menu action first changes the document's samples, then repeats the same span on every curve
 * in 512-sample hops, then calls DocumentChanged, which rebuilds the spectrogram and rebinds the
 * curves. The vertical scroll bar sets the zoom and the horizontal one the pixel offset, and every
 * handler that needs a document returns early while none is shown.
 */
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
		private System.Windows.Forms.MenuItem menuItemSaveAudio;
		private System.Windows.Forms.MenuItem menuItemSaveWork;
		private System.Windows.Forms.MenuItem menuItemLoadWork;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItemEdit;
		internal System.Windows.Forms.MenuItem menuItemCut;
		internal System.Windows.Forms.MenuItem menuItemCopy;
		internal System.Windows.Forms.MenuItem menuItemPaste;
		internal System.Windows.Forms.MenuItem menuItemDelete;
		internal System.Windows.Forms.MenuItem menuItemMorph;
		private System.Windows.Forms.MenuItem menuItemCurve;
		internal System.Windows.Forms.MenuItem menuItemPitch;
		internal System.Windows.Forms.MenuItem menuItemDilation;
		internal System.Windows.Forms.MenuItem menuItemThreshold;
		private System.Windows.Forms.MenuItem menuItemSeparator;
		internal System.Windows.Forms.MenuItem menuItemQuantise;
		internal System.Windows.Forms.Panel timePanel;
		internal System.Windows.Forms.Panel curvePanel;
		internal FunkyStuff.FunkyHScroll hScroll;
		internal FunkyStuff.FunkyVScroll vScroll;
		internal System.Windows.Forms.StatusBar statusBar;

		/// <summary>
		/// Stays null until ShowDocument runs; ViewScale divides by its frames, so nothing that
		/// reads the scale may run before then.
		/// </summary>
		internal VoiceFXDocument document = null;
		internal TimeDomainView timeDomainView = new TimeDomainView();
		/// <summary>
		/// pitchCurve keeps the rendering strategy ViewCurve gives it until the Quantise item swaps
		/// it.
		/// </summary>
		internal ViewCurve pitchCurve = new ViewCurve();
		internal ViewCurve dilationCurve = new ViewCurve();
		internal ViewCurve thresholdCurve = new ViewCurve();
		/// <summary>
		/// The order must match the Pitch, Dilation and Threshold menu items, because
		/// menuItemCurveChoice_Click indexes this array by the clicked item's position; it is also
		/// the order in which the work file saves and loads the curves.
		/// </summary>
		internal ViewCurve[] curves;
		/// <summary>
		/// The one curve the curve panel paints and the mouse edits.
		/// </summary>
		internal ViewCurve activeCurve;
		// The range being dragged, and where a right drag started
		protected Range draggedRange = null;
		/// <summary>
		/// Pixel x of the last right press on the curve panel, read again on the right release.
		/// </summary>
		protected int rangeStart = 0;

		public Form1()
		{
			InitializeComponent();
			dilationCurve.renderingStrategy = new ColourMiddleBaseLogarithmic();
			thresholdCurve.renderingStrategy = new ZeroBaseLinear();
			curves = new ViewCurve[] { pitchCurve, dilationCurve, thresholdCurve };
			activeCurve = pitchCurve;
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
			this.menuItemSaveAudio = new System.Windows.Forms.MenuItem();
			this.menuItemSaveWork = new System.Windows.Forms.MenuItem();
			this.menuItemLoadWork = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.menuItemEdit = new System.Windows.Forms.MenuItem();
			this.menuItemCut = new System.Windows.Forms.MenuItem();
			this.menuItemCopy = new System.Windows.Forms.MenuItem();
			this.menuItemPaste = new System.Windows.Forms.MenuItem();
			this.menuItemDelete = new System.Windows.Forms.MenuItem();
			this.menuItemMorph = new System.Windows.Forms.MenuItem();
			this.menuItemCurve = new System.Windows.Forms.MenuItem();
			this.menuItemPitch = new System.Windows.Forms.MenuItem();
			this.menuItemDilation = new System.Windows.Forms.MenuItem();
			this.menuItemThreshold = new System.Windows.Forms.MenuItem();
			this.menuItemSeparator = new System.Windows.Forms.MenuItem();
			this.menuItemQuantise = new System.Windows.Forms.MenuItem();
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
				this.menuItemFile,
				this.menuItemEdit,
				this.menuItemCurve});
			//
			// menuItemFile
			//
			this.menuItemFile.Text = "&File";
			this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItemOpen,
				this.menuItemSaveAudio,
				this.menuItemSaveWork,
				this.menuItemLoadWork,
				this.menuItemExit});
			this.menuItemOpen.Text = "&Open...";
			this.menuItemOpen.Click += new System.EventHandler(this.menuItemOpen_Click);
			this.menuItemSaveAudio.Enabled = false;
			this.menuItemSaveAudio.Text = "Save &Audio As...";
			this.menuItemSaveAudio.Click += new System.EventHandler(this.menuItemSaveAudio_Click);
			this.menuItemSaveWork.Enabled = false;
			this.menuItemSaveWork.Text = "&Save Work...";
			this.menuItemSaveWork.Click += new System.EventHandler(this.menuItemSaveWork_Click);
			this.menuItemLoadWork.Text = "&Load Work...";
			this.menuItemLoadWork.Click += new System.EventHandler(this.menuItemLoadWork_Click);
			this.menuItemExit.Text = "E&xit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			//
			// menuItemEdit
			//
			this.menuItemEdit.Enabled = false;
			this.menuItemEdit.Text = "&Edit";
			this.menuItemEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItemCut,
				this.menuItemCopy,
				this.menuItemPaste,
				this.menuItemDelete,
				this.menuItemMorph});
			this.menuItemCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.menuItemCut.Text = "Cu&t";
			this.menuItemCut.Click += new System.EventHandler(this.menuItemCut_Click);
			this.menuItemCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.menuItemCopy.Text = "&Copy";
			this.menuItemCopy.Click += new System.EventHandler(this.menuItemCopy_Click);
			this.menuItemPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.menuItemPaste.Text = "&Paste";
			this.menuItemPaste.Click += new System.EventHandler(this.menuItemPaste_Click);
			this.menuItemDelete.Text = "&Delete";
			this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
			this.menuItemMorph.Text = "&Morph";
			this.menuItemMorph.Click += new System.EventHandler(this.menuItemMorph_Click);
			//
			// menuItemCurve
			//
			this.menuItemCurve.Text = "&Curve";
			this.menuItemCurve.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItemPitch,
				this.menuItemDilation,
				this.menuItemThreshold,
				this.menuItemSeparator,
				this.menuItemQuantise});
			this.menuItemPitch.Checked = true;
			this.menuItemPitch.RadioCheck = true;
			this.menuItemPitch.Text = "&Pitch";
			this.menuItemPitch.Click += new System.EventHandler(this.menuItemCurveChoice_Click);
			this.menuItemDilation.RadioCheck = true;
			this.menuItemDilation.Text = "&Dilation";
			this.menuItemDilation.Click += new System.EventHandler(this.menuItemCurveChoice_Click);
			this.menuItemThreshold.RadioCheck = true;
			this.menuItemThreshold.Text = "&Threshold";
			this.menuItemThreshold.Click += new System.EventHandler(this.menuItemCurveChoice_Click);
			this.menuItemSeparator.Text = "-";
			this.menuItemQuantise.Text = "&Quantise Pitch to Semitones";
			this.menuItemQuantise.Click += new System.EventHandler(this.menuItemQuantise_Click);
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
			this.curvePanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.curvePanel_MouseDown);
			this.curvePanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.curvePanel_MouseMove);
			this.curvePanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.curvePanel_MouseUp);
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
			this.KeyPreview = true;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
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
			// Example: an 800-pixel panel and 32768 frames give 800 / 32768 ≈ 0.0244 pixels per
			// sample at zoom 0, and 0.0488 at zoom 10.
			get { return (float)timePanel.Width / document.frames * (float)Math.Pow(2, vScroll.Value / 10.0); }
		}

		/// <summary>
		/// Pixels scrolled from the start of the file.
		/// </summary>
		protected float ViewOffset
		{
			// Counted in pixels at the current scale, so changing the zoom changes which sample
			// sits at the left edge.
			get { return hScroll.Value; }
		}

		/// <summary>
		/// Hops per pixel, for the curve view.
		/// </summary>
		protected float HopScale
		{
			// A hop is 512 samples. At 0.0244 pixels per sample a hop is about 12.5 pixels wide,
			// giving about 0.08 hops per pixel.
			get { return 1 / (512 * ViewScale); }
		}

		public static AudioType DetermineFileAudioType(string filename)
		{
			// The comparison ignores case, so "TAKE.AIF" gives AIFF; any other extension gives
			// Unknown.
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

		/// <summary>
		/// Virtual so that a subclass can record the message instead of showing a box.
		/// </summary>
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
			// Any exception from reading the file is reported, and the shown document is left in
			// place.
			try
			{
				opened = new VoiceFXDocument(filename);
			}
			catch (Exception e)
			{
				Tell(filename + " can't be opened: " + e.Message);
				return false;
			}
			// Rejecting an empty file here keeps ViewScale from dividing by zero frames.
			if (opened.frames == 0)
			{
				Tell(filename + " holds no samples.");
				return false;
			}
			ShowDocument(opened, filename);
			return true;
		}

		protected void ShowDocument(VoiceFXDocument shown, string filename)
		{
			statusBar.Text = filename + ": " + shown.frames + " samples";
			// The document must be set before DocumentChanged and the scroll math read it, and the
			// offset is reset so the new file is shown from its start.
			document = shown;
			timeDomainView.document = shown;
			menuItemEdit.Enabled = menuItemSaveAudio.Enabled = menuItemSaveWork.Enabled = true;
			hScroll.Value = 0;
			DocumentChanged();
		}

		/// <summary>
		/// Points the curves at the document's per-hop arrays, which edits may have replaced,
		/// redraws the spectrogram, each hop a column with the lowest bin at the bottom, 60 dB
		/// below totalMaxv black, and repaints the views.
		/// </summary>
		protected void DocumentChanged()
		{
			// Each hop has a column of 2048 floats: the even rows hold a bin's magnitude and the
			// odd rows that bin's frequency, as Inspect also reads them. Only the first 1024 bins
			// are drawn.
			int hops = document.spectralData.GetLength(1);
			Bitmap spectrogram = new Bitmap(hops, 1024);
			for (int j = 0; j < hops; j++)
			{
				for (int w = 0; w < 1024; w++)
				{
					// Example: a magnitude of half totalMaxv gives about -6 dB, a level of 0.9 and
					// c = 229, so the colour is (57, 114, 229). A magnitude of zero gives negative
					// infinity dB, which maps to black.
					double db = 20 * Math.Log10(document.spectralData[w * 2, j] / document.totalMaxv);
					double level = (db + 60) / 60;
					int c = level > 0 ? (int)(Math.Min(level, 1) * 255) : 0;
					spectrogram.SetPixel(j, 1023 - w, Color.FromArgb(c / 4, c / 2, c));
				}
			}
			// All three curves share one bitmap, so disposing it once through pitchCurve frees the
			// old one before each curve gets the new one.
			if (pitchCurve.backGround != null)
			{
				pitchCurve.backGround.Dispose();
			}
			pitchCurve.documentData = document.pitchShiftData;
			dilationCurve.documentData = document.dilationData;
			thresholdCurve.documentData = document.threshholdData;
			foreach (ViewCurve curve in curves)
			{
				curve.backGround = spectrogram;
			}
			// Recomputes the scroll range for the new frame count and repaints both panels.
			vScroll_Scroll(null, null);
		}

		public float[] GetRootNotes()
		{
			return document.rootNotes;
		}

		public bool OverTimeDomainLeftMarker(int x)
		{
			// These delegates give the TimeDomainView the scale and offset that painting uses, so
			// its marker hit tests and sample positions match what is drawn.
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
			// Every curve maps the old span recorded by PreResize onto the new selection, in whole
			// hops. Example: leftX 8192 and rightX 16384 are hops 16..32; if the new endX is
			// 20480, those points are spread over hops 16..40.
			timeDomainView.Resize();
			foreach (ViewCurve curve in curves)
			{
				curve.ScaleSection(timeDomainView.leftX / 512, timeDomainView.rightX / 512, document.startX / 512, document.endX / 512);
			}
			DocumentChanged();
		}

		/// <summary>
		/// Shows the root note, the formants and the formant-based root note of the hop at x.
		/// </summary>
		public void Inspect(int x)
		{
			// Example: at 0.0244 pixels per sample with no scroll, x = 400 gives sample 16384,
			// which is hop 32.
			document.selectedX = (int)((x + ViewOffset) / ViewScale);
			int hop = document.selectedX / 512;
			int[] formants;
			float rootnote2;
			document.get_formants(hop, out formants);
			document.get_rootnote_2(formants, hop, out rootnote2);
			// get_formants returns bin indices, and each bin's frequency is read from its odd row.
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

		/// <summary>
		/// Saves the edited audio as AIFF or WAV, by the file name's extension.
		/// </summary>
		public bool SaveAudio(string filename)
		{
			bool saved;
			try
			{
				// The output format comes from the name's extension, not from the dialog's filter.
				// Save's own false result and a NotSupportedException both count as a failed save;
				// any other exception reaches the caller.
				saved = document.Save(new AudioDataFactory().NewAudioData(DetermineFileAudioType(filename), filename));
			}
			catch (NotSupportedException)
			{
				saved = false;
			}
			if (!saved)
			{
				Tell(filename + " can't be saved.");
			}
			return saved;
		}

		/// <summary>
		/// The work file: frames, the document's work, then each curve.
		/// </summary>
		public bool SaveWork(string filename)
		{
			try
			{
				// Layout: the frame count, then the document's work, then each curve in the order
				// of curves. LoadWork reads these back in the same order.
				using (BinaryWriter w = new BinaryWriter(File.Create(filename)))
				{
					w.Write(document.frames);
					document.SaveWork(w);
					foreach (ViewCurve curve in curves)
					{
						curve.Save(w);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Tell(filename + " can't be saved: " + e.Message);
				return false;
			}
		}

		public bool LoadWork(string filename)
		{
			// The document is read into a fresh object, so the shown document is replaced only
			// after the whole file has been read. The curves, however, are loaded into the form's
			// own instances.
			VoiceFXDocument loaded = new VoiceFXDocument();
			try
			{
				using (BinaryReader r = new BinaryReader(File.OpenRead(filename)))
				{
					loaded.frames = r.ReadInt32();
					loaded.LoadWork(r);
					foreach (ViewCurve curve in curves)
					{
						curve.Load(r);
						// Clears the range selection once the curve's points have been loaded.
						curve.rangeEditing = null;
					}
				}
			}
			catch (Exception e)
			{
				Tell(filename + " can't be loaded: " + e.Message);
				return false;
			}
			ShowDocument(loaded, filename);
			return true;
		}

		private void menuItemSaveAudio_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "AIFF (*.aif;*.aiff)|*.aif;*.aiff|WAV (*.wav)|*.wav";
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				SaveAudio(dialog.FileName);
			}
		}

		private void menuItemSaveWork_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "Spectral work (*.spw)|*.spw";
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				SaveWork(dialog.FileName);
			}
		}

		private void menuItemLoadWork_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Spectral work (*.spw)|*.spw";
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				LoadWork(dialog.FileName);
			}
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		// The edits act on the selection; the curves follow in hops.
		private void menuItemCut_Click(object sender, System.EventArgs e)
		{
			// The hop bounds are taken before CutRange. Example: with selection 8192..16384 (hops
			// 16..32) and points at 8, 24 and 40, the point at 24 is removed and the one at 40
			// moves left 16 hops to 24.
			int left = document.startX / 512, right = document.endX / 512;
			document.CutRange();
			foreach (ViewCurve curve in curves)
			{
				curve.CutSection(left, right);
			}
			DocumentChanged();
		}

		private void menuItemCopy_Click(object sender, System.EventArgs e)
		{
			document.CopyRange();
			foreach (ViewCurve curve in curves)
			{
				curve.CopySection(document.startX / 512, document.endX / 512);
			}
		}

		private void menuItemPaste_Click(object sender, System.EventArgs e)
		{
			document.PasteRange();
			foreach (ViewCurve curve in curves)
			{
				// The curve's points from the insertion hop onward move right by the copied length
				// to open a gap, and the copy is then pasted into it. Example: points 8 and 24
				// with a 16-hop copy pasted at hop 16 become 8, 16 and 40.
				curve.MoveSection(document.startX / 512, document.copylength / 512);
				curve.PasteSection(document.startX / 512);
			}
			DocumentChanged();
		}

		private void menuItemDelete_Click(object sender, System.EventArgs e)
		{
			document.DeleteRange();
			foreach (ViewCurve curve in curves)
			{
				// Delete leaves the frame count unchanged; only the points inside the selected
				// hops are cleared.
				curve.ClearSection(document.startX / 512, document.endX / 512);
			}
			DocumentChanged();
		}

		private void menuItemMorph_Click(object sender, System.EventArgs e)
		{
			// Morph acts on the document alone; the curves are left unchanged.
			document.Morph();
			DocumentChanged();
		}

		private void menuItemCurveChoice_Click(object sender, System.EventArgs e)
		{
			menuItemPitch.Checked = sender == menuItemPitch;
			menuItemDilation.Checked = sender == menuItemDilation;
			menuItemThreshold.Checked = sender == menuItemThreshold;
			// The clicked item's position among the three items selects the matching curve.
			activeCurve = curves[Array.IndexOf(new object[] { menuItemPitch, menuItemDilation, menuItemThreshold }, sender)];
			curvePanel.Invalidate();
		}

		private void menuItemQuantise_Click(object sender, System.EventArgs e)
		{
			// Only the strategy is swapped here; no render or repaint happens.
			menuItemQuantise.Checked = !menuItemQuantise.Checked;
			if (menuItemQuantise.Checked)
				pitchCurve.renderingStrategy = new MiddleBaseLogarithmicQuantised();
			else
				pitchCurve.renderingStrategy = new MiddleBaseLogarithmic();
		}

		/// <summary>
		/// A press picks the nearest point or adds one, or grabs the selected range under it; a
		/// right press starts selecting a range.
		/// </summary>
		internal void curvePanel_MouseDown(object sender, MouseEventArgs e)
		{
			if (document == null)
				return;
			// A right press only records where the range selection starts; the range is made on
			// release.
			if (e.Button == MouseButtons.Right)
			{
				rangeStart = e.X;
				return;
			}
			// A press over the active curve's selected range grabs the whole range. Otherwise the
			// point under the pointer is picked, or a new one is added, and becomes the one being
			// edited.
			draggedRange = activeCurve.GetRange(e.X, HopScale, ViewOffset);
			if (draggedRange == null)
				activeCurve.pointEditing = activeCurve.GetOrAddPoint(e.X, e.Y, HopScale, ViewOffset, 1, 0);
			curvePanel.Invalidate();
		}

		internal void curvePanel_MouseMove(object sender, MouseEventArgs e)
		{
			if (document == null || e.Button != MouseButtons.Left)
				return;
			// Only left drags edit. A grabbed range moves as a whole; otherwise the edited point
			// moves to the pointer, its x converted from pixels to hops.
			if (draggedRange != null)
				activeCurve.DragRange(e.X, e.Y, HopScale, ViewOffset, 1, 0, draggedRange);
			else
				activeCurve.MovePoint((e.X + ViewOffset) * HopScale, e.Y);
			curvePanel.Invalidate();
		}

		/// <summary>
		/// The release renders the curve into the document's per-hop data; a right release
		/// selects the points between it and the right press.
		/// </summary>
		internal void curvePanel_MouseUp(object sender, MouseEventArgs e)
		{
			if (document == null)
				return;
			if (e.Button == MouseButtons.Right)
			{
				// Min and Max let the selection be dragged in either direction.
				activeCurve.rangeEditing = activeCurve.AddRange(Math.Min(rangeStart, e.X), Math.Max(rangeStart, e.X), HopScale, ViewOffset);
			}
			else
			{
				// The final move is applied at the release position, so a press and release with
				// no move in between still places the point there. The curve is then rendered with
				// half the panel height as its scale.
				curvePanel_MouseMove(sender, e);
				draggedRange = null;
				activeCurve.Render(curvePanel.Height / 2f, this);
			}
			curvePanel.Invalidate();
		}

		/// <summary>
		/// The Delete key removes the selected range of points.
		/// </summary>
		internal void Form1_KeyDown(object sender, KeyEventArgs e)
		{
			// Without a document the key is ignored.
			if (e.KeyCode == Keys.Delete && document != null)
			{
				activeCurve.DeleteRangeEditing();
				activeCurve.Render(curvePanel.Height / 2f, this);
				curvePanel.Invalidate();
			}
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
				// The range is the zoomed file width minus the view width, and never less than 1.
				// Example: 32768 frames on an 800-pixel panel give 1600 − 800 = 800 at zoom 10; at
				// zoom 0 the difference is 0, so the maximum becomes 1.
				hScroll.Maximum = Math.Max(1, (int)(document.frames * ViewScale) - timePanel.Width);
				// Sets the current value again against the new Maximum.
				hScroll.Value = hScroll.Value;
			}
			hScroll.Invalidate();
			hScroll_Scroll(null, null);
		}

		/// <summary>
		/// The pixel x, kept between the file's start and end.
		/// </summary>
		protected int WithinFile(int x)
		{
			// The upper bound is the pixel of the file's last sample at the current scale and
			// offset; pixels left of the panel are clamped to 0.
			return Math.Max(0, Math.Min(x, (int)(document.frames * ViewScale - ViewOffset)));
		}

		/// <summary>
		/// Hands the pointer on to the waveform view's mouse state, kept within the file.
		/// </summary>
		internal void timePanel_MouseDown(object sender, MouseEventArgs e)
		{
			if (document == null)
				return;
			int x = WithinFile(e.X);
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
			timeDomainView.MouseMove(this, WithinFile(e.X), e.Y);
			timePanel.Invalidate();
		}

		internal void timePanel_MouseUp(object sender, MouseEventArgs e)
		{
			if (document == null)
				return;
			int x = WithinFile(e.X);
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
			// The selection's samples converted to panel pixels; the grey band is filled before
			// the waveform is drawn over it.
			int left = (int)(document.startX * ViewScale - ViewOffset);
			int right = (int)(document.endX * ViewScale - ViewOffset);
			g.FillRectangle(Brushes.DimGray, left, 0, right - left, timePanel.Height);
			for (int x = 0; x < timePanel.Width; x++)
			{
				float min = 0, max = 0;
				// Each column spans the samples from the first one at x through the first one at x
				// + 1, stopping at the file's end. min and max start at 0, so every column's line
				// reaches the middle, and a sample of ±1 reaches the panel's edge.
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
			// Pixels per hop. The spectrogram, one column per hop, is stretched to that width per
			// hop and shifted by the same pixel offset as the waveform.
			float hopWidth = 512 * ViewScale;
			e.Graphics.DrawImage(activeCurve.backGround, -ViewOffset, 0, activeCurve.backGround.Width * hopWidth, curvePanel.Height);
			activeCurve.Display(e.Graphics, hopWidth, -ViewOffset, 1, 0);
		}
	}
}
