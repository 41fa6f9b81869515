/*
 * Holds one audio file's samples together with a grid of spectral frames, one column per
 * 512-sample hop, plus per-hop effect curves, and keeps them aligned so hop j starts at sample
 * j*512. The constructor reads and normalises the samples, runs the pitch shifter at factor 1 to
 * fill the grid, finds the peak magnitude and estimates a root note per hop. The length-changing
 * edits (cut, paste, rescale) rebuild the sample array and every per-hop array together from
 * frames. The clipboard fields and copylength are filled by CopyRange or Rescale and read by
 * PasteRange or InsertSection. BuildAudio, Save and Morph re-synthesise samples for startX..endX,
 * and SaveWork and LoadWork stream the arrays in one fixed order.
 */
using System;
using System.Drawing;
using System.IO;
using AudioReader;
using FFT;

namespace Spectral
{
	/// <summary>
	/// Contains all of the spectral and other associated data for the current working document
	/// </summary>
	public partial class VoiceFXDocument
	{
		/// <summary>
		/// Rows come in pairs per bin: row 2w holds bin w's magnitude and row 2w+1 its frequency
		/// estimate, for 1024 bins; columns are hops.
		/// </summary>
		public float[,] spectralData;
		/// <summary>
		/// One root-note estimate per hop from get_rootnote; shiftedNotes starts as a copy of it.
		/// </summary>
		public float[] rootNotes;
		public float[] shiftedNotes;
		/// <summary>
		/// Per-hop pitch factor, where 1.0 leaves a hop unchanged.
		/// </summary>
		public float[] pitchShifts;
		public float[] dilations;
		public float[] threshholds;
		/// <summary>
		/// Sample count held in the clipboard arrays below; zero makes PasteRange do nothing.
		/// </summary>
		public int copylength;
		public float[] rootNotesc;
		public float[,] spectralDatac;
		public float[] aiffDatac;
		public float[] aiffData;
		public int selectedX = 0;
		/// <summary>
		/// Largest magnitude over the file, the reference level for the dB values in get_formants.
		/// </summary>
		public float totalMaxv = 0.0f;
		/// <summary>
		/// Sample count; every per-hop array is sized frames/512 + 1.
		/// </summary>
		public int frames = 0;
		/// <summary>
		/// Selection bounds in samples; hop indices come from dividing them by 512.
		/// </summary>
		public int startX = 0;
		public int endX = 0;

		public VoiceFXDocument()
		{
		}

		public VoiceFXDocument(string Filename)
		{
			AudioDataFactory audioDataFactory = new AudioDataFactory();
			AudioData audioData = audioDataFactory.NewAudioData(Form1.DetermineFileAudioType(Filename), Filename);
			int numFrames = audioData.GetLength();
			// Example: 100000 samples give 100000/512 + 1 = 196 hop slots, the last one covering
			// the partial hop.
			frames = numFrames;
			if(numFrames > 0)
			{
				// The initial selection spans all but two samples at each end.
				endX = frames - 2;
				startX = 2;
				aiffData = new float[numFrames];
				audioData.Read(aiffData, numFrames, 0);

				// Normalising first makes the analysed magnitudes relative to a peak sample of 1.
				SimpleNormalise();
				spectralData = new float[2050, (numFrames / 512) + 1];
				pitchShifts = new float[(numFrames / 512) + 1];
				rootNotes = new float[(numFrames / 512) + 1];
				shiftedNotes = new float[(numFrames / 512) + 1];
				threshholds = new float[(numFrames / 512) + 1];
				dilations = new float[(numFrames / 512) + 1];
				for (int i = 0; i < pitchShifts.Length; i++)
				{
					pitchShifts[i] = 1.0f;
				}
				float[] tempOut = new float[numFrames];
				myFFT fft = new myFFT();
				// Frame size 2048 with 4-fold overlap steps 2048/4 = 512 samples, which is why
				// every hop index in this class divides by 512.
				fft.smbPitchShift(1.0f, numFrames, 2048, 4, 44100.0f, aiffData, tempOut, spectralData);
				//initial max calculation
				float freqPerBin5 = 44100.0f / 8192.0f;
				// Runs only for a file with samples; only bins whose frequency is at least one
				// 44100/8192 step (about 5.38 Hz) feed the global peak used for dB scaling.
				for (int i = 0; i < frames / 512; i++)
				{
					for (int w = 0; w < 1024; w++)
					{
						float f = spectralData[w * 2 + 1, i];

						int freqIndex = (int)(f / freqPerBin5);
						if (freqIndex > 0)
						{
							float v = spectralData[w * 2, i];
							if (v > totalMaxv)
							{
								totalMaxv = v;
							}
						}
					}
				}
				// Every hop slot, including the partial last one, gets a root note.
				for (int i = 0; i < rootNotes.Length; i++)
				{
					float rootnote;
					get_rootnote(i, out rootnote);
					rootNotes[i] = rootnote;
					shiftedNotes[i] = rootnote;
				}
			}
		}

