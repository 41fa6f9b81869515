using System;
using static System.Math;
using System.Collections;

namespace FFT {
    public partial class PointComparer : System.Collections.IComparer {
    }
    public partial class YPointComparer : System.Collections.IComparer {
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

        //gcd
        public float gcd(float a, float b) {
            double b1 = IEEERemainder(a, b);
            double a1 = IEEERemainder(b, b1);
            // Remainders may be negative, and any value truncating to 5 or less ends the loop. For
            // example, gcd(100, 30) returns 10.
            while ((int)a1 > 5) {
                double t = a1;
                a1 = IEEERemainder(b1, a1);
                b1 = t;
            }

            return (float)b1;
        }
    }
}
