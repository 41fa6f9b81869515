using System;
using static System.Math;
using System.Collections;

namespace FFT {
    public class PointComparer : System.Collections.IComparer {
        /// <summary>
        /// Orders PointF values ascending by X.
        /// </summary>
        public int Compare(object a, object b) {
            return ((System.Drawing.PointF)a).X.CompareTo(((System.Drawing.PointF)b).X);
        }
    }
    public class YPointComparer : System.Collections.IComparer {
        /// <summary>
        /// Orders PointF values ascending by Y.
        /// </summary>
        public int Compare(object a, object b) {
            return ((System.Drawing.PointF)a).Y.CompareTo(((System.Drawing.PointF)b).Y);
        }
    }
    
    public class myFFT {
        /// <summary>
        /// In-place complex FFT over 2*fftFrameSize interleaved real/imaginary floats, and
        /// fftFrameSize must be a power of two. sign sets the twiddle's imaginary sign, choosing
        /// the direction, and the output is not scaled by 1/N.
        /// </summary>
        public unsafe void smbFft(float* fftBuffer, int fftFrameSize, int sign) {
            int i;
            int j = 2;

            // Bit-reversal reorder, stepping 2 floats per complex value, and the last index
            // reverses to itself. With fftFrameSize 4, j=2 gives p=4.
            while (j < (fftFrameSize * 2 - 2))
            {
                int len = 2;
                int p = 0;
                
                while (len < (fftFrameSize * 2))
                {
                    if ((j & len) != 0) {
                        p += 1;
                    }
                    p = p << 1;
                    len = len << 1;
                }
                
                if (j < p)
                {
                    float* p2 = fftBuffer + j;
                    float* p1 = fftBuffer + p;
                    
                    float temp = p2[0];
                    p2[0] = p1[0];
                    p2 += 1;
                    p1[0] = temp;
                    
                    p1 += 1;
                    temp = p2[0];
                    p2[0] = p1[0];
                    p1[0] = temp;
                }

                j += 2;
            }

            int le = 2;
            for (int k = 0; k < (int)(Log(fftFrameSize) / Module.log(2d)); k++)
            {
                le = le << 1;
                int le2 = le >> 1;
                float ur = 1f;
                float ui = 0f;
                float arg = (float)(PI / (le2 >> 1));
                float wr = Module.cos(arg);
                float wi = sign * Module.sin(arg);

                for (i = 0; i < le2; i += 2) {
                    float* p1r = fftBuffer + i;
                    float* p1i = p1r + 1;
                    float* p2r = p1r + le2;
                    float* p2i = p2r + 1;

                    for (j = i; j < fftFrameSize * 2; j += le) {
                        // tt must be computed before p1 changes, and p2 must take the old p1.
                        float tt_r = *p2r * ur - *p2i * ui;
                        float tt_i = *p2r * ui + *p2i * ur;
                        *p2r = *p1r - tt_r;
                        *p2i = *p1i - tt_i;
                        *p1r = *p1r + tt_r;
                        *p1i = *p1i + tt_i;
                        p1r += le;
                        p1i += le;
                        p2r += le;
                        p2i += le;
                    }

                    float tr = ur * wr - ui * wi;
                    ui = ur * wi + ui * wr;
                    ur = tr;
                }
            }
            
        }

        public double smbAtan2(double x, double y) {
            double signx;
            if (x > 0) {
                signx = 1;
            } else {
                signx = -1;
            }
            
            // Zero x gives 0 whatever y is, and zero y gives ±PI/2 by the sign of x.
            if (x == 0) {
                return 0;
            } if (y == 0) {
                return signx*PI/2;
            } else {
                return Module.atan2(x, y);
            }
        }

        /// <summary>
        /// Phase vocoder over frames of fftFrameSize samples every fftFrameSize/osamp samples.
        /// Hop h is the Hann-windowed frame that ends at sample (h + 1) * step; each bin k from 0
        /// to fftFrameSize/2 stores its magnitude (a sine of amplitude A reads about A) at
        /// spectralData[2k, h] and its true frequency in Hz at spectralData[2k+1, h]. The bins
        /// are then moved to k*pitchShift and resynthesised into outdata; a factor of 1 gives
        /// back the input.
        /// </summary>
        public unsafe void smbPitchShift(float pitchShift, int numSampsToProcess, int fftFrameSize, int osamp, float sampleRate, float[] indata, float[] outdata, float[,] spectralData) {
            int step = fftFrameSize / osamp;
            int hops = Math.Min(spectralData.GetLength(1), numSampsToProcess / step + 1);
            float freqPerBin = sampleRate / fftFrameSize;
            double expected = 2 * PI * step / fftFrameSize;
            float[] buffer = new float[2 * fftFrameSize];
            double[] lastPhase = new double[fftFrameSize / 2 + 1];
            float[] window = Window(fftFrameSize);
            for (int h = 0; h < hops; h++) {
                int start = (h + 1) * step - fftFrameSize;
                for (int n = 0; n < fftFrameSize; n++) {
                    int s = start + n;
                    buffer[2 * n] = (s >= 0 && s < numSampsToProcess) ? indata[s] * window[n] : 0f;
                    buffer[2 * n + 1] = 0f;
                }
                fixed (float* p = buffer) {
                    smbFft(p, fftFrameSize, -1);
                }
                for (int k = 0; k <= fftFrameSize / 2; k++) {
                    double re = buffer[2 * k], im = buffer[2 * k + 1];
                    double phase = smbAtan2(im, re);
                    // The phase advance beyond the bin's own, wrapped to +-PI, is the offset of
                    // the true frequency from the bin's centre.
                    double delta = phase - lastPhase[k] - k * expected;
                    lastPhase[k] = phase;
                    delta -= 2 * PI * Math.Round(delta / (2 * PI));
                    spectralData[2 * k, h] = (float)(4 * Sqrt(re * re + im * im) / fftFrameSize);
                    spectralData[2 * k + 1, h] = (float)((k + delta * osamp / (2 * PI)) * freqPerBin);
                }
            }
            float[] pitchShifts = new float[spectralData.GetLength(1)];
            for (int h = 0; h < pitchShifts.Length; h++) {
                pitchShifts[h] = pitchShift;
            }
            smbThresholdEffect(new float[pitchShifts.Length], new float[pitchShifts.Length], pitchShifts, 0, numSampsToProcess, fftFrameSize, osamp, sampleRate, outdata, spectralData);
        }

