/// <summary>
/// Entry points of the C runtime (msvcrt; FFT.dll.config maps it to libm under Mono), called
/// directly. PreserveSig returns the native result unchanged, and SuppressUnmanagedCodeSecurity
/// skips the per-call permission stack walk.
/// </summary>
internal class Module {

    /// <summary>
    /// Copies count bytes from source to destination, and overlapping ranges are allowed.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern unsafe void* memmove(void* destination, void* source, uint count);

    /// <summary>
    /// Returns the sine of x in radians as a double; the float sin overload below reaches it
    /// through sinf.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern double sin(double x);

    /// <summary>
    /// Takes y first, then x, and returns the angle of the point (x, y) in radians. smbAtan2 passes
    /// its own arguments straight through, so smbAtan2(im, re) gives atan2(im, re), the phase of a
    /// bin.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern double atan2(double y, double x);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern double sqrt(double x);

    /// <summary>
    /// Returns the cosine of x in radians as a double; cosf widens its float argument and calls
    /// this.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern double cos(double x);

    /// <summary>
    /// Sets count bytes at destination to the low byte of value.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern unsafe void* memset(void* destination, int value, uint count);

    /// <summary>
    /// Natural logarithm. smbFft divides Log(fftFrameSize) by log(2) to count its butterfly stages,
    /// so a frame of 1024 gives 10 stages and the loop runs k from 0 to 9.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern double log(double x);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern unsafe int ab(void* p0, uint p1, void* p2);

    /// <summary>
    /// Widens the float to double, calls the native cos and narrows the result back to float, so
    /// precision is that of a float.
    /// </summary>
    public static float cosf(float _X) {
        return (float)Module.cos((double)_X);
    }

    public static float sinf(float _X) {
        return (float)Module.sin((double)_X);
    }

    /// <summary>
    /// A float argument picks this overload over the double one. That is how smbFft's float angle
    /// reaches cosf and then the native cos.
    /// </summary>
    public static float cos(float _X) {
        return Module.cosf(_X);
    }

    /// <summary>
    /// Same routing as cos(float): smbFft's Module.sin(arg) with a float arg lands here, then in
    /// sinf and the native sin.
    /// </summary>
    public static float sin(float _X) {
        return Module.sinf(_X);
    }
}
