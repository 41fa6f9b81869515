/*
 * TestForm subclasses Form1 to record messages instead of showing them, and to drive the waveform
 * panel's mouse handlers with pixel positions. ToneFile writes a four-partial tone in the format
 * named by the extension, and Opened opens that tone in a new form. The tests check opening and
 * normalisation, root-note detection, selecting by pressing, time-stretching by dragging a marker,
 * right-click inspection, and get_rootnote on a spectrum built by hand.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AudioReader;
using Xunit;

namespace Spectral.Tests
{
	/// <summary>
	/// The window as the program makes it, with messages kept instead of shown.
	/// </summary>
	public class TestForm : Form1
	{
		/// <summary>
		/// Holds the last message Tell received.
		/// </summary>
		public string Told;

		protected override void Tell(string message)
		{
			Told = message;
		}

		public void Press(MouseButtons button, params int[] moves)
		{
			// Presses at the first x, sends a move for each following x, and releases at the last
			// x, always at y = 10.
			timePanel_MouseDown(timePanel, new MouseEventArgs(button, 1, moves[0], 10, 0));
			for (int i = 1; i < moves.Length; i++)
				timePanel_MouseMove(timePanel, new MouseEventArgs(button, 0, moves[i], 10, 0));
			timePanel_MouseUp(timePanel, new MouseEventArgs(button, 1, moves[moves.Length - 1], 10, 0));
		}

		public int Sample(int x)
		{
			// Assumes zoom 0 and no scroll, where a pixel spans frames / width samples; X below is
			// the inverse.
			return (int)(x / ((float)timePanel.Width / document.frames));
		}

		public int X(int sample)
		{
			return (int)(sample * ((float)timePanel.Width / document.frames));
		}
	}

	public class EditorTests
	{
		public static string ToneFile(string extension, int length = 32768)
		{
			string path = Path.Combine(Path.GetTempPath(), "spectral-" + Guid.NewGuid() + extension);
			// Partials at 220, 440, 660 and 880 Hz. Scaling them by 0.4 lets the open test show
			// that opening normalises the peak back to 1.
			float[] tone = FFTTests.Tone(length, 220f, 440f, 660f, 880f);
			for (int i = 0; i < length; i++)
				tone[i] *= 0.4f;
			AudioData audio = new AudioDataFactory().NewAudioData(Form1.DetermineFileAudioType(path), path);
			// The header is written before the samples.
			audio.WriteHeader();
			audio.Write(tone, length);
			return path;
		}

		public static TestForm Opened(string extension = ".wav")
		{
			TestForm form = new TestForm();
			Assert.True(form.OpenFile(ToneFile(extension)));
			return form;
		}

		[Theory]
		[InlineData(".wav")]
		[InlineData(".aiff")]
		public void OpenReadsNormalisesAndFindsTheRootNote(string extension)
		{
			VoiceFXDocument document = Opened(extension).document;
			Assert.Equal(32768, document.frames);
			float peak = 0;
			foreach (float sample in document.aiffData)
				peak = Math.Max(peak, Math.Abs(sample));
			// Opening scales the samples so the largest magnitude is 1.
			Assert.Equal(1f, peak, 4);
			// The lowest partial, 220 Hz, is expected as the root note.
			Assert.InRange(document.rootNotes[32], 215f, 225f);
		}

		[Fact]
		public void FailedAndEmptyOpensAreToldAndKeepTheDocument()
		{
			TestForm form = Opened();
			VoiceFXDocument shown = form.document;
			string junk = Path.Combine(Path.GetTempPath(), "spectral-junk.wav");
			File.WriteAllText(junk, "not audio");
			Assert.False(form.OpenFile(junk));
			Assert.Contains("can't be opened", form.Told);
			// A length of 0 writes a file with no samples.
			Assert.False(form.OpenFile(ToneFile(".wav", 0)));
			Assert.Contains("holds no samples", form.Told);
			Assert.Same(shown, form.document);
		}

		[Fact]
		public void PressAndReleaseSelect()
		{
			TestForm form = Opened();
			form.Press(MouseButtons.Left, 100, 200, 300);
			Assert.InRange(form.document.startX, form.Sample(100) - 1, form.Sample(100) + 1);
			Assert.InRange(form.document.endX, form.Sample(300) - 1, form.Sample(300) + 1);
		}

		[Fact]
		public void DraggingAMarkerTimeStretchesTheSelection()
		{
			TestForm form = Opened();
			form.Press(MouseButtons.Left, 100, 300);
			int frames = form.document.frames, start = form.document.startX, end = form.document.endX;
			// A move with no button over the right marker switches the view's mouse state to the
			// resize state, and the next press drags that marker.
			form.timePanel_MouseMove(form.timePanel, new MouseEventArgs(MouseButtons.None, 0, 300, 10, 0));
			Assert.IsType<TimeMouseOverRightResizeMark>(form.timeDomainView.mouse);
			form.Press(MouseButtons.Left, 300, 400);
			Assert.IsType<TimeMouseNormal>(form.timeDomainView.mouse);
			// The frame count changes by exactly the change in the selection's length, and the
			// sample array follows it.
			Assert.Equal(frames - (end - start) + (form.document.endX - start), form.document.frames);
			Assert.Equal(form.document.frames, form.document.aiffData.Length);
			for (int hop = start / 512; hop < (start + form.document.copylength) / 512; hop++)
				Assert.Equal(1f, form.document.pitchShifts[hop]);

			frames = form.document.frames;
			start = form.document.startX;
			end = form.document.endX;
			int x = form.X(start);
			form.timePanel_MouseMove(form.timePanel, new MouseEventArgs(MouseButtons.None, 0, x, 10, 0));
			Assert.IsType<TimeMouseOverLeftResizeMark>(form.timeDomainView.mouse);
			form.Press(MouseButtons.Left, x, x - 50);
			// Dragging the left marker 50 pixels left lengthens the selection from its start, and
			// the frame count grows to match.
			Assert.Equal(frames - (end - start) + (end - form.document.startX), form.document.frames);
		}

		[Fact]
		public void RightClickInspectsTheHop()
		{
			TestForm form = Opened();
			form.Press(MouseButtons.Right, 400);
			int hop = form.document.selectedX / 512;
			// A right press and release at x = 400 inspects the hop under that pixel.
			Assert.Equal(form.Sample(400) / 512, hop);
			Assert.InRange(form.document.rootNotes[hop], 215f, 225f);
			Assert.Contains("root note " + form.document.rootNotes[hop].ToString("0.0") + " Hz; formants 0, ", form.statusBar.Text);
		}

		[Fact]
		public void RootNoteComparesTheLowestPeakWithTheNext()
		{
			VoiceFXDocument document = new VoiceFXDocument();
			// 2050 rows give 1025 bins of magnitude and frequency pairs for one hop. Bins 1..15
			// are peaks of equal height, with bin 1 at 300 Hz and the rest at 800 Hz, and the root
			// note expected from them is 100 Hz.
			document.spectralData = new float[2050, 1];
			for (int k = 1; k <= 15; k++)
			{
				document.spectralData[2 * k, 0] = 1f;
				document.spectralData[2 * k + 1, 0] = k == 1 ? 300f : 800f;
			}
			float rootnote;
			document.get_rootnote(0, out rootnote);
			Assert.Equal(100f, rootnote);
		}
	}
}