		/// <summary>
		/// Scales aiffData so that its loudest sample is 1 in size; silence stays silence.
		/// </summary>
		public void SimpleNormalise()
		{
			float peak = 0.0f;
			for (int i = 0; i < aiffData.Length; i++)
			{
				peak = Math.Max(peak, Math.Abs(aiffData[i]));
			}
			if (peak > 0)
			{
				for (int i = 0; i < aiffData.Length; i++)
				{
					// Example: a peak of 0.5 doubles every sample, so that sample becomes 1.0.
					aiffData[i] /= peak;
				}
			}
		}

		/// <summary>
		/// Each get wraps the current pitchShifts array in a new EffectRawData; the other two
		/// properties do the same for their arrays.
		/// </summary>
		public EffectRawData pitchShiftData
		{
			get
			{
				return new EffectRawData(pitchShifts);
			}
		}

		public EffectRawData dilationData
		{
			get
			{
				return new EffectRawData(dilations);
			}
		}

		public EffectRawData threshholdData
		{
			get
			{
				return new EffectRawData(threshholds);
			}
		}

		/// <summary>
		/// For hop xPos, slides a window from bin-12 to bin+11 across the 1024 bins and takes the
		/// loudest bin in each window. A bin is recorded when it differs from the previous pick, so
		/// runs of the same peak collapse to one entry. The result starts with 0 and is trimmed to
		/// the entries found.
		/// </summary>
		public void get_formants(int xPos, out int[] formant)
		{
			int fIndex = 0;
			formant = new int[1024];
			int formantpreviousbin = 0;
			//formants p291 dutilleux
			formant[fIndex++] = 0;
			for (int bin = 0; bin < 1024; bin++)
			{
				// The value compared is log10 of the power ratio to totalMaxv; only its order
				// matters here. A silent bin gives negative infinity, never beats -1000, and
				// leaves the previous pick in place.
				float range = -1000; // db
				int maxF = formantpreviousbin;
				for (int f = (bin - 12); f < (bin + 12); f++)
				{
					if (f >= 0 && f < 1024)
					{
						float db = (float)Math.Log10((spectralData[f * 2, xPos] * spectralData[f * 2, xPos]) / (totalMaxv * totalMaxv));
						if (db > range)
						{
							range = db;
							maxF = f;
						}
					}
				}
				// Only consecutive repeats are dropped; a bin can appear again after a different
				// one.
				if (maxF != formantpreviousbin)
				{
					formant[fIndex++] = maxF;
					formantpreviousbin = maxF;
				}
			}
			int[] f2 = new int[fIndex];
			Array.Copy(formant, 0, f2, 0, fIndex);
			formant = f2;
		}

		/// <summary>
		/// Remainder-based GCD that stops once the remainder's size falls to 5 or below, so
		/// near-harmonic frequencies still give a common base; for example 440 and 660 give 220.
		/// </summary>
		protected float gcd(float a, float b)
		{ /* EUCLID'S ALGORITHM p274 DUTILLEUX */
			double remainder;
			// IEEERemainder rounds the quotient to the nearest integer, so remainders can be
			// negative.
			double r1 = Math.IEEERemainder(a, b);
			double r2 = Math.IEEERemainder(b, r1);
			while ((int)Math.Abs(r2) > 5)
			{
				remainder = r2;
				r2 = Math.IEEERemainder(r1, r2);
				r1 = remainder;
			}
			// The sign can be negative: 440 and 660 give -220, because 440 - 660*1 = -220 and 660
			// divides by -220 exactly. Callers therefore take the absolute value.
			return (float)r1;
		}

