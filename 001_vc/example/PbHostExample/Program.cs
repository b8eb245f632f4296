/*
 * Drives the invoker the way a native host would: it takes the invoker pointer, then calls its
 * vtable slots with unmanaged UTF-16 strings, host values and argument lists, printing each return
 * code beside a label. The run goes through three cases. First an assembly and object handle pair
 * in the default domain, then a second pair loaded with the domain flag set to 1, and last a load
 * from a path with no file behind it. Every handle comes from CreateAssembly or CreateObject and
 * is passed back into later slots, so the order of the calls matters.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using DotNetInvokerNS;
using DotNetNS;

// Plays PowerBuilder's part: takes the invoker from its export CreateDotNetInvoker and calls the slots of its
// vtable with native strings and values, as PowerScript's DotNetAssembly and DotNetObject do.
internal static unsafe class Program
{
    private static IDotNetInvoker* inv;

    /// <summary>
    /// Copies the text into unmanaged memory as a null-terminated UTF-16 string, the form the slots
    /// take for names and paths.
    /// </summary>
    private static char* S(string text) => (char*)Marshal.StringToHGlobalUni(text);

    private static IPBValue* V(int type, object value) => IPBValue.Create(type, value);

    private static IPBArgumentList* Args(params IntPtr[] values) => IPBArgumentList.Create(values);

    /// <summary>
    /// The label is left-aligned in a 48-character column so the results line up.
    /// </summary>
    private static void Show(string what, object result) => Console.WriteLine("{0,-48} {1}", what, result);

    // The PowerBuilder object's user event, which .NET code fires through RegisteredObject.TriggerEvent.
    private static int OnEvent(IPBObject* self, char* eventName, char* eventParam, char** returnValue)
    {
        // Both event strings arrive as null-terminated pointers, and new string reads each one up
        // to its terminator.
        Show("  PowerBuilder event fired", new string(eventName) + "(" + new string(eventParam) + ")");
        *returnValue = S("handled");
        // The reply goes back through returnValue as a new unmanaged string, and 1 is the status
        // this handler reports.
        return 1;
    }

    private static int Main()
    {
        inv = Module1.CreateDotNetInvoker();
        string lib = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleLib.dll");
        IPBValue* value;
        char* text;

        ulong hAsm = inv->CreateAssembly();
        Show("LoadAssembly(SampleLib.dll)", inv->LoadAssembly(hAsm, S(lib), 0));
        ulong hObj = inv->CreateObject();
        Show("CreateInstance(SampleLib.Account, \"Ann\", 100)", inv->CreateInstance(hAsm, S("SampleLib.Account"), hObj,
            Args((IntPtr)V(DataType.PBTYPE_STRING, "Ann"), (IntPtr)V(DataType.PBTYPE_DWORD, 100))));
        inv->GetClassName(hObj, &text);
        Show("GetClassName", new string(text));

        Show("SetProperty(owner, \"Bob\")", inv->SetProperty(hObj, S("owner"), V(DataType.PBTYPE_STRING, "Bob")));
        // The operands are evaluated left to right, so GetProperty fills value before
        // value->GetValue() reads it; every later call that reports through &value relies on the
        // same order.
        Show("GetProperty(owner)", inv->GetProperty(hObj, S("owner"), &value) + " -> " + value->GetValue());
        Show("SetOneDimensionalArrayProperty(Slots[2], 42)", inv->SetOneDimensionalArrayProperty(hObj, S("Slots"), 2, V(DataType.PBTYPE_DWORD, 42)));
        Show("GetOneDimensionalArrayProperty(Slots[2])", inv->GetOneDimensionalArrayProperty(hObj, S("Slots"), 2, &value) + " -> " + value->GetValue());
        Show("SetTwoDimensionalArrayProperty(Grid[2,1], \"x\")", inv->SetTwoDimensionalArrayProperty(hObj, S("Grid"), 2, 1, V(DataType.PBTYPE_STRING, "x")));
        Show("GetTwoDimensionalArrayProperty(Grid[2,1])", inv->GetTwoDimensionalArrayProperty(hObj, S("Grid"), 2, 1, &value) + " -> " + value->GetValue());
        // The Account was built with 100, so Deposit(50) raises Balance to 150 and returns it.
        Show("InvokeMethod(Deposit, 50)", inv->InvokeMethod(hObj, S("Deposit"), Args((IntPtr)V(DataType.PBTYPE_DWORD, 50)), &value) + " -> " + value->GetValue());
        inv->CleanUp(hObj);

        // Only pfnTriggerEvent is set in this block. The invoker gets the block's address as a
        // ulong together with the id, and OnEvent is reachable only through that pointer.
        IPBObject* pbObject = (IPBObject*)Marshal.AllocHGlobal(sizeof(IPBObject));
        pbObject->pfnTriggerEvent = (void*)(delegate*<IPBObject*, char*, char*, char**, int>)&OnEvent;
        Show("RegisterObject(w_main)", inv->RegisterObject(hObj, (ulong)pbObject, S("w_main")));
        Show("InvokeMethod(Notify, \"w_main\")", inv->InvokeMethod(hObj, S("Notify"), Args((IntPtr)V(DataType.PBTYPE_STRING, "w_main")), &value) + " -> " + value->GetValue());
        Show("UnRegisterObject(w_main)", inv->UnRegisterObject(hObj, S("w_main")));
        // A second UnRegisterObject for an id already removed, so the code returned in that case
        // is printed.
        Show("UnRegisterObject(w_main) again", inv->UnRegisterObject(hObj, S("w_main")));
        inv->DestroyObject(hObj);
        inv->DestroyAssembly(hAsm);

        // The custom AppDomain ("CustomDomain", one per process) that LoadAssembly(..., 1) creates, and UnloadAppDomain.
        ulong hRemote = inv->CreateAssembly();
        Show("LoadAssembly(SampleLib.dll, custom AppDomain)", inv->LoadAssembly(hRemote, S(lib), 1));
        ulong hRemoteObj = inv->CreateObject();
        Show("  CreateInstance(SampleLib.Account, \"Cy\", 10)", inv->CreateInstance(hRemote, S("SampleLib.Account"), hRemoteObj,
            Args((IntPtr)V(DataType.PBTYPE_STRING, "Cy"), (IntPtr)V(DataType.PBTYPE_DWORD, 10))));
        Show("  GetProperty(Domain)", inv->GetProperty(hRemoteObj, S("Domain"), &value) + " -> " + value->GetValue());
        Show("  SetProperty(owner, \"Dee\")", inv->SetProperty(hRemoteObj, S("owner"), V(DataType.PBTYPE_STRING, "Dee")));
        Show("  GetProperty(owner)", inv->GetProperty(hRemoteObj, S("owner"), &value) + " -> " + value->GetValue());
        Show("  SetOneDimensionalArrayProperty(Slots[3], 7)", inv->SetOneDimensionalArrayProperty(hRemoteObj, S("Slots"), 3, V(DataType.PBTYPE_DWORD, 7)));
        Show("  GetOneDimensionalArrayProperty(Slots[3])", inv->GetOneDimensionalArrayProperty(hRemoteObj, S("Slots"), 3, &value) + " -> " + value->GetValue());
        // This account was built with 10, so Deposit(5) gives 15.
        Show("  InvokeMethod(Deposit, 5)", inv->InvokeMethod(hRemoteObj, S("Deposit"), Args((IntPtr)V(DataType.PBTYPE_DWORD, 5)), &value) + " -> " + value->GetValue());
        // The same event block is registered again, under a new id, for the object in the other
        // domain.
        Show("  RegisterObject(w_remote)", inv->RegisterObject(hRemoteObj, (ulong)pbObject, S("w_remote")));
        Show("  InvokeMethod(Notify, \"w_remote\")", inv->InvokeMethod(hRemoteObj, S("Notify"), Args((IntPtr)V(DataType.PBTYPE_STRING, "w_remote")), &value) + " -> " + value->GetValue());
        Show("  UnRegisterObject(w_remote)", inv->UnRegisterObject(hRemoteObj, S("w_remote")));
        // The object handle from this inline CreateObject isn't kept; the failure text is read
        // from the assembly handle on the next line.
        Show("  CreateInstance(SampleLib.Nothing)", inv->CreateInstance(hRemote, S("SampleLib.Nothing"), inv->CreateObject(), Args()));
        inv->GetAssemblyErrorText(hRemote, &text);
        Show("    GetAssemblyErrorText", new string(text));
        inv->UnloadAppDomain();
        // Once the domain is gone, a call on an object created in it can raise
        // AppDomainUnloadedException; catching it lets the run reach the failed-load case below.
        try
        {
            Show("UnloadAppDomain, then GetProperty(owner)", inv->GetProperty(hRemoteObj, S("owner"), &value));
        }
        catch (AppDomainUnloadedException exception)
        {
            Show("UnloadAppDomain, then GetProperty(owner)", exception.GetType().Name);
        }

        ulong hBad = inv->CreateAssembly();
        Show("LoadAssembly(missing.dll)", inv->LoadAssembly(hBad, S(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "missing.dll")), 0));
        inv->GetAssemblyErrorText(hBad, &text);
        Show("  GetAssemblyErrorText", new string(text));
        // The handle whose load failed is reused to load SampleLib.dll, so the CreateInstance
        // below runs on a handle that has already recorded one error.
        inv->LoadAssembly(hBad, S(lib), 0);
        Show("CreateInstance(SampleLib.Nothing)", inv->CreateInstance(hBad, S("SampleLib.Nothing"), inv->CreateObject(), Args()));
        inv->GetAssemblyErrorText(hBad, &text);
        Show("  GetAssemblyErrorText", new string(text));
        return 0;
    }
}
