/*
 * Tests the myFFT routines with synthetic 44100 Hz tones, reading the spectral grid that
 * smbPitchShift fills. Each grid column is one 512-sample hop of a 2048-point frame, and each bin
 * has a magnitude row and a true-frequency row. LoudestFrequency is the shared probe. The
 * threshold test feeds its grid into smbThresholdEffect, so the grid must be rebuilt from the
 * right signal before each call.
 */
using System;
using System.Drawing;
using FFT;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Spectral.Tests
{
	public class FFTTests
	{
		/// <summary>
		/// Partial f has amplitude 1/(f+1), so Tone(n, 440, 1320) mixes 440 Hz at 1 with 1320 Hz at
		/// 0.5.
		/// </summary>
		public static float[] Tone(int length, params float[] frequencies)
		{
			float[] samples = new float[length];
			for (int i = 0; i < length; i++)
				for (int f = 0; f < frequencies.Length; f++)
					samples[i] += (float)Math.Sin(2 * Math.PI * frequencies[f] * i / 44100.0) / (f + 1);
			return samples;
		}

		// Analyses samples as VoiceFXDocument does and returns the true frequency of the loudest bin in a middle hop.
		public static float LoudestFrequency(float[] samples, out float[,] spectralData)
		{
			// 2050 rows hold an even magnitude row and an odd frequency row for each of 1025 bins,
			// and 16384 samples give 33 columns.
			spectralData = new float[2050, samples.Length / 512 + 1];
			new myFFT().smbPitchShift(1f, samples.Length, 2048, 4, 44100f, samples, new float[samples.Length], spectralData);
			// The probed column is the middle one, 16 for 16384 samples.
			int hop = samples.Length / 1024, loudest = 0;
			for (int k = 0; k < 1025; k++)
				if (spectralData[2 * k, hop] > spectralData[2 * loudest, hop])
					loudest = k;
			return spectralData[2 * loudest + 1, hop];
		}

		[Fact]
		public unsafe void FftRoundTripsScaledByNAndPutsASineInItsBin()
		{
			float[] buffer = new float[2 * 64];
			for (int n = 0; n < 64; n++)
				buffer[2 * n] = (float)Math.Cos(2 * Math.PI * 5 * n / 64);
			float[] input = (float[])buffer.Clone();
			fixed (float* p = buffer) new myFFT().smbFft(p, 64, -1);
			// Values are interleaved real and imaginary, so bin 5's real part is at index 10, and
			// a unit cosine puts N/2 = 32 there, while bin 6 at index 12 stays empty.
			Assert.Equal(32f, buffer[10], 3);
			Assert.Equal(0f, buffer[12], 3);
			// The inverse pass is not normalized, so the round trip returns each input times 64.
			fixed (float* p = buffer) new myFFT().smbFft(p, 64, 1);
			for (int i = 0; i < input.Length; i++)
				Assert.Equal(input[i] * 64, buffer[i], 2);
		}

		[Fact]
		public void PitchShiftAnalysesAndShifts()
		{
			float[] tone = Tone(16384, 440f);
			float[,] spectra;
			Assert.Equal(440f, LoudestFrequency(tone, out spectra), 0);
			float[] shifted = new float[tone.Length];
			// A factor of 2 moves the 440 Hz peak to 880 Hz.
			new myFFT().smbPitchShift(2f, tone.Length, 2048, 4, 44100f, tone, shifted, new float[2050, 33]);
			Assert.Equal(880f, LoudestFrequency(shifted, out spectra), 0);
		}

		[Fact]
		public void ThresholdEffectDefaultsGiveBackTheToneAndApplyPitchAndThreshold()
		{
			float[] tone = Tone(16384, 440f, 1320f);
			float[,] spectra;
			LoudestFrequency(tone, out spectra);
			float[] zeros = new float[33], ones = new float[33], twos = new float[33], out1 = new float[tone.Length];
			for (int h = 0; h < 33; h++) { ones[h] = 1f; twos[h] = 2f; }
			myFFT fft = new myFFT();
			// With the first two arrays zero and the third at 1 per hop, the output matches the
			// tone within 0.02, except for the last 2048 samples.
			fft.smbThresholdEffect(zeros, zeros, ones, 0, tone.Length, 2048, 4, 44100f, out1, spectra);
			for (int i = 0; i < tone.Length - 2048; i++)
				Assert.InRange(out1[i] - tone[i], -0.02f, 0.02f);
			fft.smbThresholdEffect(zeros, zeros, twos, 0, tone.Length, 2048, 4, 44100f, out1, spectra);
			Assert.Equal(880f, LoudestFrequency(out1, out spectra), 0);
			LoudestFrequency(tone, out spectra);
			fft.smbThresholdEffect(ones, zeros, ones, 0, tone.Length, 2048, 4, 44100f, out1, spectra);
			LoudestFrequency(out1, out spectra);
			int hop = 8;
			// A bin is 44100/2048 ≈ 21.5 Hz wide, so 1320 Hz falls in bin 61 and 440 Hz in bin 20.
			// A first array of 1 removes the weaker partial and keeps the stronger one.
			Assert.True(spectra[2 * 61, hop] < 0.01f);
			Assert.True(spectra[2 * 20, hop] > 0.3f);
		}

		[Fact]
		public void ComparersGcdAndAtan2()
		{
			PointF[] points = { new PointF(3, 1), new PointF(1, 2), new PointF(2, 0) };
			Array.Sort(points, new FFT.PointComparer());
			Assert.Equal(new float[] { 1, 2, 3 }, Array.ConvertAll(points, p => p.X));
			Array.Sort(points, new YPointComparer());
			Assert.Equal(new float[] { 0, 1, 2 }, Array.ConvertAll(points, p => p.Y));
			myFFT fft = new myFFT();
			Assert.Equal(10f, fft.gcd(100, 30));
			Assert.Equal(220f, Math.Abs(fft.gcd(440, 660)));
			Assert.Equal(100f, Math.Abs(fft.gcd(300, 800)));
			Assert.Equal(0, fft.smbAtan2(0, -1));
			Assert.Equal(-Math.PI / 2, fft.smbAtan2(-1, 0));
			Assert.Equal(Math.Atan2(1, -1), fft.smbAtan2(1, -1), 9);
		}
	}
}