		/// <summary>
		/// Takes the 15 entries at the front of the bins sorted with YPointComparer and reversed (X
		/// is frequency, Y magnitude). It sorts them with PointComparer, keeps spaced peaks, and
		/// averages |gcd| of the first kept peak with each other kept peak.
		/// </summary>
		public void get_rootnote(int xPos, out float rootnote)
		{
			//root note detection uses 4 tally's
			int ntops = 15;
			PointF[] topN = new PointF[ntops];
			PointF[] xTop = new PointF[1024];
			for (int w = 0; w < 1024; w++)
			{
				xTop[w].X = spectralData[w * 2 + 1, xPos];//pitch
				xTop[w].Y = spectralData[w * 2, xPos];//norm
			}
			Array.Sort(xTop, new YPointComparer());
			Array.Reverse(xTop);
			for (int k = 0; k < ntops; k++)
			{
				topN[k] = xTop[k];
			}

			// calc gcd of all notes....
			Array.Sort(topN, new FFT.PointComparer());
			float v = 80.0f;
			System.Collections.ArrayList arrx = new System.Collections.ArrayList();
			arrx.Add(topN[0]);
			// Compares neighbours k and k+1 from k=0, adding each peak more than v above the last.
			for (int k = 0; k < ntops - 1; k++)
			{
				PointF dx = topN[k + 1];
				PointF dc = topN[k];
				if (dx.X - dc.X > v)
				{
					arrx.Add(topN[k + 1]);
				}
			}

			// Example: kept peaks 220, 440 and 660 give gcd 220 with both 440 and 660, so the
			// average is 220.
			float r = 0;
			for (int j = 1; j < arrx.Count; j++)
			{
				r = r + Math.Abs(gcd(((PointF)arrx[0]).X, ((PointF)arrx[j]).X));
			}
			// With only one kept peak there is nothing to compare, and the result is 0.
			if (arrx.Count > 1)
			{
				r = r / (arrx.Count - 1);
			}
			else
			{
				r = 0;
			}
			rootnote = r;
		}

		/// <summary>
		/// formant2 needs at least one entry. The tally holds the frequency gaps between
		/// consecutive formant bins. The result is the gap that the most other gaps match within
		/// plus or minus 1% of it, and the earliest gap wins ties. Example: gaps 200, 201 and 400;
		/// 200 matches 201 (198 to 202), 201 only ties, and 400 matches none, so 200 is returned.
		/// If no gap matches another, the result is 0.
		/// </summary>
		public void get_rootnote_2(int[] formant2, int xPos, out float rootnote)
		{
			float[] tally = new float[formant2.Length - 1];
			for (int j = 1; j < formant2.Length; j++)
			{
				int d1 = formant2[j];
				int d2 = formant2[j - 1];
				float pitch1 = spectralData[d1 * 2 + 1, xPos];
				float pitch2 = spectralData[d2 * 2 + 1, xPos];
				tally[j - 1] = Math.Abs(pitch2 - pitch1);
			}
			float anote = 0.0f;
			float atally = 0.0f;
			for (int i = 0; i < tally.Length; i++)
			{
				float thenote = tally[i];
				float rr = (thenote * 1.0f) / 100.0f;
				int found = 0;
				for (int k = 0; k < tally.Length; k++)
				{
					if (i != k)
					{
						float fthenote = tally[k];
						if (fthenote >= thenote - rr && fthenote <= thenote + rr)
						{
							found++;
						}
					}
				}
				if (found > atally)
				{
					anote = thenote;
					atally = found;
				}
			}
			rootnote = anote;
		}

