/*
 * Bridges native callers to managed .NET objects and also holds the support routines that a mixed
 * native and managed module needs. The invoker entry points work on ulong handles kept by
 * DotNetInvokerNS.CRealInstanceManager. A caller creates a handle, loads or instantiates through
 * it, reads or writes properties, and finally destroys it. In the default app domain,
 * LoadAssembly, CreateInstance and NewObjectHandle also pass their result to a second wrapper
 * through TransferRealObjectToAppDomain. ArrayToPBValueByRank sends a managed array, by rank and
 * exact runtime type, to a per-type converter that fills an IPBValue. The pointer helpers size,
 * allocate, index and copy raw buffers; the final group manages module load and unload through a
 * GCHandle-held message, an Interlocked counter and latch, a use-counted lock object and encoded
 * at-exit lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Latch for djx. Interlocked.Exchange sets it to 1, so the exit work in djx runs at most once
    /// until djh puts it back to 0. Every static here carries FixedAddressValueType, which keeps
    /// the field at one address for its lifetime.
    /// </summary>
    [FixedAddressValueType]
    internal static int bnu;

    /// <summary>
    /// Progress marker that djk resets to b.Progress.NotStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress bnw;

    /// <summary>
    /// Progress marker that djm resets to b.Progress.NotStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress bny;

    /// <summary>
    /// Gate for djx: while this is 0 the unload handler does nothing at all. djg sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int bod;

    /// <summary>
    /// Flag that dji resets to false.
    /// </summary>
    [FixedAddressValueType]
    internal static bool bof;

    /// <summary>
    /// Progress marker that djj resets to b.Progress.NotStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress bog;

    /// <summary>
    /// Progress marker that djl resets to b.Progress.NotStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress boi;

    /// <summary>
    /// End of the app-domain at-exit list. _initatexit_app_domain sets it equal to the begin
    /// pointer, so a freshly prepared list holds no entries.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value read by dkg. A null value means there is no handle, and dkh clears it
    /// before passing a new value to dki.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* bqd;

    /// <summary>
    /// Use count of the lock object. dkm raises it and creates the object when none exists; dkn
    /// lowers it and calls dkk when it reaches 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int bqe;

    /// <summary>
    /// Slot count of the app-domain at-exit list, set to 32 because the 256-byte block holds 32
    /// function pointers of 8 bytes each.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Start of the app-domain at-exit list. It is stored in EncodePointer form, so DecodePointer
    /// must be applied before the pointer is followed.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Reverses EncodePointer. The list heads written by _initatexit_m and _initatexit_app_domain
    /// are kept encoded and need this call before use.
    /// </summary>
    [DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrDestroy(void* p0);

    /// <summary>
    /// Sized delete. cnv calls it with 24 bytes to free one std.eo.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, ulong p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void dkw(sbyte* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

    /// <summary>
    /// Plain heap allocation. bul, bue, cnm and the cp* allocators use it for nonzero requests
    /// below 4096 bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(ulong p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void dkx(void* p0, ulong p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void VariantInit(tagVARIANT* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantClear(tagVARIANT* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    /// <summary>
    /// Allocator behind ctl. The block it returns is released with dkx(void*) in ctk.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* dky(ulong p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void dkx(void* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FreeLibrary(HINSTANCE__* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* LoadLibraryW(char* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void** __current_exception_context();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void** __current_exception();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// Placement form: returns _Where unchanged and allocates nothing, so the caller already owns
    /// memory large enough for the object. The size argument is ignored.
    /// </summary>
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, d.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Hands back _Where and ignores _Size, like the placement overloads that take a tag type.
    /// </summary>
    internal static unsafe void* @new(ulong _Size, void* _Where)
    {
        return _Where;
    }

    internal static long brj()
    {
        return long.MaxValue;
    }

    /// <summary>
    /// Passes s on to __ExceptionPtrDestroy, the counterpart of __ExceptionPtrCopy.
    /// </summary>
    internal static unsafe void bru(std.exception_ptr* s)
    {
        __ExceptionPtrDestroy((void*)s);
    }

    internal static unsafe void* bsb(ulong _Bytes)
    {
        return @new(_Bytes);
    }

    internal static unsafe void bsd(std._Container_base0* s)
    {
    }

    internal static unsafe void bse(std._Container_base0* s, std._Fake_allocator* allocator)
    {
    }

    /// <summary>
    /// Copies only the first 8 bytes of _Right into s and returns s so calls can be chained.
    /// </summary>
    internal static unsafe std._Iterator_base12* bsg(std._Iterator_base12* s, std._Iterator_base12* _Right)
    {
        *(long*)s = *(long*)_Right;
        return s;
    }

    /// <summary>
    /// Indexes an array of IPBValue pointers. The buffer address sits in the first 8 bytes of s and
    /// each element takes 8 bytes, so _Pos 3 gives base + 24. No bound is checked, so _Pos must be
    /// below the element count.
    /// </summary>
    internal static unsafe DotNetNS.IPBValue** bss(std.bs* s, ulong _Pos)
    {
        return (DotNetNS.IPBValue**)((long)(_Pos * 8uL) + *(long*)s);
    }

    internal static unsafe void bsv(std.bs* s, DotNetNS.IPBValue** _Val)
    {
        btd(s, _Val);
    }

    internal static unsafe void bsw(std.bs* s)
    {
        bsz(s);
    }

    internal static unsafe std.ce* bsy(std.bs* s)
    {
        return (std.ce*)s;
    }

    internal static unsafe std.ce* bta(std.ch* s)
    {
        return (std.ce*)s;
    }

    internal static unsafe void btc(DotNetNS.IPBValue** _First, DotNetNS.IPBValue** _Last, std.ce* _Al)
    {
    }

    [SpecialName]
    internal static unsafe std.cf* btg(std.cf* s, std.cf* other)
    {
        return s;
    }

    [SpecialName]
    internal static unsafe std.cg* bth(std.cg* s, std.cg* other)
    {
        return s;
    }

    internal static unsafe std.ce* btj(std.ce* s)
    {
        return s;
    }

    internal static unsafe DotNetNS.IPBValue** btk(DotNetNS.IPBValue** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Returns the pointer to the smaller of the two values, and _Left on a tie. For example, 7 and
    /// 4 gives _Right, and 5 and 5 gives _Left.
    /// </summary>
    internal static unsafe ulong* btn(ulong* _Left, ulong* _Right)
    {
        return (*(ulong*)_Right >= *(ulong*)_Left) ? _Left : _Right;
    }

    internal static unsafe void bto(std.bs* s, DotNetNS.IPBValue** first, DotNetNS.IPBValue** last)
    {
    }

    /// <summary>
    /// Largest count that bue accepts. 2305843009213693951 times 8 bytes per pointer is
    /// 18446744073709551608, the highest multiple of 8 that still fits in a ulong.
    /// </summary>
    internal static unsafe ulong bts(std.bs* s)
    {
        return 2305843009213693951uL;
    }

    internal static unsafe std.ce* dyb(std.bs* s)
    {
        return (std.ce*)s;
    }

    /// <summary>
    /// Same bound as bts, but read from an allocator instead of a container.
    /// </summary>
    internal static unsafe ulong btu(std.ce* allocator)
    {
        return 2305843009213693951uL;
    }

    internal static unsafe std.ce* dyc(std.ch* s)
    {
        return (std.ce*)s;
    }

    /// <summary>
    /// Copies one 8-byte pointer value from s into _Obj.
    /// </summary>
    internal static unsafe void btv(DotNetNS.IPBValue** _Obj, DotNetNS.IPBValue** s)
    {
        *(long*)_Obj = *(long*)s;
    }

    /// <summary>
    /// Reads the count through _Count and allocates with bue; *_Count itself is left unchanged.
    /// </summary>
    internal static unsafe DotNetNS.IPBValue** btw(std.ce* _Al, ulong* _Count)
    {
        return bue(_Al, *(ulong*)_Count);
    }

    internal static unsafe DotNetNS.IPBValue** btx(DotNetNS.IPBValue** _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe void bty(std.ce* __unnamed000, DotNetNS.IPBValue** _Ptr, DotNetNS.IPBValue** s)
    {
        *(long*)_Ptr = *(long*)s;
    }

    /// <summary>
    /// Dereferences the iterator slot and returns the pointer stored in it.
    /// </summary>
    internal static unsafe DotNetNS.IPBValue** bua(DotNetNS.IPBValue*** _It)
    {
        return (DotNetNS.IPBValue**)(*(long*)_It);
    }

    internal static unsafe void buc(std.cz* s)
    {
    }

    internal static unsafe DotNetNS.IPBValue** bue(std.ce* s, ulong _Count)
    {
        if (_Count > 2305843009213693951uL)
        {
            brw();
        }
        ulong num = _Count * 8;
        if (num >= 4096)
        {
            return (DotNetNS.IPBValue**)buo(num);
        }
        if (num != 0)
        {
            return (DotNetNS.IPBValue**)@new(num);
        }
        return (DotNetNS.IPBValue**)0L;
    }

    internal static unsafe DotNetNS.IPBValue** buf(DotNetNS.IPBValue** _Val)
    {
        return _Val;
    }

    internal static unsafe DotNetNS.IPBValue** bug(DotNetNS.IPBValue** _Arg)
    {
        return _Arg;
    }

    internal static unsafe DotNetNS.IPBValue** bui(DotNetNS.IPBValue*** _Val)
    {
        return (DotNetNS.IPBValue**)(*(long*)_Val);
    }

    /// <summary>
    /// Byte size for _Count pointers, with the same overflow bound as bue. For example, 5 gives 40.
    /// </summary>
    internal static ulong buk(ulong _Count)
    {
        if (_Count > 2305843009213693951uL)
        {
            brw();
        }
        return _Count * 8;
    }

    internal static unsafe void* bul(ulong _Bytes)
    {
        if (_Bytes >= 4096)
        {
            return buo(_Bytes);
        }
        if (_Bytes != 0)
        {
            return @new(_Bytes);
        }
        return (void*)0L;
    }

    internal static unsafe DotNetNS.IPBValue** bum(DotNetNS.IPBValue** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void bun(std.ce* __unnamed000, DotNetNS.IPBValue** _Ptr, DotNetNS.IPBValue** s)
    {
        *(long*)_Ptr = *(long*)s;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, c.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void bup(std._Container_base0* s, std._Container_base0* other)
    {
    }

    /// <summary>
    /// Ignores the allocator and the container and returns s unchanged.
    /// </summary>
    internal static unsafe std._Fake_proxy_ptr_impl* buq(std._Fake_proxy_ptr_impl* s, std._Fake_allocator* allocator, std._Container_base0* container)
    {
        return s;
    }

    internal static unsafe void bur(std._Fake_proxy_ptr_impl* s)
    {
    }

    /// <summary>
    /// Each one-line method from here to cbr forwards s to one helper, pairing each container type
    /// with its own routine.
    /// </summary>
    internal static unsafe void bzy(std.ey* s)
    {
        cbz(s);
    }

    internal static unsafe void cad(std.et* s)
    {
        ccb(s);
    }

    internal static unsafe void cah(std.ep* s)
    {
        ccd(s);
    }

    internal static unsafe void cal(std.eo* s)
    {
        ccf(s);
    }

    internal static unsafe void cap(std.eq* s)
    {
        cch(s);
    }

    internal static unsafe void cat(std.es* s)
    {
        ccj(s);
    }

    internal static unsafe void cax(std.er* s)
    {
        ccl(s);
    }

    internal static unsafe void cbb(std.en* s)
    {
        ccn(s);
    }

    internal static unsafe void cbf(std.em* s)
    {
        ccp(s);
    }

    internal static unsafe void cbj(std.ek* s)
    {
        ccr(s);
    }

    internal static unsafe void cbn(std.ej* s)
    {
        cct(s);
    }

    internal static unsafe void cbr(std.el* s)
    {
        ccv(s);
    }

    /// <summary>
    /// Empty body: nothing is done for s.
    /// </summary>
    internal static unsafe void cbx(std.bx* s)
    {
    }

    internal static unsafe void cby(std.cc* s)
    {
    }

    /// <summary>
    /// The cast keeps the address, so reads through the result see the first bytes of s. The cast
    /// methods down to cej follow the same rule for other type pairs.
    /// </summary>
    internal static unsafe std.ez* cca(std.et* s)
    {
        return (std.ez*)s;
    }

    internal static unsafe std.ez* dyd(std.et* s)
    {
        return (std.ez*)s;
    }

    internal static unsafe std.cf* ccc(std.ep* s)
    {
        return (std.cf*)s;
    }

    internal static unsafe std.cf* dye(std.ep* s)
    {
        return (std.cf*)s;
    }

    internal static unsafe std.fa* cce(std.eo* s)
    {
        return (std.fa*)s;
    }

    internal static unsafe std.fa* dyf(std.eo* s)
    {
        return (std.fa*)s;
    }

    internal static unsafe std.fb* ccg(std.eq* s)
    {
        return (std.fb*)s;
    }

    internal static unsafe std.fb* dyg(std.eq* s)
    {
        return (std.fb*)s;
    }

    internal static unsafe std.fc* cci(std.es* s)
    {
        return (std.fc*)s;
    }

    internal static unsafe std.fc* dyh(std.es* s)
    {
        return (std.fc*)s;
    }

    internal static unsafe std.fd* cck(std.er* s)
    {
        return (std.fd*)s;
    }

    internal static unsafe std.fd* dyi(std.er* s)
    {
        return (std.fd*)s;
    }

    internal static unsafe std.fe* ccm(std.en* s)
    {
        return (std.fe*)s;
    }

    internal static unsafe std.fe* dyj(std.en* s)
    {
        return (std.fe*)s;
    }

    internal static unsafe std.ff* cco(std.em* s)
    {
        return (std.ff*)s;
    }

    internal static unsafe std.ff* dyk(std.em* s)
    {
        return (std.ff*)s;
    }

    internal static unsafe std.fg* ccq(std.ek* s)
    {
        return (std.fg*)s;
    }

    internal static unsafe std.fg* dyl(std.ek* s)
    {
        return (std.fg*)s;
    }

    internal static unsafe std.fh* ccs(std.ej* s)
    {
        return (std.fh*)s;
    }

    internal static unsafe std.fh* dym(std.ej* s)
    {
        return (std.fh*)s;
    }

    internal static unsafe std.fi* ccu(std.el* s)
    {
        return (std.fi*)s;
    }

    internal static unsafe std.fi* dyn(std.el* s)
    {
        return (std.fi*)s;
    }

    internal static unsafe std.cf* ccw(std.br* s)
    {
        return (std.cf*)s;
    }

    internal static unsafe void cda(std.cc._Bxty* s)
    {
    }

    /// <summary>
    /// Copies one 2-byte char value from _Right to _Left.
    /// </summary>
    internal static unsafe void cdc(char* _Left, char* _Right)
    {
        *(short*)_Left = *(short*)_Right;
    }

    internal static unsafe std.fj* cdd(std.ey* s)
    {
        return (std.fj*)s;
    }

    /// <summary>
    /// Returns the pointer to the larger of the two values, and _Left on a tie. For example, 3 and
    /// 9 gives _Right, and 9 and 9 gives _Left.
    /// </summary>
    internal static unsafe ulong* cdf(ulong* _Left, ulong* _Right)
    {
        return (*(ulong*)_Right <= *(ulong*)_Left) ? _Left : _Right;
    }

    internal static unsafe std.ez* cdg(std.fk* s)
    {
        return (std.ez*)s;
    }

    internal static unsafe std.ez* dyq(std.fk* s)
    {
        return (std.ez*)s;
    }

    internal static unsafe std.cf* cdi(std.fl* s)
    {
        return (std.cf*)s;
    }

    internal static unsafe std.cf* dyr(std.fl* s)
    {
        return (std.cf*)s;
    }

    internal static unsafe std.fa* cdj(std.fm* s)
    {
        return (std.fa*)s;
    }

    internal static unsafe std.fa* dys(std.fm* s)
    {
        return (std.fa*)s;
    }

    internal static unsafe std.fb* cdl(std.fn* s)
    {
        return (std.fb*)s;
    }

    internal static unsafe std.fb* dyt(std.fn* s)
    {
        return (std.fb*)s;
    }

    internal static unsafe std.fc* cdn(std.fo* s)
    {
        return (std.fc*)s;
    }

    internal static unsafe std.fc* dyu(std.fo* s)
    {
        return (std.fc*)s;
    }

    internal static unsafe std.fd* cdp(std.fp* s)
    {
        return (std.fd*)s;
    }

    internal static unsafe std.fd* dyv(std.fp* s)
    {
        return (std.fd*)s;
    }

    internal static unsafe std.fe* cdr(std.fq* s)
    {
        return (std.fe*)s;
    }

    internal static unsafe std.fe* dyw(std.fq* s)
    {
        return (std.fe*)s;
    }

    internal static unsafe std.ff* cdt(std.fr* s)
    {
        return (std.ff*)s;
    }

    internal static unsafe std.ff* dyx(std.fr* s)
    {
        return (std.ff*)s;
    }

    internal static unsafe std.fg* cdv(std.fs* s)
    {
        return (std.fg*)s;
    }

    internal static unsafe std.fg* dyy(std.fs* s)
    {
        return (std.fg*)s;
    }

    internal static unsafe std.fh* cdx(std.ft* s)
    {
        return (std.fh*)s;
    }

    internal static unsafe std.fh* dyz(std.ft* s)
    {
        return (std.fh*)s;
    }

    internal static unsafe std.fi* cdz(std.fu* s)
    {
        return (std.fi*)s;
    }

    internal static unsafe std.fi* dza(std.fu* s)
    {
        return (std.fi*)s;
    }

    internal static unsafe std.cf* ceb(std.bx* s)
    {
        return (std.cf*)s;
    }

    internal static unsafe void cee(std.cc* s)
    {
    }

    internal static unsafe std.fj* cej(std.fv* s)
    {
        return (std.fj*)s;
    }

    /// <summary>
    /// Copies _Count chars, which is _Count * 2 bytes, with memmove, so the source and destination
    /// ranges may overlap. It returns _First1; a count of 4 moves 8 bytes.
    /// </summary>
    internal static unsafe char* cek(char* _First1, char* _First2, ulong _Count)
    {
        memmove(_First1, _First2, _Count * 2);
        return _First1;
    }

    internal static unsafe std.et* cen(std.et* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Empty body: the two allocators are treated as interchangeable, and nothing is exchanged or
    /// compared. The other two-allocator methods below behave the same way.
    /// </summary>
    internal static unsafe void ceo(std.ez* _Left, std.ez* _Right)
    {
    }

    internal static unsafe std.ep* cer(std.ep* _Val)
    {
        return _Val;
    }

    internal static unsafe void ces(std.cf* _Left, std.cf* _Right)
    {
    }

    internal static unsafe std.eo* cev(std.eo* _Val)
    {
        return _Val;
    }

    internal static unsafe void cew(std.fa* _Left, std.fa* _Right)
    {
    }

    internal static unsafe std.eq* cez(std.eq* _Val)
    {
        return _Val;
    }

    internal static unsafe void cfa(std.fb* _Left, std.fb* _Right)
    {
    }

    internal static unsafe std.es* cfd(std.es* _Val)
    {
        return _Val;
    }

    internal static unsafe void cfe(std.fc* _Left, std.fc* _Right)
    {
    }

    internal static unsafe std.er* cfh(std.er* _Val)
    {
        return _Val;
    }

    internal static unsafe void cfi(std.fd* _Left, std.fd* _Right)
    {
    }

    internal static unsafe std.en* cfl(std.en* _Val)
    {
        return _Val;
    }

    internal static unsafe void cfm(std.fe* _Left, std.fe* _Right)
    {
    }

    internal static unsafe std.em* cfp(std.em* _Val)
    {
        return _Val;
    }

    internal static unsafe void cfq(std.ff* _Left, std.ff* _Right)
    {
    }

    internal static unsafe std.ek* cft(std.ek* _Val)
    {
        return _Val;
    }

    internal static unsafe void cfu(std.fg* _Left, std.fg* _Right)
    {
    }

    internal static unsafe std.ej* cfx(std.ej* _Val)
    {
        return _Val;
    }

    internal static unsafe void cfy(std.fh* _Left, std.fh* _Right)
    {
    }

    internal static unsafe std.el* cgb(std.el* _Val)
    {
        return _Val;
    }

    internal static unsafe void cgc(std.fi* _Left, std.fi* _Right)
    {
    }

    /// <summary>
    /// Range operations with empty bodies. Nothing is done whatever _First and _Last point to,
    /// including an empty range where they are equal.
    /// </summary>
    internal static unsafe void cgh(ulong* _First, ulong* _Last, std.fj* _Al)
    {
    }

    internal static unsafe void cgj(char* _First, char* _Last, std.cf* _Al)
    {
    }

    internal static unsafe void cgk(byte* _First, byte* _Last, std.fa* _Al)
    {
    }

    internal static unsafe void cgm(double* _First, double* _Last, std.fc* _Al)
    {
    }

    internal static unsafe void cgn(float* _First, float* _Last, std.fd* _Al)
    {
    }

    internal static unsafe void cgo(long* _First, long* _Last, std.fe* _Al)
    {
    }

    internal static unsafe void cgp(uint* _First, uint* _Last, std.ff* _Al)
    {
    }

    internal static unsafe void cgq(ushort* _First, ushort* _Last, std.fg* _Al)
    {
    }

    internal static unsafe void cgr(short* _First, short* _Last, std.fh* _Al)
    {
    }

    internal static unsafe void cgs(int* _First, int* _Last, std.fi* _Al)
    {
    }

    internal static unsafe void cgt(char** _Obj)
    {
    }

    /// <summary>
    /// Returns _Len unchanged; no bound or scaling is applied.
    /// </summary>
    internal static ulong cgu(ulong _Len)
    {
        return _Len;
    }

    internal static unsafe char* cgv(char* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe std.fj* cgy(std.fj* s)
    {
        return s;
    }

    internal static unsafe void cha(std.et* s, std.eo* first, std.eo* last)
    {
    }

    internal static unsafe std.ez* chc(std.ez* s)
    {
        return s;
    }

    internal static unsafe std.fa* chh(std.fa* s)
    {
        return s;
    }

    internal static unsafe std.fb* chk(std.fb* s)
    {
        return s;
    }

    internal static unsafe std.fc* chn(std.fc* s)
    {
        return s;
    }

    internal static unsafe std.fd* chq(std.fd* s)
    {
        return s;
    }

    internal static unsafe std.fe* cht(std.fe* s)
    {
        return s;
    }

    internal static unsafe std.ff* chw(std.ff* s)
    {
        return s;
    }

    internal static unsafe std.fg* chz(std.fg* s)
    {
        return s;
    }

    internal static unsafe std.fh* cic(std.fh* s)
    {
        return s;
    }

    internal static unsafe std.fi* cif(std.fi* s)
    {
        return s;
    }

    internal static unsafe ulong cih(std.br* s)
    {
        return 9223372036854775806uL;
    }

    internal static unsafe std.cf* btg(std.cf* s)
    {
        return s;
    }

    /// <summary>
    /// Largest count for 24-byte std.eo elements, the same bound cpf checks. 768614336404564650 *
    /// 24 is 18446744073709551600, which still fits in a ulong.
    /// </summary>
    internal static unsafe ulong cim(std.et* s)
    {
        return 768614336404564650uL;
    }

    /// <summary>
    /// Largest count for the 2-byte char container. It matches the 9223372036854775807 bound that
    /// cpp checks before doubling the count.
    /// </summary>
    internal static unsafe ulong ciq(std.ep* s)
    {
        return 9223372036854775807L;
    }

    /// <summary>
    /// Fixed bound for this container, whose allocator reports ulong.MaxValue through ckh; the
    /// smaller of the two is the one that holds.
    /// </summary>
    internal static unsafe ulong ciu(std.eo* s)
    {
        return 9223372036854775807L;
    }

    /// <summary>
    /// Largest count for 32-byte std.br elements, matching the check in cph.
    /// </summary>
    internal static unsafe ulong ciy(std.eq* s)
    {
        return 576460752303423487uL;
    }

    /// <summary>
    /// Largest count for 8-byte doubles, matching cpi.
    /// </summary>
    internal static unsafe ulong cjc(std.es* s)
    {
        return 2305843009213693951uL;
    }

    /// <summary>
    /// Largest count for 4-byte floats, matching cpj.
    /// </summary>
    internal static unsafe ulong cjg(std.er* s)
    {
        return 4611686018427387903L;
    }

    /// <summary>
    /// Largest count for 8-byte longs, matching cpk.
    /// </summary>
    internal static unsafe ulong cjk(std.en* s)
    {
        return 2305843009213693951uL;
    }

    /// <summary>
    /// Largest count for 4-byte uints, matching cpl.
    /// </summary>
    internal static unsafe ulong cjo(std.em* s)
    {
        return 4611686018427387903L;
    }

    /// <summary>
    /// Largest count for 2-byte ushorts, matching cpm.
    /// </summary>
    internal static unsafe ulong cjs(std.ek* s)
    {
        return 9223372036854775807L;
    }

    /// <summary>
    /// Largest count for 2-byte shorts, matching cpn.
    /// </summary>
    internal static unsafe ulong cjw(std.ej* s)
    {
        return 9223372036854775807L;
    }

    /// <summary>
    /// Largest count for 4-byte ints, matching cpo.
    /// </summary>
    internal static unsafe ulong cka(std.el* s)
    {
        return 4611686018427387903L;
    }

    internal static unsafe std.cf* dyo(std.br* s)
    {
        return (std.cf*)s;
    }

    /// <summary>
    /// Allocator-side bound for chars, equal to the limit cpp enforces.
    /// </summary>
    internal static unsafe ulong ckc(std.cf* allocator)
    {
        return 9223372036854775807L;
    }

    /// <summary>
    /// Allocator-side bound for 24-byte elements, equal to the limit cpf enforces.
    /// </summary>
    internal static unsafe ulong cke(std.ez* allocator)
    {
        return 768614336404564650uL;
    }

    /// <summary>
    /// The byte allocator reports ulong.MaxValue, which fits cpg and cnm doing no overflow check:
    /// with 1-byte elements the count already is the byte size.
    /// </summary>
    internal static unsafe ulong ckh(std.fa* allocator)
    {
        return ulong.MaxValue;
    }

    /// <summary>
    /// Allocator-side bound for 32-byte elements, equal to cph's limit.
    /// </summary>
    internal static unsafe ulong ckj(std.fb* allocator)
    {
        return 576460752303423487uL;
    }

    internal static unsafe ulong ckl(std.fc* allocator)
    {
        return 2305843009213693951uL;
    }

    internal static unsafe ulong ckn(std.fd* allocator)
    {
        return 4611686018427387903L;
    }

    internal static unsafe ulong ckp(std.fe* allocator)
    {
        return 2305843009213693951uL;
    }

    internal static unsafe ulong ckr(std.ff* allocator)
    {
        return 4611686018427387903L;
    }

    internal static unsafe ulong ckt(std.fg* allocator)
    {
        return 9223372036854775807L;
    }

    internal static unsafe ulong ckv(std.fh* allocator)
    {
        return 9223372036854775807L;
    }

    internal static unsafe ulong ckx(std.fi* allocator)
    {
        return 4611686018427387903L;
    }

    internal static unsafe std.cf* dzb(std.bx* s)
    {
        return (std.cf*)s;
    }

    internal static unsafe std.eo** cla(std.eo** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reads the std.eo pointer stored at _It.
    /// </summary>
    internal static unsafe std.eo* clc(std.eo** _It)
    {
        return (std.eo*)(*(long*)_It);
    }

    internal static unsafe char** cle(char** _Arg)
    {
        return _Arg;
    }

    internal static unsafe char* clg(char** _It)
    {
        return (char*)(*(long*)_It);
    }

    /// <summary>
    /// Forwards to clh. The typed copy helpers at cln, clw, cmb, cmg, cml, cmq, cmv and cna forward
    /// the same way for their element types.
    /// </summary>
    internal static unsafe char* cli(char* _First, ulong _Count, char* _Dest)
    {
        return clh(_First, _Count, _Dest);
    }

    internal static unsafe byte** clj(byte** _Arg)
    {
        return _Arg;
    }

    internal static unsafe byte* cll(byte** _It)
    {
        return (byte*)(*(long*)_It);
    }

    internal static unsafe byte* cln(byte* _First, ulong _Count, byte* _Dest)
    {
        return clm(_First, _Count, _Dest);
    }

    internal static unsafe std.br** clo(std.br** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.br* clq(std.br** _It)
    {
        return (std.br*)(*(long*)_It);
    }

    internal static unsafe double** cls(double** _Arg)
    {
        return _Arg;
    }

    internal static unsafe double* clu(double** _It)
    {
        return (double*)(*(long*)_It);
    }

    internal static unsafe double* clw(double* _First, ulong _Count, double* _Dest)
    {
        return clv(_First, _Count, _Dest);
    }

    internal static unsafe float** clx(float** _Arg)
    {
        return _Arg;
    }

    internal static unsafe float* clz(float** _It)
    {
        return (float*)(*(long*)_It);
    }

    internal static unsafe float* cmb(float* _First, ulong _Count, float* _Dest)
    {
        return cma(_First, _Count, _Dest);
    }

    internal static unsafe long** cmc(long** _Arg)
    {
        return _Arg;
    }

    internal static unsafe long* cme(long** _It)
    {
        return (long*)(*(long*)_It);
    }

    internal static unsafe long* cmg(long* _First, ulong _Count, long* _Dest)
    {
        return cmf(_First, _Count, _Dest);
    }

    internal static unsafe uint** cmh(uint** _Arg)
    {
        return _Arg;
    }

    internal static unsafe uint* cmj(uint** _It)
    {
        return (uint*)(*(long*)_It);
    }

    internal static unsafe uint* cml(uint* _First, ulong _Count, uint* _Dest)
    {
        return cmk(_First, _Count, _Dest);
    }

    internal static unsafe ushort** cmm(ushort** _Arg)
    {
        return _Arg;
    }

    internal static unsafe ushort* cmo(ushort** _It)
    {
        return (ushort*)(*(long*)_It);
    }

    internal static unsafe ushort* cmq(ushort* _First, ulong _Count, ushort* _Dest)
    {
        return cmp(_First, _Count, _Dest);
    }

    internal static unsafe short** cmr(short** _Arg)
    {
        return _Arg;
    }

    internal static unsafe short* cmt(short** _It)
    {
        return (short*)(*(long*)_It);
    }

    internal static unsafe short* cmv(short* _First, ulong _Count, short* _Dest)
    {
        return cmu(_First, _Count, _Dest);
    }

    internal static unsafe int** cmw(int** _Arg)
    {
        return _Arg;
    }

    internal static unsafe int* cmy(int** _It)
    {
        return (int*)(*(long*)_It);
    }

    internal static unsafe int* cna(int* _First, ulong _Count, int* _Dest)
    {
        return cmz(_First, _Count, _Dest);
    }

    internal static unsafe std.cf* cnb(std.cf* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Allocates one char more than the stored capacity, then restores the capacity. For example,
    /// with *_Capacity equal to 7, cpp is asked for 8 chars (16 bytes) and *_Capacity is back to 7
    /// on return. If cpp does not return, *_Capacity is left raised by one.
    /// </summary>
    internal static unsafe char* cnc(std.cf* _Al, ulong* _Capacity)
    {
        *(long*)_Capacity = *(long*)_Capacity + 1L;
        ulong num = *(ulong*)_Capacity;
        char* result = cpp(_Al, num);
        *(long*)_Capacity = *(long*)_Capacity + -1L;
        return result;
    }

    /// <summary>
    /// Copies one 8-byte char pointer from s into _Obj.
    /// </summary>
    internal static unsafe void cnd(char** _Obj, char** s)
    {
        *(long*)_Obj = *(long*)s;
    }

    internal static unsafe std.eo* cne(std.eo* _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Ignores the allocator and runs ccf on the element, the same call cnv makes before it frees
    /// the memory.
    /// </summary>
    internal static unsafe void cnf(std.ez* __unnamed000, std.eo* _Ptr)
    {
        ccf(_Ptr);
    }

    internal static unsafe std.br* cng(std.br* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe char** cni(char** _Val)
    {
        return _Val;
    }

    internal static unsafe std.br* cnj(std.br* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Dereferences the count and allocates 24-byte elements through cpf.
    /// </summary>
    internal static unsafe std.eo* cnk(std.ez* _Al, ulong* _Count)
    {
        return cpf(_Al, *(ulong*)_Count);
    }

    internal static unsafe char* cnl(std.cf* _Al, ulong* _Count)
    {
        return cpp(_Al, *(ulong*)_Count);
    }

    /// <summary>
    /// Byte allocation. With 1-byte elements the count is the byte size, so no overflow bound
    /// applies; the 4096 split is the same one bul uses.
    /// </summary>
    internal static unsafe byte* cnm(std.fa* _Al, ulong* _Count)
    {
        ulong num = *(ulong*)_Count;
        if (num >= 4096)
        {
            return (byte*)buo(num);
        }
        if (num != 0)
        {
            return (byte*)@new(num);
        }
        return (byte*)0L;
    }

    /// <summary>
    /// Dereferences the count for the 32-byte allocator cph. The methods down to cnu do the same
    /// for their element sizes.
    /// </summary>
    internal static unsafe std.br* cnn(std.fb* _Al, ulong* _Count)
    {
        return cph(_Al, *(ulong*)_Count);
    }

    internal static unsafe double* cno(std.fc* _Al, ulong* _Count)
    {
        return cpi(_Al, *(ulong*)_Count);
    }

    internal static unsafe float* cnp(std.fd* _Al, ulong* _Count)
    {
        return cpj(_Al, *(ulong*)_Count);
    }

    internal static unsafe long* cnq(std.fe* _Al, ulong* _Count)
    {
        return cpk(_Al, *(ulong*)_Count);
    }

    internal static unsafe uint* cnr(std.ff* _Al, ulong* _Count)
    {
        return cpl(_Al, *(ulong*)_Count);
    }

    internal static unsafe ushort* cns(std.fg* _Al, ulong* _Count)
    {
        return cpm(_Al, *(ulong*)_Count);
    }

    internal static unsafe short* cnt(std.fh* _Al, ulong* _Count)
    {
        return cpn(_Al, *(ulong*)_Count);
    }

    internal static unsafe int* cnu(std.fi* _Al, ulong* _Count)
    {
        return cpo(_Al, *(ulong*)_Count);
    }

    /// <summary>
    /// Runs ccf on s and, when bit 0 of flags is set, also frees its 24 bytes with delete. Flags 0
    /// leaves the memory to the caller and flags 1 frees it. s is returned either way, so after a
    /// free the result must not be dereferenced.
    /// </summary>
    internal static unsafe void* cnv(std.eo* s, uint flags)
    {
        ccf(s);
        if ((flags & 1) != 0)
        {
            delete(s, 24uL);
        }
        return s;
    }

    /// <summary>
    /// Empty bodies: nothing is done for s in any of these methods down to coz.
    /// </summary>
    internal static unsafe void cny(std.gs* s)
    {
    }

    internal static unsafe void cob(std.gt* s)
    {
    }

    internal static unsafe void coe(std.gu* s)
    {
    }

    internal static unsafe void coh(std.gv* s)
    {
    }

    internal static unsafe void cok(std.gw* s)
    {
    }

    internal static unsafe void con(std.gx* s)
    {
    }

    internal static unsafe void coq(std.gy* s)
    {
    }

    internal static unsafe void cow(std.ha* s)
    {
    }

    internal static unsafe void coz(std.hb* s)
    {
    }

    internal static unsafe std.eo* cpf(std.ez* s, ulong _Count)
    {
        if (_Count > 768614336404564650uL)
        {
            brw();
        }
        ulong num = _Count * 24;
        if (num >= 4096)
        {
            return (std.eo*)buo(num);
        }
        if (num != 0)
        {
            return (std.eo*)@new(num);
        }
        return (std.eo*)0L;
    }

    /// <summary>
    /// Byte allocation without a bound check, since the count equals the byte size. 4096 and above
    /// go to buo, and 0 gives null.
    /// </summary>
    internal static unsafe byte* cpg(std.fa* s, ulong _Count)
    {
        if (_Count >= 4096)
        {
            return (byte*)buo(_Count);
        }
        if (_Count != 0)
        {
            return (byte*)@new(_Count);
        }
        return (byte*)0L;
    }

    internal static unsafe std.br* cph(std.fb* s, ulong _Count)
    {
        if (_Count > 576460752303423487uL)
        {
            brw();
        }
        ulong num = _Count * 32;
        if (num >= 4096)
        {
            return (std.br*)buo(num);
        }
        if (num != 0)
        {
            return (std.br*)@new(num);
        }
        return (std.br*)0L;
    }

    /// <summary>
    /// Allocates 8-byte doubles with a bound of 2305843009213693951. 512 doubles make 4096 bytes
    /// and go to buo.
    /// </summary>
    internal static unsafe double* cpi(std.fc* s, ulong _Count)
    {
        if (_Count > 2305843009213693951uL)
        {
            brw();
        }
        ulong num = _Count * 8;
        if (num >= 4096)
        {
            return (double*)buo(num);
        }
        if (num != 0)
        {
            return (double*)@new(num);
        }
        return (double*)0L;
    }

    internal static unsafe float* cpj(std.fd* s, ulong _Count)
    {
        if (_Count > 4611686018427387903L)
        {
            brw();
        }
        ulong num = _Count * 4;
        if (num >= 4096)
        {
            return (float*)buo(num);
        }
        if (num != 0)
        {
            return (float*)@new(num);
        }
        return (float*)0L;
    }

    /// <summary>
    /// Allocates 8-byte longs, with the same bound and split as cpi.
    /// </summary>
    internal static unsafe long* cpk(std.fe* s, ulong _Count)
    {
        if (_Count > 2305843009213693951uL)
        {
            brw();
        }
        ulong num = _Count * 8;
        if (num >= 4096)
        {
            return (long*)buo(num);
        }
        if (num != 0)
        {
            return (long*)@new(num);
        }
        return (long*)0L;
    }

    /// <summary>
    /// Allocates 4-byte uints, with the same bound and split as cpj.
    /// </summary>
    internal static unsafe uint* cpl(std.ff* s, ulong _Count)
    {
        if (_Count > 4611686018427387903L)
        {
            brw();
        }
        ulong num = _Count * 4;
        if (num >= 4096)
        {
            return (uint*)buo(num);
        }
        if (num != 0)
        {
            return (uint*)@new(num);
        }
        return (uint*)0L;
    }

    /// <summary>
    /// Allocates 2-byte ushorts. The bound of 9223372036854775807 keeps count * 2 within a ulong,
    /// and 2048 elements reach the 4096 threshold.
    /// </summary>
    internal static unsafe ushort* cpm(std.fg* s, ulong _Count)
    {
        if (_Count > 9223372036854775807L)
        {
            brw();
        }
        ulong num = _Count * 2;
        if (num >= 4096)
        {
            return (ushort*)buo(num);
        }
        if (num != 0)
        {
            return (ushort*)@new(num);
        }
        return (ushort*)0L;
    }

    /// <summary>
    /// Allocates 2-byte shorts, with the same bound and split as cpm.
    /// </summary>
    internal static unsafe short* cpn(std.fh* s, ulong _Count)
    {
        if (_Count > 9223372036854775807L)
        {
            brw();
        }
        ulong num = _Count * 2;
        if (num >= 4096)
        {
            return (short*)buo(num);
        }
        if (num != 0)
        {
            return (short*)@new(num);
        }
        return (short*)0L;
    }

    /// <summary>
    /// Allocates 4-byte ints, with the same bound and split as cpj.
    /// </summary>
    internal static unsafe int* cpo(std.fi* s, ulong _Count)
    {
        if (_Count > 4611686018427387903L)
        {
            brw();
        }
        ulong num = _Count * 4;
        if (num >= 4096)
        {
            return (int*)buo(num);
        }
        if (num != 0)
        {
            return (int*)@new(num);
        }
        return (int*)0L;
    }

    internal static unsafe char* cpp(std.cf* s, ulong _Count)
    {
        if (_Count > 9223372036854775807L)
        {
            brw();
        }
        ulong num = _Count * 2;
        if (num >= 4096)
        {
            return (char*)buo(num);
        }
        if (num != 0)
        {
            return (char*)@new(num);
        }
        return (char*)0L;
    }

    /// <summary>
    /// Reads the pointer stored at the iterator slot. cpw through crd do the same for other element
    /// types.
    /// </summary>
    internal static unsafe std.eo* cpr(std.eo** _It)
    {
        return (std.eo*)(*(long*)_It);
    }

    internal static unsafe char* cpw(char** _Val)
    {
        return (char*)(*(long*)_Val);
    }

    internal static unsafe byte* cpx(byte* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe byte* cqa(byte** _Val)
    {
        return (byte*)(*(long*)_Val);
    }

    internal static unsafe double* cqc(double* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe double* cqf(double** _Val)
    {
        return (double*)(*(long*)_Val);
    }

    internal static unsafe float* cqg(float* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe float* cqj(float** _Val)
    {
        return (float*)(*(long*)_Val);
    }

    internal static unsafe long* cqk(long* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe long* cqn(long** _Val)
    {
        return (long*)(*(long*)_Val);
    }

    internal static unsafe uint* cqo(uint* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe uint* cqr(uint** _Val)
    {
        return (uint*)(*(long*)_Val);
    }

    internal static unsafe ushort* cqs(ushort* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe ushort* cqv(ushort** _Val)
    {
        return (ushort*)(*(long*)_Val);
    }

    internal static unsafe short* cqw(short* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe short* cqz(short** _Val)
    {
        return (short*)(*(long*)_Val);
    }

    internal static unsafe int* cra(int* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe int* crd(int** _Val)
    {
        return (int*)(*(long*)_Val);
    }

    internal static unsafe char** cre(char** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Byte size for 24-byte elements with the cpf bound. For example, 3 gives 72.
    /// </summary>
    internal static ulong crf(ulong _Count)
    {
        if (_Count > 768614336404564650uL)
        {
            brw();
        }
        return _Count * 24;
    }

    /// <summary>
    /// Byte elements need no scaling or bound, so the count is returned as is.
    /// </summary>
    internal static ulong crg(ulong _Count)
    {
        return _Count;
    }

    /// <summary>
    /// Byte size for 32-byte elements with the cph bound. For example, 4 gives 128.
    /// </summary>
    internal static ulong crh(ulong _Count)
    {
        if (_Count > 576460752303423487uL)
        {
            brw();
        }
        return _Count * 32;
    }

    /// <summary>
    /// Byte size for 4-byte elements. For example, 10 gives 40.
    /// </summary>
    internal static ulong cri(ulong _Count)
    {
        if (_Count > 4611686018427387903L)
        {
            brw();
        }
        return _Count * 4;
    }

    /// <summary>
    /// Byte size for 2-byte elements. For example, 10 gives 20.
    /// </summary>
    internal static ulong crj(ulong _Count)
    {
        if (_Count > 9223372036854775807L)
        {
            brw();
        }
        return _Count * 2;
    }

    internal static unsafe std.eo* crk(std.eo* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.eo* crn(std.eo* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Ignores the allocator and builds the element at _Ptr from s through cam.
    /// </summary>
    internal static unsafe void cro(std.ez* __unnamed000, std.eo* _Ptr, std.eo* s)
    {
        cam(_Ptr, s);
    }

    internal static unsafe char* crp(char* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies one 2-byte char into the slot at _Ptr; the allocator argument is not used.
    /// </summary>
    internal static unsafe void crq(std.cf* __unnamed000, char* _Ptr, char* s)
    {
        *(short*)_Ptr = *(short*)s;
    }

    internal static unsafe byte* crr(byte* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void crs(std.fa* __unnamed000, byte* _Ptr, byte* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe std.br* crt(std.br* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Builds a std.br at _Ptr from s through cbw, ignoring the allocator.
    /// </summary>
    internal static unsafe void cru(std.fb* __unnamed000, std.br* _Ptr, std.br* s)
    {
        cbw(_Ptr, s);
    }

    internal static unsafe double* crv(double* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void crw(std.fc* __unnamed000, double* _Ptr, double* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe float* crx(float* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void cry(std.fd* __unnamed000, float* _Ptr, float* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe long* crz(long* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void csa(std.fe* __unnamed000, long* _Ptr, long* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe uint* csb(uint* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies the 4 bytes as int, which carries the same bits as the uint.
    /// </summary>
    internal static unsafe void csc(std.ff* __unnamed000, uint* _Ptr, uint* s)
    {
        *(int*)_Ptr = *(int*)s;
    }

    internal static unsafe ushort* csd(ushort* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void cse(std.fg* __unnamed000, ushort* _Ptr, ushort* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe short* csf(short* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void csg(std.fh* __unnamed000, short* _Ptr, short* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe int* csh(int* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void csi(std.fi* __unnamed000, int* _Ptr, int* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe std.fa* csj(std.fa* s, std.fa* _Al)
    {
        return s;
    }

    internal static unsafe std.cf* csk(std.cf* s, std.cf* _Al)
    {
        return s;
    }

    [SpecialName]
    internal static unsafe std.fa* chh(std.fa* s, std.fa* other)
    {
        return s;
    }

    internal static unsafe std.eo* csl(std.eo* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Ignores the allocator and passes _Ptr and s to dzc.
    /// </summary>
    internal static unsafe void csm(std.ez* __unnamed000, std.eo* _Ptr, std.eo* s)
    {
        dzc(_Ptr, s);
    }

    /// <summary>
    /// Reads the first 8 bytes of s and calls ccf only when they are nonzero, so a zeroed s skips
    /// the call.
    /// </summary>
    internal static unsafe void csq(std.hd* s)
    {
        ulong num = *(ulong*)s;
        if (num != 0)
        {
            ccf(num);
        }
    }

    /// <summary>
    /// Capacities above 9223372036854775807 are sent to cir before cis receives the value.
    /// </summary>
    internal static unsafe void csr(std.eo* s, ulong _Newcapacity)
    {
        if (_Newcapacity > 9223372036854775807L)
        {
            cir();
        }
        cis(s, _Newcapacity);
    }

    internal static unsafe std.fa* css(std.fa* _Arg)
    {
        return _Arg;
    }

    internal static unsafe byte** cst(byte** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.fa* csv(std.fa* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Exchange: stores the new 8-byte value and returns the old one. If *_Val held A and *_New_val
    /// holds B, *_Val becomes B and A is returned.
    /// </summary>
    internal static unsafe byte* csw(byte** _Val, void** _New_val)
    {
        long result = *(long*)_Val;
        *(long*)_Val = *(long*)_New_val;
        return (byte*)result;
    }

    internal static unsafe byte** csy(byte** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, ae.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Returns the same pointer as GetDotNetInvoker; no new invoker is made.
    /// </summary>
    internal static unsafe DotNetInvokerNS.IDotNetInvoker* CreateDotNetInvoker()
    {
        return GetDotNetInvoker();
    }

    /// <summary>
    /// Hands over the stored pointer and zeroes the slot. A later ctk on the same s then passes
    /// null to dkx instead of the block that was handed over.
    /// </summary>
    internal static unsafe sbyte* cti(msclr.interop.details.hu* s)
    {
        long num = *(long*)s;
        *(long*)s = 0L;
        return (sbyte*)num;
    }

    /// <summary>
    /// Reads the stored pointer without giving up the slot.
    /// </summary>
    internal static unsafe sbyte* ctj(msclr.interop.details.hu* s)
    {
        return (sbyte*)(*(long*)s);
    }

    /// <summary>
    /// Frees the stored block with dkx but leaves its address in s, so ctk must run only once per
    /// block.
    /// </summary>
    internal static unsafe void ctk(msclr.interop.details.hu* s)
    {
        dkx((void*)(*(long*)s));
    }

    /// <summary>
    /// Stores a fresh dky block of _size bytes in the first 8 bytes of s, replacing whatever
    /// pointer was there. ctk frees it with dkx, and cti passes it on.
    /// </summary>
    internal static unsafe msclr.interop.details.hu* ctl(msclr.interop.details.hu* s, ulong _size)
    {
        *(long*)s = (long)dky(_size);
        return s;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, x.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, z.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, r.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Routes an array by rank. Only rank 1 and rank 2 are converted; any other rank leaves
    /// pPBValue untouched. The cast throws InvalidCastException if objValue is not an Array, and a
    /// null objValue throws NullReferenceException.
    /// </summary>
    internal static unsafe void ArrayToPBValueByRank(object objValue, DotNetNS.IPBValue* pPBValue)
    {
        Array array = (Array)objValue;
        if (1 == array.Rank)
        {
            OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (2 == array.Rank)
        {
            TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
    }

    internal static unsafe void OneDimensionalArrayToPBValue(object objValue, DotNetNS.IPBValue* pPBValue)
    {
        // Dispatch compares GetType exactly, so only these exact array types match. An enum array
        // such as DayOfWeek[] is not int[], and an object[] holding strings is not string[]; both
        // leave pPBValue unchanged. Nullable and plain forms are different types, so int?[] and
        // int[] reach different converters.
        Type type = objValue.GetType();
        if (type == typeof(DateTime?[]))
        {
            NullableDateTimeOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte?[]))
        {
            NullableByteOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte[]))
        {
            ByteOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte[][]))
        {
            // A jagged byte[][] has rank 1 and arrives here as an array of byte blobs; no other
            // jagged array type is listed.
            ByteArrayOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(char?[]))
        {
            NullableCharOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(short?[]))
        {
            NullableInt16OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ushort?[]))
        {
            NullableUInt16OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(int?[]))
        {
            NullableInt32OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(uint?[]))
        {
            NullableUInt32OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(long?[]))
        {
            NullableInt64OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ulong?[]))
        {
            NullableUInt64OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(float?[]))
        {
            NullableSingleOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(double?[]))
        {
            NullableDoubleOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(decimal?[]))
        {
            NullableDecimalOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(string[]))
        {
            StringOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(bool?[]))
        {
            NullableBooleanOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(DateTime[]))
        {
            DateTimeOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(char[]))
        {
            CharOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(short[]))
        {
            Int16OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ushort[]))
        {
            UInt16OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(int[]))
        {
            Int32OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(uint[]))
        {
            UInt32OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(long[]))
        {
            Int64OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ulong[]))
        {
            UInt64OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(float[]))
        {
            SingleOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(double[]))
        {
            DoubleOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(decimal[]))
        {
            DecimalOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(bool[]))
        {
            BooleanOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
    }

    /// <summary>
    /// This is the two-dimensional counterpart of OneDimensionalArrayToPBValue. byte[,][] is a 2-D grid of blobs, not a 3-D
    /// array. Unlisted element types fall through with no conversion.
    /// </summary>
    internal static unsafe void TwoDimensionalArrayToPBValue(object objValue, DotNetNS.IPBValue* pPBValue)
    {
        // Only rectangular [,] arrays of the listed element types match. Since every test is an
        // exact type equality, the order of the tests never changes which converter runs.
        Type type = objValue.GetType();
        if (type == typeof(DateTime?[,]))
        {
            NullableDateTimeTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte?[,]))
        {
            NullableByteTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte[,][]))
        {
            ByteArrayTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(char?[,]))
        {
            NullableCharTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(short?[,]))
        {
            NullableInt16TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ushort?[,]))
        {
            NullableUInt16TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(int?[,]))
        {
            NullableInt32TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(uint?[,]))
        {
            NullableUInt32TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(long?[,]))
        {
            NullableInt64TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ulong?[,]))
        {
            NullableUInt64TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(float?[,]))
        {
            NullableSingleTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(double?[,]))
        {
            NullableDoubleTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(decimal?[,]))
        {
            NullableDecimalTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(string[,]))
        {
            StringTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(bool?[,]))
        {
            NullableBooleanTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(DateTime[,]))
        {
            DateTimeTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte[,]))
        {
            ByteTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(char[,]))
        {
            CharTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(short[,]))
        {
            Int16TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ushort[,]))
        {
            UInt16TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(int[,]))
        {
            Int32TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(uint[,]))
        {
            UInt32TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(long[,]))
        {
            Int64TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ulong[,]))
        {
            UInt64TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(float[,]))
        {
            SingleTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(double[,]))
        {
            DoubleTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(decimal[,]))
        {
            DecimalTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(bool[,]))
        {
            BooleanTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
    }

    /// <summary>
    /// Wraps objValue in a new CDotNetObjectReal, records type.FullName and type.Assembly.Location,
    /// and registers the wrapper to get its handle. A null objValue or null type returns 0 and
    /// registers nothing.
    /// </summary>
    internal static ulong NewObjectHandle(object objValue, Type type)
    {
        if (null != objValue && null != type)
        {
            DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = new DotNetInvokerNS.CDotNetObjectReal();
            cDotNetObjectReal.SetDotNetClass(objValue);
            cDotNetObjectReal.SetClassName(type.FullName);
            cDotNetObjectReal.SetAssemblyPath(type.Assembly.Location);
            ulong num = DotNetInvokerNS.CRealInstanceManager.Add(cDotNetObjectReal);
            DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal2;
            // In the default app domain, a second wrapper created through CAppDomainContext with
            // flag 1 receives the handle and the local wrapper through
            // TransferRealObjectToAppDomain. The returned handle still names the local wrapper in
            // CRealInstanceManager.
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                cDotNetObjectReal2 = DotNetInvokerNS.CAppDomainContext.GetInstance().CreateInstanceAndUnwrap<DotNetInvokerNS.CDotNetObjectReal>(1);
                cDotNetObjectReal2.SetIsUseAppDomain(1);
                cDotNetObjectReal2.TransferRealObjectToAppDomain(num, cDotNetObjectReal);
            }
            return num;
        }
        return 0uL;
    }

    /// <summary>
    /// Element address for 24-byte elements: base + _Pos * 24, so _Pos 2 gives base + 48. There is
    /// no bound check.
    /// </summary>
    internal static unsafe std.eo* cyw(std.et* s, ulong _Pos)
    {
        return (std.eo*)((long)(_Pos * 24) + *(long*)s);
    }

    internal static unsafe void cyx(std.et* s, std.eo* _Val)
    {
        czv(s, _Val);
    }

    /// <summary>
    /// Char element address: _Pos 5 gives base + 10.
    /// </summary>
    internal static unsafe char* cyy(std.ep* s, ulong _Pos)
    {
        return (char*)((long)(_Pos * 2) + *(long*)s);
    }

    internal static unsafe void cyz(std.ep* s, char* _Val)
    {
        czx(s, _Val);
    }

    internal static unsafe void dze(std.ep* s, char* _Val)
    {
        czy(s, _Val);
    }

    /// <summary>
    /// Byte element address: base + _Pos with no scaling.
    /// </summary>
    internal static unsafe byte* cza(std.eo* s, ulong _Pos)
    {
        return (byte*)(*(long*)s + (long)_Pos);
    }

    internal static unsafe void czb(std.eo* s, byte* _Val)
    {
        daa(s, _Val);
    }

    internal static unsafe void dzf(std.eo* s, byte* _Val)
    {
        dab(s, _Val);
    }

    /// <summary>
    /// 32-byte element address: _Pos 3 gives base + 96.
    /// </summary>
    internal static unsafe std.br* czc(std.eq* s, ulong _Pos)
    {
        return (std.br*)((long)(_Pos * 32) + *(long*)s);
    }

    internal static unsafe void dzg(std.eq* s, std.br* _Val)
    {
        dae(s, _Val);
    }

    /// <summary>
    /// 8-byte element address. The accessors below use 4 for floats, uints and ints and 2 for
    /// ushorts and shorts.
    /// </summary>
    internal static unsafe double* cze(std.es* s, ulong _Pos)
    {
        return (double*)((long)(_Pos * 8) + *(long*)s);
    }

    internal static unsafe void czf(std.es* s, double* _Val)
    {
        dag(s, _Val);
    }

    internal static unsafe void dzh(std.es* s, double* _Val)
    {
        dah(s, _Val);
    }

    internal static unsafe float* czg(std.er* s, ulong _Pos)
    {
        return (float*)((long)(_Pos * 4) + *(long*)s);
    }

    internal static unsafe void czh(std.er* s, float* _Val)
    {
        daj(s, _Val);
    }

    internal static unsafe void dzi(std.er* s, float* _Val)
    {
        dak(s, _Val);
    }

    internal static unsafe long* czi(std.en* s, ulong _Pos)
    {
        return (long*)((long)(_Pos * 8) + *(long*)s);
    }

    internal static unsafe void czj(std.en* s, long* _Val)
    {
        dam(s, _Val);
    }

    internal static unsafe void dzj(std.en* s, long* _Val)
    {
        dan(s, _Val);
    }

    internal static unsafe uint* czk(std.em* s, ulong _Pos)
    {
        return (uint*)((long)(_Pos * 4) + *(long*)s);
    }

    internal static unsafe void czl(std.em* s, uint* _Val)
    {
        dap(s, _Val);
    }

    internal static unsafe void dzk(std.em* s, uint* _Val)
    {
        daq(s, _Val);
    }

    internal static unsafe ushort* czm(std.ek* s, ulong _Pos)
    {
        return (ushort*)((long)(_Pos * 2) + *(long*)s);
    }

    internal static unsafe void czn(std.ek* s, ushort* _Val)
    {
        das(s, _Val);
    }

    internal static unsafe void dzl(std.ek* s, ushort* _Val)
    {
        dat(s, _Val);
    }

    internal static unsafe short* czo(std.ej* s, ulong _Pos)
    {
        return (short*)((long)(_Pos * 2) + *(long*)s);
    }

    internal static unsafe void czp(std.ej* s, short* _Val)
    {
        dav(s, _Val);
    }

    internal static unsafe void dzm(std.ej* s, short* _Val)
    {
        daw(s, _Val);
    }

    internal static unsafe int* czq(std.el* s, ulong _Pos)
    {
        return (int*)((long)(_Pos * 4) + *(long*)s);
    }

    internal static unsafe void czr(std.el* s, int* _Val)
    {
        day(s, _Val);
    }

    internal static unsafe void dzn(std.el* s, int* _Val)
    {
        daz(s, _Val);
    }

    /// <summary>
    /// Empty body: nothing is copied from _Right.
    /// </summary>
    internal static unsafe void czt(std.br* s, std.br* _Right)
    {
    }

    internal static unsafe char* czw(char* _Arg)
    {
        return _Arg;
    }

    internal static unsafe byte* czz(byte* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.br* dac(std.br* _Arg)
    {
        return _Arg;
    }

    internal static unsafe double* daf(double* _Arg)
    {
        return _Arg;
    }

    internal static unsafe float* dai(float* _Arg)
    {
        return _Arg;
    }

    internal static unsafe long* dal(long* _Arg)
    {
        return _Arg;
    }

    internal static unsafe uint* dao(uint* _Arg)
    {
        return _Arg;
    }

    internal static unsafe ushort* dar(ushort* _Arg)
    {
        return _Arg;
    }

    internal static unsafe short* dau(short* _Arg)
    {
        return _Arg;
    }

    internal static unsafe int* dax(int* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.cf* dba(std.cf* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies one 8-byte char pointer.
    /// </summary>
    internal static unsafe void dbc(char** _Obj, char** s)
    {
        *(long*)_Obj = *(long*)s;
    }

    internal static unsafe std.cc* dbd(std.cc* _Val)
    {
        return _Val;
    }

    internal static unsafe std.cc* dbe(std.cc* _Val)
    {
        return _Val;
    }

    internal static unsafe std.eo* dbf(std.eo* _Arg)
    {
        return _Arg;
    }

    internal static unsafe char* dbi(char* _Arg)
    {
        return _Arg;
    }

    internal static unsafe char* dbl(char* _Arg)
    {
        return _Arg;
    }

    internal static unsafe byte* dbo(byte* _Arg)
    {
        return _Arg;
    }

    internal static unsafe byte* dbr(byte* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.br* dbu(std.br* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.br* dbx(std.br* _Arg)
    {
        return _Arg;
    }

    internal static unsafe double* dca(double* _Arg)
    {
        return _Arg;
    }

    internal static unsafe double* dcd(double* _Arg)
    {
        return _Arg;
    }

    internal static unsafe float* dcg(float* _Arg)
    {
        return _Arg;
    }

    internal static unsafe float* dcj(float* _Arg)
    {
        return _Arg;
    }

    internal static unsafe long* dcm(long* _Arg)
    {
        return _Arg;
    }

    internal static unsafe long* dcp(long* _Arg)
    {
        return _Arg;
    }

    internal static unsafe uint* dcs(uint* _Arg)
    {
        return _Arg;
    }

    internal static unsafe uint* dcv(uint* _Arg)
    {
        return _Arg;
    }

    internal static unsafe ushort* dcy(ushort* _Arg)
    {
        return _Arg;
    }

    internal static unsafe ushort* ddb(ushort* _Arg)
    {
        return _Arg;
    }

    internal static unsafe short* dde(short* _Arg)
    {
        return _Arg;
    }

    internal static unsafe short* ddh(short* _Arg)
    {
        return _Arg;
    }

    internal static unsafe int* ddk(int* _Arg)
    {
        return _Arg;
    }

    internal static unsafe int* ddn(int* _Arg)
    {
        return _Arg;
    }

    internal static unsafe char** ddq(char** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Empty bodies: the element range passed in is left as it is, down to dej.
    /// </summary>
    internal static unsafe void ddr(std.ep* s, char* first, char* last)
    {
    }

    internal static unsafe void ddt(std.eo* s, byte* first, byte* last)
    {
    }

    internal static unsafe void ddv(std.eq* s, std.br* first, std.br* last)
    {
    }

    internal static unsafe void ddx(std.es* s, double* first, double* last)
    {
    }

    internal static unsafe void ddz(std.er* s, float* first, float* last)
    {
    }

    internal static unsafe void deb(std.en* s, long* first, long* last)
    {
    }

    internal static unsafe void ded(std.em* s, uint* first, uint* last)
    {
    }

    internal static unsafe void def(std.ek* s, ushort* first, ushort* last)
    {
    }

    internal static unsafe void deh(std.ej* s, short* first, short* last)
    {
    }

    internal static unsafe void dej(std.el* s, int* first, int* last)
    {
    }

    /// <summary>
    /// Ignores the allocator and builds the element at _Ptr from s through cam, like cro.
    /// </summary>
    internal static unsafe void del(std.ez* __unnamed000, std.eo* _Ptr, std.eo* s)
    {
        cam(_Ptr, s);
    }

    internal static unsafe void dem(char* _Obj, char* s)
    {
        *(short*)_Obj = *(short*)s;
    }

    internal static unsafe void den(std.cf* __unnamed000, char* _Ptr, char* s)
    {
        *(short*)_Ptr = *(short*)s;
    }

    /// <summary>
    /// Reads the char pointer stored at _It. dev, dfb, dfg, dfm, dfs, dfy, dge, dgk and dgq do the
    /// same for their types.
    /// </summary>
    internal static unsafe char* dep(char** _It)
    {
        return (char*)(*(long*)_It);
    }

    internal static unsafe void deq(char* _Obj, char* s)
    {
        *(short*)_Obj = *(short*)s;
    }

    internal static unsafe void der(std.cf* __unnamed000, char* _Ptr, char* s)
    {
        *(short*)_Ptr = *(short*)s;
    }

    internal static unsafe void des(byte* _Obj, byte* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void det(std.fa* __unnamed000, byte* _Ptr, byte* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe byte* dev(byte** _It)
    {
        return (byte*)(*(long*)_It);
    }

    internal static unsafe void dew(byte* _Obj, byte* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dex(std.fa* __unnamed000, byte* _Ptr, byte* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe std.br* dfb(std.br** _It)
    {
        return (std.br*)(*(long*)_It);
    }

    /// <summary>
    /// Builds a std.br at _Ptr from s through cbw, ignoring the allocator.
    /// </summary>
    internal static unsafe void dfc(std.fb* __unnamed000, std.br* _Ptr, std.br* s)
    {
        cbw(_Ptr, s);
    }

    internal static unsafe void dfd(double* _Obj, double* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dfe(std.fc* __unnamed000, double* _Ptr, double* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe double* dfg(double** _It)
    {
        return (double*)(*(long*)_It);
    }

    internal static unsafe void dfh(double* _Obj, double* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dfi(std.fc* __unnamed000, double* _Ptr, double* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe void dfj(float* _Obj, float* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dfk(std.fd* __unnamed000, float* _Ptr, float* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe float* dfm(float** _It)
    {
        return (float*)(*(long*)_It);
    }

    internal static unsafe void dfn(float* _Obj, float* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dfo(std.fd* __unnamed000, float* _Ptr, float* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe void dfp(long* _Obj, long* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dfq(std.fe* __unnamed000, long* _Ptr, long* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe long* dfs(long** _It)
    {
        return (long*)(*(long*)_It);
    }

    internal static unsafe void dft(long* _Obj, long* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dfu(std.fe* __unnamed000, long* _Ptr, long* s)
    {
        *_Ptr = *s;
    }

    /// <summary>
    /// Copies 4 bytes through int pointers, which leaves the uint bits unchanged.
    /// </summary>
    internal static unsafe void dfv(uint* _Obj, uint* s)
    {
        *(int*)_Obj = *(int*)s;
    }

    internal static unsafe void dfw(std.ff* __unnamed000, uint* _Ptr, uint* s)
    {
        *(int*)_Ptr = *(int*)s;
    }

    internal static unsafe uint* dfy(uint** _It)
    {
        return (uint*)(*(long*)_It);
    }

    internal static unsafe void dfz(uint* _Obj, uint* s)
    {
        *(int*)_Obj = *(int*)s;
    }

    internal static unsafe void dga(std.ff* __unnamed000, uint* _Ptr, uint* s)
    {
        *(int*)_Ptr = *(int*)s;
    }

    internal static unsafe void dgb(ushort* _Obj, ushort* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dgc(std.fg* __unnamed000, ushort* _Ptr, ushort* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe ushort* dge(ushort** _It)
    {
        return (ushort*)(*(long*)_It);
    }

    internal static unsafe void dgf(ushort* _Obj, ushort* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dgg(std.fg* __unnamed000, ushort* _Ptr, ushort* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe void dgh(short* _Obj, short* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dgi(std.fh* __unnamed000, short* _Ptr, short* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe short* dgk(short** _It)
    {
        return (short*)(*(long*)_It);
    }

    internal static unsafe void dgl(short* _Obj, short* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dgm(std.fh* __unnamed000, short* _Ptr, short* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe void dgn(int* _Obj, int* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dgo(std.fi* __unnamed000, int* _Ptr, int* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe int* dgq(int** _It)
    {
        return (int*)(*(long*)_It);
    }

    internal static unsafe void dgr(int* _Obj, int* s)
    {
        *_Obj = *s;
    }

    internal static unsafe void dgs(std.fi* __unnamed000, int* _Ptr, int* s)
    {
        *_Ptr = *s;
    }

    internal static unsafe char* dgt(char* _Val)
    {
        return _Val;
    }

    internal static unsafe byte* dgv(byte* _Val)
    {
        return _Val;
    }

    internal static unsafe std.br* dgx(std.br* _Val)
    {
        return _Val;
    }

    internal static unsafe double* dgz(double* _Val)
    {
        return _Val;
    }

    internal static unsafe float* dhb(float* _Val)
    {
        return _Val;
    }

    internal static unsafe long* dhd(long* _Val)
    {
        return _Val;
    }

    internal static unsafe uint* dhf(uint* _Val)
    {
        return _Val;
    }

    internal static unsafe ushort* dhh(ushort* _Val)
    {
        return _Val;
    }

    internal static unsafe short* dhj(short* _Val)
    {
        return _Val;
    }

    internal static unsafe int* dhl(int* _Val)
    {
        return _Val;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, u.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, o.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, w.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Returns the current value of dotNetInvoker, reinterpreted as an IDotNetInvoker pointer.
    /// Repeated calls give the same pointer while that field is unchanged.
    /// </summary>
    internal static unsafe DotNetInvokerNS.IDotNetInvoker* GetDotNetInvoker()
    {
        return (DotNetInvokerNS.IDotNetInvoker*)dotNetInvoker;
    }

    /// <summary>
    /// Always registers a new, empty assembly wrapper. The returned handle is what LoadAssembly and CreateInstance
    /// expect as nHandle.
    /// </summary>
    internal static unsafe ulong CreateAssembly(DotNetInvokerNS.CDotNetInvoker* s)
    {
        DotNetInvokerNS.CDotNetAssemblyReal cDotNetAssemblyReal = new DotNetInvokerNS.CDotNetAssemblyReal();
        return DotNetInvokerNS.CRealInstanceManager.Add(cDotNetAssemblyReal);
    }

    /// <summary>
    /// Removes the handle from CRealInstanceManager without any app-domain step, unlike
    /// DestroyObject.
    /// </summary>
    internal static unsafe void DestroyAssembly(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle)
    {
        DotNetInvokerNS.CRealInstanceManager.Remove(nHandle);
    }

    /// <summary>
    /// Loads a library into the assembly wrapper named by nHandle, which CreateAssembly supplies.
    /// It returns Load's result, or -1 when the handle is unknown, in which case nothing is loaded.
    /// </summary>
    internal static unsafe int LoadAssembly(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpLibraryPath, int bIsAppdomain)
    {
        int num = -1;
        DotNetInvokerNS.CDotNetAssemblyReal cDotNetAssemblyReal = (DotNetInvokerNS.CDotNetAssemblyReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetAssemblyReal)
        {
            // If the stored wrapper was made for the other app-domain mode, a new wrapper is
            // created through CAppDomainContext for bIsAppdomain and stored under the same handle,
            // so the caller's handle stays valid. The old wrapper is dropped without being loaded.
            if (cDotNetAssemblyReal.GetIsUseAppDomain() != bIsAppdomain)
            {
                cDotNetAssemblyReal = DotNetInvokerNS.CAppDomainContext.GetInstance().CreateInstanceAndUnwrap<DotNetInvokerNS.CDotNetAssemblyReal>(bIsAppdomain);
                cDotNetAssemblyReal.SetIsUseAppDomain(bIsAppdomain);
                DotNetInvokerNS.CRealInstanceManager.Set(nHandle, cDotNetAssemblyReal);
            }
            num = cDotNetAssemblyReal.Load(lpLibraryPath);
            // This runs after Load, so the wrapper passed through TransferRealObjectToAppDomain
            // under nHandle is the loaded one. The transfer helper is always made with flag 1.
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = DotNetInvokerNS.CAppDomainContext.GetInstance().CreateInstanceAndUnwrap<DotNetInvokerNS.CDotNetObjectReal>(1);
                cDotNetObjectReal.SetIsUseAppDomain(1);
                cDotNetObjectReal.TransferRealObjectToAppDomain(nHandle, cDotNetAssemblyReal);
            }
        }
        return num;
    }

    /// <summary>
    /// Needs an assembly handle from CreateAssembly and LoadAssembly, plus an object handle from
    /// CreateObject. If either lookup gives null, it returns -1 and creates nothing.
    /// </summary>
    internal static unsafe int CreateInstance(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpClassName, ulong nDotNetObjectHandle, DotNetNS.IPBArgumentList* pArgList)
    {
        int num = -1;
        DotNetInvokerNS.CDotNetAssemblyReal cDotNetAssemblyReal = (DotNetInvokerNS.CDotNetAssemblyReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nDotNetObjectHandle);
        if (null != cDotNetAssemblyReal && null != cDotNetObjectReal)
        {
            // The object wrapper is remade to match the assembly wrapper's app-domain flag,
            // because the assembly wrapper creates the instance into it. For example, an assembly
            // with flag 1 and an object with flag 0 gets a new object wrapper for flag 1, stored
            // under the same nDotNetObjectHandle.
            if (cDotNetAssemblyReal.GetIsUseAppDomain() != cDotNetObjectReal.GetIsUseAppDomain())
            {
                cDotNetObjectReal = DotNetInvokerNS.CAppDomainContext.GetInstance().CreateInstanceAndUnwrap<DotNetInvokerNS.CDotNetObjectReal>(cDotNetAssemblyReal.GetIsUseAppDomain());
                cDotNetObjectReal.SetIsUseAppDomain(cDotNetAssemblyReal.GetIsUseAppDomain());
                DotNetInvokerNS.CRealInstanceManager.Set(nDotNetObjectHandle, cDotNetObjectReal);
            }
            num = cDotNetAssemblyReal.CreateInstance(lpClassName, cDotNetObjectReal, pArgList);
            // After creation, and only in the default app domain, the filled object wrapper is
            // transferred under nDotNetObjectHandle.
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal2 = DotNetInvokerNS.CAppDomainContext.GetInstance().CreateInstanceAndUnwrap<DotNetInvokerNS.CDotNetObjectReal>(1);
                cDotNetObjectReal2.SetIsUseAppDomain(1);
                cDotNetObjectReal2.TransferRealObjectToAppDomain(nDotNetObjectHandle, cDotNetObjectReal);
            }
        }
        return num;
    }

    /// <summary>
    /// An unknown handle writes nothing to *pErrorText, so the caller's earlier value remains.
    /// </summary>
    internal static unsafe void GetAssemblyErrorText(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char** pErrorText)
    {
        DotNetInvokerNS.CDotNetAssemblyReal cDotNetAssemblyReal = (DotNetInvokerNS.CDotNetAssemblyReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetAssemblyReal)
        {
            cDotNetAssemblyReal.GetErrorText(pErrorText);
        }
    }

    /// <summary>
    /// Registers an empty object wrapper. Its handle is the nDotNetObjectHandle that CreateInstance
    /// fills and that the property and registration calls below address.
    /// </summary>
    internal static unsafe ulong CreateObject(DotNetInvokerNS.CDotNetInvoker* s)
    {
        return DotNetInvokerNS.CRealInstanceManager.Add(new DotNetInvokerNS.CDotNetObjectReal());
    }

    /// <summary>
    /// Wrappers with a nonzero app-domain flag first remove their counterpart in the other domain.
    /// The handle is removed from CRealInstanceManager in every case, even when the lookup found
    /// nothing.
    /// </summary>
    internal static unsafe void DestroyObject(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle)
    {
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal && 0 != cDotNetObjectReal.GetIsUseAppDomain())
        {
            cDotNetObjectReal.RemoveDomainRealObject(nHandle);
        }
        DotNetInvokerNS.CRealInstanceManager.Remove(nHandle);
    }

    /// <summary>
    /// Returns -1 for an unknown handle. Otherwise the wrapper's own result is returned, with
    /// nHandle passed along next to the native object and the ID.
    /// </summary>
    internal static unsafe int RegisterObject(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, ulong nNativeObject, char* lpRegisterID)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.RegisterObject(nHandle, nNativeObject, lpRegisterID);
        }
        return result;
    }

    /// <summary>
    /// Returns -1 for an unknown handle; otherwise the wrapper's result for lpRegisterID.
    /// </summary>
    internal static unsafe int UnRegisterObject(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpRegisterID)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.UnRegisterObject(lpRegisterID);
        }
        return result;
    }

    /// <summary>
    /// Property setters and getters share one shape: look up the object wrapper, return -1 if it is
    /// missing, and otherwise return the wrapper's result.
    /// </summary>
    internal static unsafe int SetProperty(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpPropertyName, DotNetNS.IPBValue* pValue)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.SetProperty(lpPropertyName, pValue);
        }
        return result;
    }

    internal static unsafe int SetOneDimensionalArrayProperty(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpPropertyName, int nIndex, DotNetNS.IPBValue* pValue)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.SetOneDimensionalArrayProperty(lpPropertyName, nIndex, pValue);
        }
        return result;
    }

    /// <summary>
    /// *ppReturnValue is written only by the wrapper. With an unknown handle it keeps its old value
    /// and -1 comes back.
    /// </summary>
    internal static unsafe int GetOneDimensionalArrayProperty(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpPropertyName, int nIndex, DotNetNS.IPBValue** ppReturnValue)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.GetOneDimensionalArrayProperty(lpPropertyName, nIndex, ppReturnValue);
        }
        return result;
    }

    internal static unsafe int SetTwoDimensionalArrayProperty(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpPropertyName, int nFirstIndex, int nSecondIndex, DotNetNS.IPBValue* pValue)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.SetTwoDimensionalArrayProperty(lpPropertyName, nFirstIndex, nSecondIndex, pValue);
        }
        return result;
    }

    /// <summary>
    /// Two-index form of the getter; as with the one-index form, *ppReturnValue is untouched and -1
    /// comes back for an unknown handle.
    /// </summary>
    internal static unsafe int GetTwoDimensionalArrayProperty(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpPropertyName, int nFirstIndex, int nSecondIndex, DotNetNS.IPBValue** ppReturnValue)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.GetTwoDimensionalArrayProperty(lpPropertyName, nFirstIndex, nSecondIndex, ppReturnValue);
        }
        return result;
    }

    internal static unsafe void GetObjectErrorText(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char** pErrorText)
    {
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            cDotNetObjectReal.GetErrorText(pErrorText);
        }
    }

    /// <summary>
    /// Takes an object handle, not an assembly handle, and reads that wrapper's assembly path. An
    /// unknown handle writes nothing.
    /// </summary>
    internal static unsafe void GetAssemblyPath(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char** pAssemblyPath)
    {
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            cDotNetObjectReal.GetAssemblyPath(pAssemblyPath);
        }
    }

    /// <summary>
    /// Reads the object wrapper's class name. An unknown handle writes nothing.
    /// </summary>
    internal static unsafe void GetClassName(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char** pClassName)
    {
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            cDotNetObjectReal.GetClassName(pClassName);
        }
    }

    /// <summary>
    /// Acts on the single CAppDomainContext instance rather than on any handle.
    /// </summary>
    internal static unsafe void UnloadAppDomain(DotNetInvokerNS.CDotNetInvoker* s)
    {
        DotNetInvokerNS.CAppDomainContext.GetInstance().UnLoad();
    }

    /// <summary>
    /// Calls the wrapper's CleanUp but keeps the handle registered. DestroyObject is the call that
    /// removes it.
    /// </summary>
    internal static unsafe void CleanUp(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle)
    {
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            cDotNetObjectReal.CleanUp();
        }
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, h.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, j.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, aa.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, k.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, l.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, f.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, ad.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Widens count to ulong and forwards to the ulong overload. Because the widening is a plain
    /// cast, count must be 0 or more.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static unsafe void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
    {
        __ehvec_dtor(ptr, size, (ulong)count, destructor);
    }

    /// <summary>
    /// Always throws ModuleLoadExceptionHandlerException carrying both the original and the nested
    /// exception, so it never returns normally.
    /// </summary>
    internal static void diu(Exception innerException, Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Always throws ModuleLoadException with the given message.
    /// </summary>
    internal static void div(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }

    internal static void div(string errorMessage, Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds handler to b.ModuleUninitializer._ModuleUninitializer. djs uses it to register djx.
    /// </summary>
    internal static void diw(EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// __scrt_native_dllmain_reason values 0 and 1 give false; any other value gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        return __scrt_native_dllmain_reason switch
        {
            0u => false,
            1u => false,
            _ => true,
        };
    }

    /// <summary>
    /// Ignores cookie and always returns 0.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int dja(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when djb() holds and bob is false, or when djc() holds, boh is false and native startup
    /// is still __scrt_uninitialized. djv clears bob and boh, after which the result depends only
    /// on djb, djc and the startup state.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool djd()
    {
        return (djb() && !bob) || (djc() && !boh && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_uninitialized);
    }

    /// <summary>
    /// Reports bnz as it stands.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool dje()
    {
        return bnz;
    }

    /// <summary>
    /// djg through djm each put one load-state field back to its starting value: 0, false or
    /// NotStarted.
    /// </summary>
    internal static void djg()
    {
        bod = 0;
    }

    internal static void djh()
    {
        bnu = 0;
    }

    internal static void dji()
    {
        bof = false;
    }

    internal static void djj()
    {
        bog = b.Progress.NotStarted;
    }

    internal static void djk()
    {
        bnw = b.Progress.NotStarted;
    }

    internal static void djl()
    {
        boi = b.Progress.NotStarted;
    }

    internal static void djm()
    {
        bny = b.Progress.NotStarted;
    }

    /// <summary>
    /// Stores the default-appdomain failure text before calling djf, so a failure raised while djf
    /// runs can be reported with this text through dkc.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe void djo(b.LanguageSupport* languageSupport)
    {
        dkd((nl*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        djf();
    }

    /// <summary>
    /// Sets the failure text first, then registers djx for unload through diw, so a failure during
    /// registration reports the registration message.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void djs(b.LanguageSupport* languageSupport)
    {
        dkd((nl*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        diw(new EventHandler(djx));
    }

    /// <summary>
    /// Runs _app_exit_callback; djx and djy call this before djw.
    /// </summary>
    [SecurityCritical]
    internal static void dju()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback and clears bob. If boe is set, it calls _cexit, returns native startup
    /// to __scrt_uninitialized and clears boe. It clears boh last and always returns 0; cookie is
    /// ignored.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int djv(void* cookie)
    {
        _exit_callback();
        bob = false;
        if (boe)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_uninitialized;
            boe = false;
        }
        boh = false;
        return 0;
    }

    /// <summary>
    /// Runs the exit work only when bod is nonzero and this call is the first to change bnu from 0
    /// to 1. It lowers boc before dju and calls djw afterwards only if that decrement reached 0.
    /// For example, with boc at 2 it becomes 1 and djw is skipped; with boc at 1 it becomes 0 and
    /// djw runs.
    /// </summary>
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void djx(object sender, EventArgs e)
    {
        if (bod != 0 && Interlocked.Exchange(ref bnu, 1) == 0)
        {
            bool num = Interlocked.Decrement(ref boc) == 0;
            dju();
            if (num)
            {
                djw();
            }
        }
    }

    /// <summary>
    /// Undoes the boc increment made by dkb after a failed load, running dju and, when the count
    /// reaches 0, djw. Any exception raised here is wrapped with the original innerException and
    /// thrown again by diu.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static unsafe void djy(b.LanguageSupport* languageSupport, Exception innerException)
    {
        try
        {
            bool num = Interlocked.Decrement(ref boc) == 0;
            dju();
            if (num)
            {
                djw();
            }
        }
        catch (Exception nestedException)
        {
            diu(innerException, nestedException);
        }
        catch
        {
            diu(innerException, null);
        }
    }

    /// <summary>
    /// Creates the message slot through dkf and returns the same pointer. dka is its counterpart.
    /// </summary>
    [SecurityCritical]
    internal static unsafe b.LanguageSupport* djz(b.LanguageSupport* languageSupport)
    {
        dkf((nl*)languageSupport);
        return languageSupport;
    }

    /// <summary>
    /// Frees the message handle through dke, which leaves the slot zeroed.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void dka(b.LanguageSupport* languageSupport)
    {
        dke((nl*)languageSupport);
    }

    /// <summary>
    /// Loads the module. It stores a generic failure message, raises boc, then runs djt; any
    /// failure is turned into ModuleLoadException with the message current at that moment.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static unsafe void dkb(b.LanguageSupport* languageSupport)
    {
        bool registeredForUnload = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            dkd((nl*)languageSupport, "The C++ module failed to load.\n");
            // The increment and registeredForUnload = true sit in the finally block of a
            // constrained region. A thread abort cannot land between them, so the catch blocks
            // know exactly whether boc was raised and must be undone.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref boc);
                registeredForUnload = true;
            }
            djt(languageSupport);
        }
        catch (Exception ex)
        {
            // The count is undone only if it was raised. div then throws using the message last
            // stored by dkd. If djy fails first, diu throws and div is not reached.
            if (registeredForUnload)
            {
                djy(languageSupport, ex);
            }
            div(dkc((nl*)languageSupport), ex);
        }
        catch
        {
            if (registeredForUnload)
            {
                djy(languageSupport, null);
            }
            div(dkc((nl*)languageSupport), null);
        }
    }

    /// <summary>
    /// Treats the first 8 bytes of unknwn_instance as a GCHandle and returns its target as a
    /// string. It needs a slot made by dkf and not yet freed by dke; a zeroed slot cannot be turned
    /// into a GCHandle.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string dkc(nl* unknwn_instance)
    {
        GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)unknwn_instance);
        return (string)gCHandle.Target;
    }

    /// <summary>
    /// Replaces the target of the stored GCHandle with neutralMessage. The handle itself stays the
    /// same, so dkc reads the newest text.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe nl* dkd(nl* unknwn_instance, string neutralMessage)
    {
        GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)unknwn_instance);
        gCHandle.Target = neutralMessage;
        return unknwn_instance;
    }

    /// <summary>
    /// Frees the GCHandle and zeroes the slot. After this, dkc and dkd on the same slot fail, and
    /// dke must not run twice.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void dke(nl* unknwn_instance)
    {
        GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)unknwn_instance);
        gCHandle.Free();
        *(long*)unknwn_instance = 0L;
    }

    /// <summary>
    /// Allocates a GCHandle whose target is null and stores its value in the first 8 bytes. It must
    /// come before dkd and dkc.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe nl* dkf(nl* unknwn_instance)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc((string)null);
        *(long*)unknwn_instance = (long)intPtr.ToPointer();
        return unknwn_instance;
    }

    /// <summary>
    /// Rebuilds a boxed GCHandle from bqd, or returns null when bqd is null.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ValueType dkg()
    {
        if (bqd != null)
        {
            IntPtr gCHandleValue = new IntPtr(bqd);
            return (ValueType)GCHandle.FromIntPtr(gCHandleValue);
        }
        return null;
    }

    /// <summary>
    /// Clears bqd before handing value to dki.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void dkh(object value)
    {
        bqd = null;
        dki(value);
    }

    /// <summary>
    /// True while dkj() yields a lock object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool dkl()
    {
        return dkj() != null;
    }

    /// <summary>
    /// Creates the lock object through dkh on first use and resets bqe to 0, then counts this use.
    /// The first call leaves bqe at 1, and each later call adds 1.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void dkm()
    {
        if (!dkl())
        {
            dkh(new object());
            bqe = 0;
        }
        bqe++;
    }

    /// <summary>
    /// Pairs with dkm. When the count falls to 0, dkk runs. For example, two dkm calls followed by
    /// two dkn calls move bqe 1, 2, 1, 0, and dkk runs on the last one.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void dkn()
    {
        bqe--;
        if (bqe == 0)
        {
            dkk();
        }
    }

    /// <summary>
    /// Enters the monitor of dkj(). Monitor.Enter throws on null, which is why dkq checks dkl
    /// first.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void dko()
    {
        Monitor.Enter(dkj());
    }

    /// <summary>
    /// Exits the monitor of dkj(); it must be called on the thread that entered.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void dkp()
    {
        Monitor.Exit(dkj());
    }

    /// <summary>
    /// Takes the lock only when the object exists and reports whether it did. A false result means
    /// dkp must not be called.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool dkq()
    {
        bool result = false;
        if (dkl())
        {
            dko();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Releases the lock only when the object exists and reports whether it did.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool dkr()
    {
        bool result = false;
        if (dkl())
        {
            dkp();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Counts a use through dkm and then reports whether the lock object now exists.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool dks()
    {
        dkm();
        return dkl();
    }

    /// <summary>
    /// Releases one use counted by dks.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void dkt()
    {
        dkn();
    }

    /// <summary>
    /// dks counts a use and reports whether the lock object exists. Only then are 256 bytes taken
    /// from AllocHGlobal and stored in EncodePointer form in bqb, with bqf equal to bqb for an
    /// empty list and bqc set to 32 eight-byte slots. It returns 1 on that path and 0 otherwise.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        bool flag = true;
        int result = 0;
        if (dks() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            bqb = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            bqf = bqb;
            bqc = 32uL;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same setup as _initatexit_m, but for the app-domain list fields, and it returns 1 whether or
    /// not dks succeeded.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        bool flag = true;
        if (dks() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        return 1;
    }

    /// <summary>
    /// Module handle of the module that defines b.ThisModule; dkv resolves tokens against it.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle dku()
    {
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the value of methodToken as a metadata method token. The pointer is cast to int, so
    /// only its low 32 bits count. The token is resolved through dku's module, and that method's
    /// function pointer is returned.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe delegate*<void*> dkv(delegate*<void*> methodToken)
    {
        ModuleHandle obj = dku();
        IntPtr functionPtrOf = obj.ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer();
        return (delegate*<void*>)functionPtrOf.ToPointer();
    }
}
