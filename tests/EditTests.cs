/*
 * Exercises the edit menu, the curve panel's mouse handlers and audio and work saving through the
 * same entry points the window uses, on a 32768-sample tone opened by EditorTests.Opened. The
 * tests check frame counts, the hops of the pitch curve's points and the values the curves render
 * into the document. Points are read back by saving a curve to memory, and the mouse is driven
 * with a press and a release only.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AudioReader;
using Xunit;

namespace Spectral.Tests
{
	public class EditTests
	{
		/// <summary>
		/// Relies on Save writing a count followed by two ints per point. The x is kept and the
		/// second int is read and discarded by the loop's increment.
		/// </summary>
		static int[] PointXs(ViewCurve curve)
		{
			MemoryStream saved = new MemoryStream();
			curve.Save(new BinaryWriter(saved));
			BinaryReader r = new BinaryReader(new MemoryStream(saved.ToArray()));
			int[] xs = new int[r.ReadInt32()];
			for (int i = 0; i < xs.Length; i++, r.ReadInt32())
				xs[i] = r.ReadInt32();
			return xs;
		}

		/// <summary>
		/// No move event is sent; the release handler applies the final position itself.
		/// </summary>
		static void Draw(TestForm form, MouseButtons button, int x, int y, int toX, int toY)
		{
			form.curvePanel_MouseDown(form.curvePanel, new MouseEventArgs(button, 1, x, y, 0));
			form.curvePanel_MouseUp(form.curvePanel, new MouseEventArgs(button, 1, toX, toY, 0));
		}

		/// <summary>
		/// The selection is set directly in samples. With 512-sample hops, 8192..16384 spans hops
		/// 16..32, so the point at hop 24 lies inside it and the points at 8 and 40 lie outside.
		/// </summary>
		static TestForm Selected(int startX, int endX)
		{
			TestForm form = EditorTests.Opened();
			form.document.startX = startX;
			form.document.endX = endX;
			foreach (int hop in new[] { 8, 24, 40 })
				form.pitchCurve.AddPoint(hop, 100);
			return form;
		}

		[Fact]
		public void CutThenPasteMoveAudioAndCurves()
		{
			TestForm form = Selected(8192, 16384);
			form.menuItemCut.PerformClick();
			// 32768 − 8192 = 24576 frames after the cut, and 32768 again after the paste.
			Assert.Equal(24576, form.document.frames);
			Assert.Equal(new[] { 8, 24 }, PointXs(form.pitchCurve));
			form.menuItemPaste.PerformClick();
			Assert.Equal(32768, form.document.frames);
			Assert.Equal(new[] { 8, 16, 40 }, PointXs(form.pitchCurve));
			// The pasted hops come back with an unshifted pitch of 1.
			for (int hop = 16; hop < 32; hop++)
				Assert.Equal(1f, form.document.pitchShifts[hop]);
			float scale = form.curvePanel.Height / 2f;
			// X converts at zoom 0 with no scroll. A point at hop 16 and y = 100 is expected to
			// render as 2 raised to (scale − 100) / scale.
			Draw(form, MouseButtons.Left, form.X(16 * 512), 100, form.X(16 * 512), 100);
			Assert.Equal(Math.Pow(2, (scale - 100) / scale), form.document.pitchShifts[20], 3);
		}

		[Fact]
		public void CopyDeleteAndMorph()
		{
			TestForm form = Selected(8192, 16384);
			float[] before = (float[])form.document.aiffData.Clone();
			form.menuItemCopy.PerformClick();
			// The copy holds the 8192 selected samples.
			Assert.Equal(8192, form.document.copylength);
			form.menuItemDelete.PerformClick();
			Assert.Equal(32768, form.document.frames);
			Assert.Equal(new[] { 8, 40 }, PointXs(form.pitchCurve));
			// Delete silences the selected samples without shortening the file.
			for (int i = 8192; i < 16384; i++)
				Assert.Equal(0f, form.document.aiffData[i]);
			form.document.aiffData = (float[])before.Clone();
			form.document.startX = 4096;
			form.menuItemMorph.PerformClick();
			// Row 40 is bin 20's magnitude. With the selection at 4096..16384 (hops 8..32), hop
			// 20, the midpoint, is expected to hold the average of the two end hops.
			Assert.Equal((form.document.spectralData[40, 8] + form.document.spectralData[40, 32]) / 2, form.document.spectralData[40, 20], 4);
			// Sample 12000 lies inside the morphed span and 20000 outside it.
			Assert.NotEqual(before[12000], form.document.aiffData[12000]);
			Assert.Equal(before[20000], form.document.aiffData[20000]);
		}

		[Fact]
		public void EachCurveRendersAsItsStrategySays()
		{
			TestForm form = EditorTests.Opened();
			float scale = form.curvePanel.Height / 2f;
			Draw(form, MouseButtons.Left, 100, 0, 100, 0);
			Draw(form, MouseButtons.Left, 500, 0, 500, 0);
			// Two points at the top edge render a pitch shift of 2 between them.
			Assert.Equal(2f, form.document.pitchShifts[20], 3);

			form.menuItemDilation.PerformClick();
			Draw(form, MouseButtons.Left, 100, 0, 100, 0);
			Draw(form, MouseButtons.Left, 500, 0, 500, 0);
			Assert.Equal(1 / Math.Sqrt(2), form.document.dilations[20], 3);

			form.menuItemThreshold.PerformClick();
			// A point halfway between the top and the middle is expected to render as a threshold
			// of y / scale.
			int y = (int)(scale / 2);
			Draw(form, MouseButtons.Left, 100, y, 100, y);
			Draw(form, MouseButtons.Left, 500, y, 500, y);
			Assert.Equal(y / scale, form.document.threshholds[20], 3);

			form.menuItemPitch.PerformClick();
			form.menuItemQuantise.PerformClick();
			// This y asks for a shift of 1.5. With quantising on, the shifted note must land on a
			// whole number of semitones from 440 Hz and stay near 1.5.
			y = (int)(scale - Math.Log(1.5, 2) * scale);
			Draw(form, MouseButtons.Left, 200, 0, 200, y);
			Draw(form, MouseButtons.Left, 400, 0, 400, y);
			float note = form.document.pitchShifts[24] * form.document.rootNotes[24];
			double semitones = 12 * Math.Log(note / 440, 2);
			Assert.Equal(Math.Round(semitones), semitones, 3);
			Assert.InRange(form.document.pitchShifts[24], 1.45f, 1.55f);
		}

		[Fact]
		public void RangeOfPointsIsSelectedDraggedAndDeleted()
		{
			TestForm form = EditorTests.Opened();
			int middle = form.curvePanel.Height / 2;
			foreach (int x in new[] { 100, 300, 500 })
				Draw(form, MouseButtons.Left, x, middle, x, middle);
			// The right drag from 250 to 550 selects the points at 300 and 500. Dragging the range
			// at 400 up to the top then moves both points, so hop 30, which lies between them,
			// reaches 2, while the point near hop 8 stays at 1.
			Draw(form, MouseButtons.Right, 250, 0, 550, 0);
			Assert.Equal(2, form.pitchCurve.rangeEditing.Points.Count);
			Draw(form, MouseButtons.Left, 400, middle, 400, 0);
			Assert.Equal(2f, form.document.pitchShifts[30], 3);
			Assert.Equal(1f, form.document.pitchShifts[8], 3);
			form.Form1_KeyDown(form, new KeyEventArgs(Keys.Delete));
			Assert.Single(PointXs(form.pitchCurve));
		}

		[Fact]
		public void SavedAudioReadsBackWithItsPitch()
		{
			TestForm form = EditorTests.Opened();
			string path = Path.Combine(Path.GetTempPath(), "spectral-" + Guid.NewGuid() + ".aiff");
			Assert.True(form.SaveAudio(path));
			AudioData audio = new AudioDataFactory().NewAudioData(AudioType.AIFF, path);
			float[] samples = new float[audio.GetLength()];
			audio.Read(samples, samples.Length, 0);
			Assert.Equal(form.document.frames, samples.Length);
			float[,] spectra;
			// The opened tone's loudest partial is 220 Hz.
			Assert.Equal(220f, FFTTests.LoudestFrequency(samples, out spectra), 0);

			// Points at both edges at the top of the panel double the pitch everywhere, so the
			// saved WAV peaks at 440 Hz.
			Draw(form, MouseButtons.Left, 0, 0, 0, 0);
			Draw(form, MouseButtons.Left, form.curvePanel.Width, 0, form.curvePanel.Width, 0);
			path = Path.ChangeExtension(path, ".wav");
			Assert.True(form.SaveAudio(path));
			audio = new AudioDataFactory().NewAudioData(AudioType.WAV, path);
			audio.Read(samples, samples.Length, 0);
			Assert.Equal(440f, FFTTests.LoudestFrequency(samples, out spectra), 0);
		}

		[Fact]
		public void FailedSaveIsToldAndKeepsTheSelection()
		{
			TestForm form = Selected(8192, 16384);
			// The directory does not exist, so the save fails, and the message must be reported
			// without touching the selection.
			Assert.False(form.SaveAudio("/nonexistent/spectral.wav"));
			Assert.Contains("can't be saved", form.Told);
			Assert.Equal(8192, form.document.startX);
			Assert.Equal(16384, form.document.endX);
		}

		[Fact]
		public void WorkFileLoadsTheSameDocumentAndCurves()
		{
			TestForm form = EditorTests.Opened();
			Draw(form, MouseButtons.Left, 100, 0, 100, 0);
			Draw(form, MouseButtons.Left, 500, 0, 500, 0);
			string path = Path.Combine(Path.GetTempPath(), "spectral-" + Guid.NewGuid() + ".spw");
			Assert.True(form.SaveWork(path));
			// A fresh form with no document loads the work file, so everything compared comes from
			// the file alone.
			TestForm loaded = new TestForm();
			Assert.True(loaded.LoadWork(path));
			Assert.Equal(form.document.frames, loaded.document.frames);
			Assert.Equal(form.document.aiffData, loaded.document.aiffData);
			Assert.Equal(form.document.pitchShifts.Length, loaded.document.pitchShifts.Length);
			Assert.Equal(form.document.pitchShifts[20], loaded.document.pitchShifts[20]);
			Assert.Equal(form.document.spectralData[40, 20], loaded.document.spectralData[40, 20]);
			Assert.Equal(PointXs(form.pitchCurve), PointXs(loaded.pitchCurve));
		}
	}
}