		/// <summary>
		/// Widens the range to the whole file so BuildAudio renders every sample, then puts the
		/// selection back, whether or not the save succeeds.
		/// </summary>
		public bool Save(AudioData audioData)
		{
			int oldEndX = endX;
			int oldStartX = startX;
			try
			{
				startX = 0;
				endX = frames;
				// outdata is null only when frames is 0; then nothing is written, yet true is
				// still returned.
				float[] outdata = BuildAudio();
				if (outdata != null)
				{
					audioData.WriteHeader();
					audioData.Write(outdata, frames);
				}
			}
			catch
			{
				// Any exception during rendering or writing turns into false; the finally block
				// still restores the selection.
				return false;
			}
			finally
			{
				startX = oldStartX; endX = oldEndX;
			}
			return true;
		}
		/// <summary>
		/// Renders samples startX to endX-1 through smbThresholdEffect, starting at hop startX/512
		/// and applying the per-hop threshold, dilation and pitch curves. Returns null when the
		/// document has no samples.
		/// </summary>
		public float[] BuildAudio()
		{
			float[] outdata = null;
			if (frames > 0)
			{
				myFFT fft = new myFFT();
				outdata = new float[endX - startX];
				fft.smbThresholdEffect(threshholds,
					dilations,
					pitchShifts,
					startX / 512,
					endX - startX,
					2048,
					4,
					44100.0f, outdata, spectralData);
			}
			return outdata;
		}

