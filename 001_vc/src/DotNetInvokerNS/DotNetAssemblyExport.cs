/*
 * Holds process-wide bookkeeping between native callers and managed objects. CRealInstanceManager
 * maps 64-bit keys to managed objects, so native code can hold a number instead of a reference.
 * CEventManager maps event ID strings to native 64-bit values. CAppDomainContext is a single
 * shared instance that creates one extra application domain on demand, creates MarshalByRefObject
 * types in it and unloads it on request. Each manager locks its own dictionary with its own lock
 * object, and both managers use 0 to mean no entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using msclr.interop;

namespace DotNetInvokerNS
{
    //store object instances
    internal class CRealInstanceManager
    {
        /// <summary>
        /// Returns 0 when no key can be produced or when the object is null. GenerateKey has
        /// already advanced the counter before the null check, so a key is used up either way.
        /// </summary>
        public static UInt64 Add(Object @object)
        {
            lock (m_lockObject)
            {
                UInt64 nKey = GenerateKey();

                if (0 == nKey)
                {
                    return 0;
                }

                if (null == @object)
                {
                    return 0;
                }

                // Add cannot meet a duplicate here, because GenerateKey returns only keys absent
                // from the dictionary and both calls run under the same lock.
                m_dicInstances.Add(nKey, @object);

                return nKey;
            }
        }

        /// <summary>
        /// Inserts or overwrites without any checks, so it can store null or key 0, neither of
        /// which Add ever produces.
        /// </summary>
        public static void Set(UInt64 nKey, Object @object)
        {
            lock (m_lockObject)
            {
                m_dicInstances[nKey] = @object;
            }
        }

        public static void Remove(UInt64 nKey)
        {
            lock (m_lockObject)
            {
                if (!m_dicInstances.ContainsKey(nKey))
                    return;

                m_dicInstances.Remove(nKey);
            }
        }

        /// <summary>
        /// An unknown key yields null, the same result as a key stored as null through Set.
        /// </summary>
        public static Object Get(UInt64 nKey)
        {
            lock (m_lockObject)
            {
                if (!m_dicInstances.ContainsKey(nKey))
                    return null;

                return m_dicInstances[nKey];
            }
        }

        /// <summary>
        /// Sets the counter that GenerateKey increments, so the next key tried is nKey + 1; keys
        /// already in use are still skipped.
        /// </summary>
        public static void ChangeCurrentKey(UInt64 nKey)
        {
            lock (m_lockObject)
            {
                m_nKey = nKey;
            }
        }

        /// <summary>
        /// Normally returns the counter plus one, for example 4 after 3. If that key is taken or
        /// equals UInt64.MaxValue, the counter wraps to 0 when needed and the method scans upward
        /// for a free key. The scan does not revisit keys below its start, never issues MaxValue,
        /// and returns 0 with the counter reset when it runs out.
        /// </summary>
        private static UInt64 GenerateKey()
        {
            lock (m_lockObject)
            {
                m_nKey++;

                if (m_dicInstances.ContainsKey(m_nKey) || m_nKey >= UInt64.MaxValue)
                {
                    //wrap
                    if (m_nKey >= UInt64.MaxValue)
                    {
                        m_nKey = 0;
                    }

                    m_nKey++;

                    if (m_nKey < UInt64.MaxValue)
                    {
                        do
                        {
                            if (!m_dicInstances.ContainsKey(m_nKey))
                            {
                                return m_nKey;
                            }

                            m_nKey++;

                        } while (m_nKey < UInt64.MaxValue);
                    }

                    m_nKey = 0;
                }

                return m_nKey;
            }
        }

        private static readonly Dictionary<UInt64, Object> m_dicInstances = new Dictionary<UInt64, Object>();
        /// <summary>
        /// Last key issued or tried; it starts at 0, so the first key is 1.
        /// </summary>
        private static UInt64 m_nKey = 0;
        private static Object m_lockObject = new Object();
    }

    internal class CEventManager
    {
        /// <summary>
        /// Null IDs and zero values are rejected with false; otherwise the entry is added or
        /// replaced and true is returned. Because Get reports a missing ID as 0, refusing zero
        /// keeps a stored value distinguishable from no entry. The bool is marshalled as one byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Set(String sEventID, UInt64 nNativeObject)
        {
            lock (m_lockObject)
            {
                if (null == sEventID)
                {
                    return false;
                }

                if (0 == nNativeObject)
                {
                    return false;
                }

                if (0 == Get(sEventID))
                {
                    m_dicEventInstances.Add(sEventID, nNativeObject);
                    return true;
                }

                m_dicEventInstances[sEventID] = nNativeObject;

                return true;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Remove(String sEventID)
        {
            lock (m_lockObject)
            {
                if (!m_dicEventInstances.ContainsKey(sEventID))
                    return false;

                return m_dicEventInstances.Remove(sEventID);
            }
        }

        public static UInt64 Get(String sEventID)
        {
            lock (m_lockObject)
            {
                if (!m_dicEventInstances.ContainsKey(sEventID))
                    return 0;

                return m_dicEventInstances[sEventID];
            }
        }

        private static readonly Dictionary<String, UInt64> m_dicEventInstances = new Dictionary<String, UInt64>();

        private static Object m_lockObject = new Object();
    }

    public class CAppDomainContext
    {
        public static CAppDomainContext GetInstance()
        {
            return m_sInstance;
        }

        /// <summary>
        /// When the flag is non-zero and the domain exists, T is created from this assembly's file
        /// inside that domain and the caller receives a proxy. A zero flag, a missing domain or any
        /// exception falls back to new T() in the current domain.
        /// </summary>
        public T CreateInstanceAndUnwrap<T>(int bIsUseDomain) where T : MarshalByRefObject, new()
        {
            if (bIsUseDomain != 0)
            {
                try
                {
                    InitAppDomain();
                    if (null != m_AppDomain)
                    {
                        T oNew = (T)m_AppDomain.CreateInstanceFrom(Assembly.GetExecutingAssembly().Location, typeof(T).FullName).Unwrap();
                        if (null == oNew)
                        {
                            oNew = new T();
                        }
                        return oNew;
                    }
                }
                catch (System.Exception)
                {
                }
            }
            return new T();
        }

        /// <summary>
        /// Clearing the field lets a later CreateInstanceAndUnwrap build a fresh domain. A failed
        /// unload also clears it, dropping the reference.
        /// </summary>
        public void UnLoad()
        {
            try
            {
                AppDomain appDomain = m_AppDomain;
                if (null != appDomain)
                {
                    AppDomain.Unload(appDomain);
                    m_AppDomain = null;
                }
            }
            catch (System.Exception)
            {
                m_AppDomain = null;
            }
        }

        /// <summary>
        /// Runs only while no domain exists. The new domain copies the current domain's setup,
        /// except that its application base is the process's current directory. An exception before
        /// the assignment leaves m_AppDomain null, and callers then fall back to the current
        /// domain.
        /// </summary>
        private void InitAppDomain()
        {
            try
            {

                if (null == m_AppDomain)
                {
                    AppDomainSetup ads = new AppDomainSetup();
                    ads.ActivationArguments = AppDomain.CurrentDomain.SetupInformation.ActivationArguments;
                    ads.AppDomainInitializer = AppDomain.CurrentDomain.SetupInformation.AppDomainInitializer;
                    ads.AppDomainInitializerArguments = AppDomain.CurrentDomain.SetupInformation.AppDomainInitializerArguments;
                    ads.AppDomainManagerAssembly = AppDomain.CurrentDomain.SetupInformation.AppDomainManagerAssembly;
                    ads.AppDomainManagerType = AppDomain.CurrentDomain.SetupInformation.AppDomainManagerType;
                    ads.ApplicationBase = Environment.CurrentDirectory;
                    ads.ApplicationName = AppDomain.CurrentDomain.SetupInformation.ApplicationName;
                    ads.ApplicationTrust = AppDomain.CurrentDomain.SetupInformation.ApplicationTrust;
                    ads.CachePath = AppDomain.CurrentDomain.SetupInformation.CachePath;
                    ads.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                    ads.DisallowApplicationBaseProbing = AppDomain.CurrentDomain.SetupInformation.DisallowApplicationBaseProbing;
                    ads.DisallowBindingRedirects = AppDomain.CurrentDomain.SetupInformation.DisallowBindingRedirects;
                    ads.DisallowCodeDownload = AppDomain.CurrentDomain.SetupInformation.DisallowCodeDownload;
                    ads.DisallowPublisherPolicy = AppDomain.CurrentDomain.SetupInformation.DisallowPublisherPolicy;
                    // Copying a null DynamicBase changes nothing, and Mono refuses it while ApplicationName is unset.
                    if (null != AppDomain.CurrentDomain.SetupInformation.DynamicBase)
                        ads.DynamicBase = AppDomain.CurrentDomain.SetupInformation.DynamicBase;
                    ads.LicenseFile = AppDomain.CurrentDomain.SetupInformation.LicenseFile;
                    ads.LoaderOptimization = AppDomain.CurrentDomain.SetupInformation.LoaderOptimization;
                    ads.PartialTrustVisibleAssemblies = AppDomain.CurrentDomain.SetupInformation.PartialTrustVisibleAssemblies;
                    ads.PrivateBinPath = AppDomain.CurrentDomain.SetupInformation.PrivateBinPath;
                    ads.PrivateBinPathProbe = AppDomain.CurrentDomain.SetupInformation.PrivateBinPathProbe;
                    try
                    {
                        CopySandboxInterop(ads);
                    }
                    catch (System.Exception)
                    {
                    }
                    ads.ShadowCopyDirectories = AppDomain.CurrentDomain.SetupInformation.ShadowCopyDirectories;
                    ads.ShadowCopyFiles = AppDomain.CurrentDomain.SetupInformation.ShadowCopyFiles;
                    m_AppDomain = AppDomain.CreateDomain(m_strAppDomainName, null, ads);
                    // The handler is attached to the current domain, so it serves failed loads
                    // here rather than in the new domain.
                    AppDomain.CurrentDomain.AssemblyResolve += m_LoadEventHandler;
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Kept apart because Mono's AppDomainSetup has no SandboxInterop: there the call fails alone, not
        /// InitAppDomain.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void CopySandboxInterop(AppDomainSetup ads)
        {
            ads.SandboxInterop = AppDomain.CurrentDomain.SetupInformation.SandboxInterop;
        }

        /// <summary>
        /// Detaches itself while working so that failed loads inside it cannot raise this handler
        /// again, then reattaches. It first loads the requested name normally; on failure it takes
        /// the part before the first comma, so "Foo, Culture=neutral" becomes Foo.dll, and loads
        /// that file from this assembly's directory. It returns null when both attempts fail.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            Assembly pAssembly = null;
            AppDomain.CurrentDomain.AssemblyResolve -= m_LoadEventHandler;
            pAssembly = null;
            try
            {
                pAssembly = Assembly.Load(args.Name);

            }
            catch (System.Exception)
            {
                char[] wArr = { ',' };
                String[] sArr = args.Name.Split(wArr);
                String sFile;
                sFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), sArr[0].Trim() + ".dll");
                try
                {
                    pAssembly = Assembly.LoadFrom(sFile);

                }
                catch (System.Exception)
                {
                }
            }
            AppDomain.CurrentDomain.AssemblyResolve += m_LoadEventHandler;

            return pAssembly;
        }

        private CAppDomainContext()
        {
            m_AppDomain = null;
        }

        /// <summary>
        /// Created when the type is initialized; with a private constructor, every caller shares
        /// this one instance and its domain field.
        /// </summary>
        private static CAppDomainContext m_sInstance = new CAppDomainContext();
        private static String m_strAppDomainName = "CustomDomain";
        /// <summary>
        /// Held as a single delegate instance, so the -= and += calls remove and re-add the same
        /// handler.
        /// </summary>
        private static ResolveEventHandler m_LoadEventHandler = new ResolveEventHandler(CurrentDomain_AssemblyResolve);

        private AppDomain m_AppDomain;
    }
}//DotNetInvokerNS
