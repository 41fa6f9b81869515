/// <summary>
/// Entry points of the C runtime (msvcrt; FFT.dll.config maps it to libm under Mono), called
/// directly. PreserveSig returns the native result unchanged, and SuppressUnmanagedCodeSecurity
/// skips the per-call permission stack walk.
/// </summary>
internal class Module {

    /// <summary>
    /// Copies p2 bytes from p1 to p0, and overlapping ranges are allowed.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern double sin(double p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern double atan2(double p0, double p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern double sqrt(double p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern double cos(double p0);

    /// <summary>
    /// Sets p2 bytes at p0 to the low byte of p1.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern unsafe void* memset(void* p0, int p1, uint p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern double log(double p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [System.Runtime.InteropServices.DllImport("msvcrt")]
    public static extern unsafe int ab(void* p0, uint p1, void* p2);

    /// <summary>
    /// Evaluated in double precision, then narrowed to float.
    /// </summary>
    public static float cosf(float _X) {
        float M_1 = ((float)(Module.cos((double)_X)));
        return M_1;
    }

    public static float sinf(float _X) {
        float M_1 = ((float)(Module.sin((double)_X)));
        return M_1;
    }

    /// <summary>
    /// A float argument binds to these overloads rather than the double externs, so the result
    /// stays float.
    /// </summary>
    public static float cos(float _X) {
        float M_1 = (Module.cosf(_X));
        return M_1;
    }

    public static float sin(float _X) {
        float M_1 = (Module.sinf(_X));
        return M_1;
    }
}