		/// <summary>
		/// Blends each spectral row linearly from hop startX/512 to hop endX/512. It then
		/// re-synthesises the selection over aiffData and re-estimates the root notes of those
		/// hops. Needs right &gt; left. Example: hops 10 and 14 with values 0 and 8 give a step of
		/// 2, so hops 10 to 13 become 0, 2, 4 and 6, and hop 14 keeps 8.
		/// </summary>
		public void Morph()
		{
			float[] deltai = new float[2050];
			int left = startX / 512;
			int right = endX / 512;
			int diff = right - left;
			for (int i = 0; i < 2050; i++)
			{
				deltai[i] = (spectralData[i, right] - spectralData[i, left]) / diff;
			}
			for (int j = left; j < right; j++)
			{
				for (int i = 0; i < 2050; i++)
				{
					spectralData[i, j] = spectralData[i, left] + ((j - left) * deltai[i]);
				}
			}
			float[] outdata = new float[endX - startX];
			float[] morphs = new float[(endX - startX) / 512];
			float[] deltas = new float[(endX - startX) / 512];
			float[] deltad = new float[(endX - startX) / 512];
			for (int j = 0; j < (endX - startX) / 512; j++)
			{
				morphs[j] = 0.0f;
				deltas[j] = 1.0f;
				deltad[j] = 1.0f;
			}
			myFFT fft = new myFFT();

			fft.smbThresholdEffect(threshholds,
				dilations,
				pitchShifts,
				startX / 512,
				endX - startX,
				2048,
				4,
				44100.0f,
				outdata,
				spectralData);
			// Writes the rendered samples over the selection in place; the length does not change.
			for (int i = 0; i < endX - startX; i++)
			{
				aiffData[i + startX] = outdata[i];
			}
			// Root notes are recomputed only for the blended hops.
			for (int j = startX / 512; j < endX / 512; j++)
			{
				float rootnote;
				get_rootnote(j, out rootnote);
				rootNotes[j] = rootnote;
			}
		}
		/* delete range */
		public void DeleteRange()
		{
			// Silences the selection without changing the length. Only whole hops counted from
			// startX/512 are cleared; for example, startX 1024 and endX 2600 give 1576/512 = 3
			// hops, so hops 2 to 4 are cleared.
			for (int j = 0; j < (endX - startX) / 512; j++)
			{
				rootNotes[j + startX / 512] = 0;
				for (int i = 0; i < 2048; i++)
				{
					spectralData[i, j + startX / 512] = 0;
				}
			}
			for (int i = startX; i < endX; i++)
			{
				aiffData[i] = -0.0f;
			}
		}
		/// <summary>
		/// Removes length samples from deleteX, and length/512 hops (rounded down) from hop
		/// deleteX/512. Example: frames 10240, deleteX 1024 and length 2048 give frames 8192 and 17
		/// hop slots; hops 0 and 1 are kept, and hops 2 to 15 take old hops 6 to 19.
		/// </summary>
		protected void DeleteSection(int deleteX, int length)
		{
			// frames is reduced first because every new array size below depends on it.
			frames -= length;
			float[,] sd = new float[2050, (frames / 512) + 1];
			float[] rn = new float[(frames / 512) + 1];
			float[] sh = new float[(frames / 512) + 1];
			float[] ps = new float[(frames / 512) + 1];
			float[] dl = new float[(frames / 512) + 1];
			float[] th = new float[(frames / 512) + 1];
			for (int j = 0; j < deleteX / 512; j++)
			{
				sh[j] = shiftedNotes[j];
				ps[j] = pitchShifts[j];
				dl[j] = dilations[j];
				th[j] = threshholds[j];
				rn[j] = rootNotes[j];
				for (int i = 0; i < 2050; i++)
				{
					sd[i, j] = spectralData[i, j];
				}
			}
			for (int j = deleteX / 512; j < frames / 512; j++)
			{
				sh[j] = shiftedNotes[j + length / 512];
				ps[j] = pitchShifts[j + length / 512];
				dl[j] = dilations[j + length / 512];
				th[j] = threshholds[j + length / 512];
				rn[j] = rootNotes[j + length / 512];
				for (int i = 0; i < 2050; i++)
				{
					sd[i, j] = spectralData[i, j + length / 512];
				}
			}
			spectralData = sd;
			rootNotes = rn;
			shiftedNotes = sh;
			pitchShifts = ps;
			dilations = dl;
			threshholds = th;
			float[] aiffDatab = new float[frames];
			for (int j = 0; j < deleteX; j++)
			{
				aiffDatab[j] = aiffData[j];
			}
			for (int j = deleteX; j < frames; j++)
			{
				aiffDatab[j] = aiffData[j + length];
			}
			aiffData = aiffDatab;
		}
		/// <summary>
		/// Opens a gap of length samples at insertX and fills it from the copy buffers, so
		/// CopyRange or Rescale must have filled them first. In the gap the pitch factor is 1.0 and
		/// the other effect arrays stay zero.
		/// </summary>
		protected void InsertSection(int insertX, int length)
		{
			if (length == 0)
			{
				return;
			}
			frames += length;
			float[,] sd = new float[2050, (frames / 512) + 1];
			float[] rn = new float[(frames / 512) + 1];
			float[] sh = new float[(frames / 512) + 1];
			float[] ps = new float[(frames / 512) + 1];
			float[] dl = new float[(frames / 512) + 1];
			float[] th = new float[(frames / 512) + 1];
			for (int j = 0; j < insertX / 512; j++)
			{
				sh[j] = shiftedNotes[j];
				ps[j] = pitchShifts[j];
				dl[j] = dilations[j];
				th[j] = threshholds[j];
				rn[j] = rootNotes[j];
				for (int i = 0; i < 2048; i++)
				{
					sd[i, j] = spectralData[i, j];
				}
			}
			// Hops after the gap start at (insertX+length)/512 and read old hop j - length/512.
			// Example: insertX 1024 and length 1536 put old hop 2 at hop 5.
			for (int j = (insertX + length) / 512; j < frames / 512; j++)
			{
				sh[j] = shiftedNotes[j - length / 512];
				ps[j] = pitchShifts[j - length / 512];
				dl[j] = dilations[j - length / 512];
				th[j] = threshholds[j - length / 512];
				rn[j] = rootNotes[j - length / 512];
				for (int i = 0; i < 2048; i++)
				{
					sd[i, j] = spectralData[i, j - length / 512];
				}
			}

			for (int j = 0; j < length / 512; j++)
			{
				ps[j + insertX / 512] = 1.0f;
				rn[j + insertX / 512] = rootNotesc[j];
				for (int i = 0; i < 2048; i++)
				{
					sd[i, j + insertX / 512] = spectralDatac[i, j];
				}
			}
			spectralData = sd;
			rootNotes = rn;
			shiftedNotes = sh;
			pitchShifts = ps;
			dilations = dl;
			threshholds = th;
			float[] aiffDatab = new float[frames];
			for (int j = 0; j < insertX; j++)
			{
				aiffDatab[j] = aiffData[j];
			}
			for (int j = insertX + length; j < frames; j++)
			{
				aiffDatab[j] = aiffData[j - length];
			}
			// aiffDatac must hold at least length samples.
			for (int j = 0; j < length; j++)
			{
				aiffDatab[j + insertX] = aiffDatac[j];
			}
			aiffData = aiffDatab;
		}
		/* paste range; the pasted hops get the pitch factor 1.0 */
		public void PasteRange()
		{
			// Repeats InsertSection's steps with insertX = startX and length = copylength. The
			// selection is not removed first, so the clipboard is inserted at startX rather than
			// replacing the selection.
			if (copylength == 0) return;
			frames += copylength;
			float[,] sd = new float[2050, (frames / 512) + 1];
			float[] rn = new float[(frames / 512) + 1];
			float[] sh = new float[(frames / 512) + 1];
			float[] ps = new float[(frames / 512) + 1];
			float[] dl = new float[(frames / 512) + 1];
			float[] th = new float[(frames / 512) + 1];
			for (int j = 0; j < startX / 512; j++)
			{
				sh[j] = shiftedNotes[j];
				ps[j] = pitchShifts[j];
				dl[j] = dilations[j];
				th[j] = threshholds[j];
				rn[j] = rootNotes[j];
				for (int i = 0; i < 2048; i++)
				{
					sd[i, j] = spectralData[i, j];
				}
			}
			for (int j = (startX + copylength) / 512; j < frames / 512; j++)
			{
				sh[j] = shiftedNotes[j - copylength / 512];
				ps[j] = pitchShifts[j - copylength / 512];
				dl[j] = dilations[j - copylength / 512];
				th[j] = threshholds[j - copylength / 512];
				rn[j] = rootNotes[j - copylength / 512];
				for (int i = 0; i < 2048; i++)
				{
					sd[i, j] = spectralData[i, j - copylength / 512];
				}
			}

			for (int j = 0; j < copylength / 512; j++)
			{
				ps[j + startX / 512] = 1.0f;
				rn[j + startX / 512] = rootNotesc[j];
				for (int i = 0; i < 2048; i++)
				{
					sd[i, j + startX / 512] = spectralDatac[i, j];
				}
			}
			spectralData = sd;
			rootNotes = rn;
			shiftedNotes = sh;
			pitchShifts = ps;
			dilations = dl;
			threshholds = th;
			float[] aiffDatab = new float[frames];
			for (int j = 0; j < startX; j++)
			{
				aiffDatab[j] = aiffData[j];
			}
			for (int j = startX + copylength; j < frames; j++)
			{
				aiffDatab[j] = aiffData[j - copylength];
			}
			for (int j = 0; j < copylength; j++)
			{
				aiffDatab[j + startX] = aiffDatac[j];
			}
			aiffData = aiffDatab;
		}

