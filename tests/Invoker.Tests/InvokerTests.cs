/*
 * Tests drive a native-style invoker interface through one static IDotNetInvoker pointer. Each
 * test creates assembly and object handles, loads SampleLib.dll from the test assembly's folder
 * and builds SampleLib.Account instances from argument lists of IPBValue wrappers. It then checks
 * properties, array elements, method calls, event callbacks and unloading a custom AppDomain.
 * Every call returns an integer status, where 1 means success and negative values mark failures
 * such as -2 for a missing file and -6 for an unknown class.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using DotNetInvokerNS;
using DotNetNS;
using Xunit;

public unsafe class InvokerTests
{
    /// <summary>
    /// One invoker is created for the class and shared by every test; the handles are created fresh
    /// in each test.
    /// </summary>
    private static readonly IDotNetInvoker* inv = Module1.CreateDotNetInvoker();
    private static readonly string lib = Path.Combine(Path.GetDirectoryName(typeof(InvokerTests).Assembly.Location), "SampleLib.dll");

    /// <summary>
    /// Copies the text into unmanaged memory as null-terminated UTF-16, the form the invoker's
    /// char* parameters take.
    /// </summary>
    private static char* S(string text) => (char*)Marshal.StringToHGlobalUni(text);

    /// <summary>
    /// Wraps a value together with the DataType tag that tells the invoker how to read it.
    /// </summary>
    private static IntPtr V(int type, object value) => (IntPtr)IPBValue.Create(type, value);

    /// <summary>
    /// Loads the library into the default domain (mode 0) and creates an Account from a string
    /// owner and a DWORD balance; it returns the object handle.
    /// </summary>
    private static ulong NewAccount(string owner, int balance)
    {
        ulong hAsm = inv->CreateAssembly();
        Assert.Equal(1, inv->LoadAssembly(hAsm, S(lib), 0));
        ulong hObj = inv->CreateObject();
        Assert.Equal(1, inv->CreateInstance(hAsm, S("SampleLib.Account"), hObj,
            IPBArgumentList.Create(V(DataType.PBTYPE_STRING, owner), V(DataType.PBTYPE_DWORD, balance))));
        return hObj;
    }

    /// <summary>
    /// Fails the test unless GetProperty returns 1, then returns the boxed value.
    /// </summary>
    private static object Get(ulong hObj, string property)
    {
        IPBValue* value;
        Assert.Equal(1, inv->GetProperty(hObj, S(property), &value));
        return value->GetValue();
    }

    [Fact]
    public void LoadAssembly_loads_a_file()
    {
        ulong hAsm = inv->CreateAssembly();
        Assert.Equal(1, inv->LoadAssembly(hAsm, S(lib), 0));
    }

    [Fact]
    public void CreateInstance_picks_the_constructor_that_fits_the_arguments()
    {
        ulong hObj = NewAccount("Ann", 100);
        Assert.Equal("Ann", Get(hObj, "Owner"));
        // The lower-case "balance" here, like "owner" and "deposit" below, still matches, so
        // member names are found regardless of case.
        Assert.Equal(100, Get(hObj, "balance"));
    }

    [Fact]
    public void SetProperty_then_GetProperty()
    {
        ulong hObj = NewAccount("Ann", 100);
        Assert.Equal(1, inv->SetProperty(hObj, S("owner"), (IPBValue*)V(DataType.PBTYPE_STRING, "Bob")));
        Assert.Equal("Bob", Get(hObj, "Owner"));
        // An unknown property name returns -11.
        Assert.Equal(-11, inv->SetProperty(hObj, S("nothing"), (IPBValue*)V(DataType.PBTYPE_STRING, "x")));
    }

    [Fact]
    public void SetProperty_converts_an_integer_array_to_the_property_element_type()
    {
        ulong hObj = NewAccount("Ann", 100);
        // The short array tagged PBTYPE_INT comes back as an int array, converted to the
        // property's element type.
        Assert.Equal(1, inv->SetProperty(hObj, S("Slots"), (IPBValue*)V(DataType.PBTYPE_INT, new short[] { 1, 2, 3 })));
        Assert.Equal(new[] { 1, 2, 3 }, Get(hObj, "Slots"));
    }

    [Fact]
    public void One_dimensional_element_set_and_get_count_from_one()
    {
        ulong hObj = NewAccount("Ann", 100);
        IPBValue* value;
        // The index counts from one, so index 2 writes zero-based slot 1 and the array reads {0,
        // 42, 0}.
        Assert.Equal(1, inv->SetOneDimensionalArrayProperty(hObj, S("Slots"), 2, (IPBValue*)V(DataType.PBTYPE_DWORD, 42)));
        Assert.Equal(1, inv->GetOneDimensionalArrayProperty(hObj, S("Slots"), 2, &value));
        Assert.Equal(42, value->GetValue());
        Assert.Equal(new[] { 0, 42, 0 }, Get(hObj, "Slots"));
    }

    [Fact]
    public void Two_dimensional_element_set_and_get()
    {
        ulong hObj = NewAccount("Ann", 100);
        IPBValue* value;
        Assert.Equal(1, inv->SetTwoDimensionalArrayProperty(hObj, S("Grid"), 2, 1, (IPBValue*)V(DataType.PBTYPE_STRING, "x")));
        Assert.Equal(1, inv->GetTwoDimensionalArrayProperty(hObj, S("Grid"), 2, 1, &value));
        Assert.Equal("x", value->GetValue());
        // Indices (2, 1) land at [1, 0] in the array, each dimension counting from one.
        Assert.Equal("x", ((string[,])Get(hObj, "Grid"))[1, 0]);
    }

    [Fact]
    public void InvokeMethod_returns_the_method_result()
    {
        ulong hObj = NewAccount("Ann", 100);
        IPBValue* value;
        // Depositing 50 on the starting 100 returns 150 through value.
        Assert.Equal(1, inv->InvokeMethod(hObj, S("deposit"), IPBArgumentList.Create(V(DataType.PBTYPE_DWORD, 50)), &value));
        Assert.Equal(150, value->GetValue());
        // Withdraw called with an empty argument list returns -9.
        Assert.Equal(-9, inv->InvokeMethod(hObj, S("Withdraw"), IPBArgumentList.Create(), &value));
    }

    /// <summary>
    /// Serves as the object's event trigger: it writes "event/param" as the return text and returns
    /// 7. The Notify result "7 ue_changed/Ann" joins that code and text.
    /// </summary>
    private static int OnEvent(IPBObject* self, char* eventName, char* eventParam, char** returnValue)
    {
        *returnValue = S(new string(eventName) + "/" + new string(eventParam));
        return 7;
    }

    [Fact]
    public void Registered_object_receives_the_event_that_dotnet_fires_until_unregistered()
    {
        ulong hObj = NewAccount("Ann", 100);
        // The object lives in unmanaged memory so its address can pass to the invoker as a ulong.
        IPBObject* pbObject = (IPBObject*)Marshal.AllocHGlobal(sizeof(IPBObject));
        // Only a static method can be taken as an unmanaged function pointer, which is why OnEvent
        // is static.
        pbObject->pfnTriggerEvent = (void*)(delegate*<IPBObject*, char*, char*, char**, int>)&OnEvent;
        IPBValue* value;

        Assert.Equal(1, inv->RegisterObject(hObj, (ulong)pbObject, S("w_test")));
        // Registering the same name a second time returns -51.
        Assert.Equal(-51, inv->RegisterObject(hObj, (ulong)pbObject, S("w_test")));
        Assert.Equal(1, inv->InvokeMethod(hObj, S("Notify"), IPBArgumentList.Create(V(DataType.PBTYPE_STRING, "w_test")), &value));
        Assert.Equal("7 ue_changed/Ann", value->GetValue());
        Assert.Equal(1, inv->UnRegisterObject(hObj, S("w_test")));
        // A second unregistration returns -52, and so does triggering the event for the name
        // afterwards.
        Assert.Equal(-52, inv->UnRegisterObject(hObj, S("w_test")));
        Assert.Equal(-52, PowerBuilder.RegisteredObject.TriggerEvent("w_test", "ue_changed"));
    }

    [Fact]
    public void Custom_AppDomain_creates_an_object_there_that_the_vtable_calls_until_unloaded()
    {
        ulong hAsm = inv->CreateAssembly();
        ulong hObj = inv->CreateObject();
        IPBValue* value;
        char* text = null;
        // Mode 1 loads the library into a custom AppDomain, which the object's Domain property
        // then reports.
        Assert.Equal(1, inv->LoadAssembly(hAsm, S(lib), 1));
        Assert.Equal(1, inv->CreateInstance(hAsm, S("SampleLib.Account"), hObj,
            IPBArgumentList.Create(V(DataType.PBTYPE_STRING, "Cy"), V(DataType.PBTYPE_DWORD, 10))));
        Assert.Equal("CustomDomain", Get(hObj, "Domain"));
        Assert.Equal(1, inv->SetProperty(hObj, S("owner"), (IPBValue*)V(DataType.PBTYPE_STRING, "Dee")));
        Assert.Equal("Dee", Get(hObj, "Owner"));
        Assert.Equal(1, inv->InvokeMethod(hObj, S("Deposit"), IPBArgumentList.Create(V(DataType.PBTYPE_DWORD, 5)), &value));
        Assert.Equal(15, value->GetValue());
        // A failed creation leaves its error text on the assembly handle, where
        // GetAssemblyErrorText reads it.
        Assert.Equal(-6, inv->CreateInstance(hAsm, S("SampleLib.Nothing"), inv->CreateObject(), IPBArgumentList.Create()));
        inv->GetAssemblyErrorText(hAsm, &text);
        Assert.Contains("SampleLib.Nothing", new string(text));
        inv->UnloadAppDomain();
        // After the domain is unloaded, reading the object's property throws
        // AppDomainUnloadedException.
        Assert.Throws<AppDomainUnloadedException>(() => Get(hObj, "Owner"));
    }

    [Fact]
    public void LoadAssembly_of_a_missing_file_returns_minus_2()
    {
        ulong hAsm = inv->CreateAssembly();
        char* text = null;
        // A missing file returns -2 and still leaves error text on the handle.
        Assert.Equal(-2, inv->LoadAssembly(hAsm, S(lib + ".missing"), 0));
        inv->GetAssemblyErrorText(hAsm, &text);
        Assert.True(null != text);
    }

    [Fact]
    public void CreateInstance_of_an_unknown_class_returns_minus_6_with_its_text()
    {
        ulong hAsm = inv->CreateAssembly();
        char* text = null;
        Assert.Equal(1, inv->LoadAssembly(hAsm, S(lib), 0));
        Assert.Equal(-6, inv->CreateInstance(hAsm, S("SampleLib.Nothing"), inv->CreateObject(), IPBArgumentList.Create()));
        inv->GetAssemblyErrorText(hAsm, &text);
        Assert.Contains("SampleLib.Nothing", new string(text));
    }
}