        /// <summary>
        /// Resynthesises numSampsToProcess samples into outdata from the spectra that
        /// smbPitchShift stored, hop by hop from column startHop, with that column's factors: bins
        /// quieter than threshold times the column's loudest are dropped (0 drops none), bin k
        /// takes the magnitude found at k/dilation (0 leaves the column), and bins move to
        /// k*pitchShift with their frequency scaled (1 leaves them; the DC bin is never
        /// resynthesised, so a factor of 0 is silent). Columns past the end of the arrays give
        /// silence.
        /// </summary>
        public unsafe void smbThresholdEffect(float[] threshholds, float[] dilations, float[] pitchShifts, int startHop, int numSampsToProcess, int fftFrameSize, int osamp, float sampleRate, float[] outdata, float[,] spectralData) {
            int step = fftFrameSize / osamp;
            int bins = fftFrameSize / 2 + 1;
            int columns = Math.Min(Math.Min(spectralData.GetLength(1), pitchShifts.Length), Math.Min(threshholds.Length, dilations.Length));
            float freqPerBin = sampleRate / fftFrameSize;
            double expected = 2 * PI * step / fftFrameSize;
            float[] buffer = new float[2 * fftFrameSize];
            float[] magnitude = new float[bins];
            float[] synMagnitude = new float[bins];
            float[] synFrequency = new float[bins];
            double[] sumPhase = new double[bins];
            float[] window = Window(fftFrameSize);
            Array.Clear(outdata, 0, numSampsToProcess);
            for (int m = 0; m * step < numSampsToProcess + fftFrameSize - step; m++) {
                int h = startHop + m;
                if (h < 0 || h >= columns) {
                    continue;
                }
                float loudest = 0f;
                for (int k = 0; k < bins; k++) {
                    loudest = Math.Max(loudest, spectralData[2 * k, h]);
                }
                for (int k = 0; k < bins; k++) {
                    float source = dilations[h] > 0 ? k / dilations[h] : k;
                    magnitude[k] = source < bins ? spectralData[2 * (int)source, h] : 0f;
                    if (magnitude[k] < threshholds[h] * loudest) {
                        magnitude[k] = 0f;
                    }
                    synMagnitude[k] = 0f;
                    synFrequency[k] = 0f;
                }
                for (int k = 0; k < bins; k++) {
                    int index = (int)(k * pitchShifts[h]);
                    if (index > 0 && index < bins) {
                        synMagnitude[index] += magnitude[k];
                        synFrequency[index] = spectralData[2 * k + 1, h] * pitchShifts[h];
                    }
                }
                Array.Clear(buffer, 0, buffer.Length);
                for (int k = 1; k < bins; k++) {
                    sumPhase[k] += (synFrequency[k] / freqPerBin - k) * 2 * PI / osamp + k * expected;
                    buffer[2 * k] = (float)(synMagnitude[k] * Cos(sumPhase[k]));
                    buffer[2 * k + 1] = (float)(synMagnitude[k] * Sin(sumPhase[k]));
                }
                fixed (float* p = buffer) {
                    smbFft(p, fftFrameSize, 1);
                }
                // Windowed again and overlap-added; Hann squared sums to 3/8 of osamp.
                int start = (m + 1) * step - fftFrameSize;
                for (int n = 0; n < fftFrameSize; n++) {
                    int s = start + n;
                    if (s >= 0 && s < numSampsToProcess) {
                        outdata[s] += buffer[2 * n] * window[n] / (0.75f * osamp);
                    }
                }
            }
        }

        // The Hann window of fftFrameSize samples.
        float[] Window(int fftFrameSize) {
            float[] window = new float[fftFrameSize];
            for (int n = 0; n < fftFrameSize; n++) {
                window[n] = (float)(0.5 - 0.5 * Cos(2 * PI * n / fftFrameSize));
            }
            return window;
        }

        //gcd
        public float gcd(float a, float b) {
            double b1 = IEEERemainder(a, b);
            double a1 = IEEERemainder(b, b1);
            // Remainders may be negative; one whose size truncates to 5 or less ends the loop. For
            // example, gcd(100, 30) returns 10.
            while ((int)Abs(a1) > 5) {
                double t = a1;
                a1 = IEEERemainder(b1, a1);
                b1 = t;
            }

            return (float)b1;
        }
    }
}