		/* copy range */
		public void CopyRange()
		{
			// Example: startX 512 and endX 2100 copy 1588 samples and 1588/512 = 3 hops, hops 1 to
			// 3.
			copylength = endX - startX;
			spectralDatac = new float[2050, copylength / 512];
			rootNotesc = new float[copylength / 512];
			for (int j = 0; j < copylength / 512; j++)
			{
				rootNotesc[j] = rootNotes[j + startX / 512];
				for (int i = 0; i < 2048; i++)
				{
					spectralDatac[i, j] = spectralData[i, j + startX / 512];
				}
			}
			aiffDatac = new float[copylength];
			for (int i = 0; i < copylength; i++)
			{
				aiffDatac[i] = aiffData[i + startX];
			}
		}

		/* cut range */
		public void CutRange()
		{
			CopyRange();
			// startX and endX are left unchanged after the section is removed.
			DeleteSection(startX, endX - startX);
		}
		/// <summary>
		/// Resamples the old range oldLeft to oldRight to the current selection length by stepping
		/// through it and rounding each index down. It then replaces the old range with the result
		/// at oldLeft, which overwrites the clipboard.
		/// </summary>
		public void Rescale(int oldLeft, int oldRight)
		{
			copylength = endX - startX;
			if (copylength > 0)
			{
				// Example: an old range 1024 to 3072 and a new length 1024 give scale 2, so sample
				// i reads old sample 1024 + 2i and hop j reads old hop 2j + 2. A scale above 1
				// shrinks the range; below 1 stretches it.
				float scale = (float)(oldRight - oldLeft) / copylength;
				spectralDatac = new float[2050, copylength / 512];
				rootNotesc = new float[copylength / 512];
				for (int j = 0; j < copylength / 512; j++)
				{
					float i = j * scale + oldLeft / 512f;
					rootNotesc[j] = rootNotes[(int)i];
					for (int itt = 0; itt < 2048; itt++)
					{
						spectralDatac[itt, j] = spectralData[itt, (int)i];
					}
				}
				aiffDatac = new float[copylength];
				for (int i = 0; i < copylength; i++)
				{
					float itt = i * scale + oldLeft;
					aiffDatac[i] = aiffData[(int)itt];
				}

				// now delete old
				DeleteSection(oldLeft, oldRight - oldLeft);

				// ... and insert
				InsertSection(oldLeft, copylength);
			}
		}
		/// <summary>
		/// Writes totalMaxv, then the spectral grid row by row, then the five per-hop arrays, then
		/// the samples, as 4-byte floats. frames itself is not written. Example: 1024 frames give 1
		/// + 2050*2 + 5*2 + 1024 = 5135 floats.
		/// </summary>
		public void SaveWork(BinaryWriter w)
		{
			w.Write(totalMaxv);
			for (int i = 0; i < 2050; i++)
			{
				for (int j = 0; j < frames / 512; j++)
				{
					w.Write(spectralData[i, j]);
				}
			}
			for (int j = 0; j < frames / 512; j++)
			{
				w.Write(rootNotes[j]);
			}
			for (int j = 0; j < frames / 512; j++)
			{
				w.Write(shiftedNotes[j]);
			}
			for (int j = 0; j < frames / 512; j++)
			{
				w.Write(pitchShifts[j]);
			}
			for (int j = 0; j < frames / 512; j++)
			{
				w.Write(dilations[j]);
			}
			for (int j = 0; j < frames / 512; j++)
			{
				w.Write(threshholds[j]);
			}
			for (int j = 0; j < frames; j++)
			{
				w.Write(aiffData[j]);
			}
		}
		/// <summary>
		/// frames must already be set to the saved value before calling, since it fixes every array
		/// length here. Arrays are sized as the constructor sizes them; the partial last hop,
		/// which SaveWork leaves out, comes back zero.
		/// </summary>
		public void LoadWork(BinaryReader w)
		{
			totalMaxv = w.ReadSingle();
			spectralData = new float[2050, (frames / 512) + 1];
			rootNotes = new float[(frames / 512) + 1];
			shiftedNotes = new float[(frames / 512) + 1];
			pitchShifts = new float[(frames / 512) + 1];
			dilations = new float[(frames / 512) + 1];
			threshholds = new float[(frames / 512) + 1];
			aiffData = new float[frames];
			// The read order must mirror SaveWork exactly: grid rows, root notes, shifted notes,
			// pitch factors, dilations, thresholds, then samples.
			for (int i = 0; i < 2050; i++)
			{
				for (int j = 0; j < frames / 512; j++)
				{
					spectralData[i, j] = w.ReadSingle();
				}
			}
			for (int j = 0; j < frames / 512; j++)
			{
				rootNotes[j] = w.ReadSingle();
			}
			for (int j = 0; j < frames / 512; j++)
			{
				shiftedNotes[j] = w.ReadSingle();
			}
			for (int j = 0; j < frames / 512; j++)
			{
				pitchShifts[j] = w.ReadSingle();
			}
			for (int j = 0; j < frames / 512; j++)
			{
				dilations[j] = w.ReadSingle();
			}
			for (int j = 0; j < frames / 512; j++)
			{
				threshholds[j] = w.ReadSingle();
			}
			for (int j = 0; j < frames; j++)
			{
				aiffData[j] = w.ReadSingle();
			}
		}
	}
}
