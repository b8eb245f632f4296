/*
 * Calls public methods of a wrapped .NET object by name for a native host. The object's public
 * methods are read by reflection once, in the constructor. Each Invoke converts the host arguments
 * to managed objects and picks an overload in three passes: an exact type match, then a fuzzy
 * match with type conversion and default filling, then a match by name only. It calls that
 * overload, writes by-ref results back into the host's arguments, and keeps the converted return
 * value until the next Invoke or Release. A static assembly-resolve handler can load a missing
 * dependency from the folder of the executing assembly.
 */
namespace DotNetInvokerNS{
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

using msclr.interop;
using DotNetNS;

unsafe public class CMethod
{
	private Object				m_clsClass			= null;
	/// <summary>
	/// Public methods of the object's runtime type, inherited and static ones included. This is
	/// null only when the object was null, and then Invoke returns -5.
	/// </summary>
	private MethodInfo			[]m_allMethods		= null;
	/// <summary>
	/// The method the last call resolved. It is cleared at the start of each lookup and set only
	/// after its invocation has returned, so it stays null when nothing matched or the target
	/// method threw.
	/// </summary>
	private MethodInfo			m_CurrentInvokerMethod	= null;
	private IPBArgumentList*	m_pOutArgList;
	private IPBValue*			m_pReturnValue;

	public CMethod(Object objClass)
	{
		m_clsClass			= objClass;
		
		//把所有信息事先保存好，减少一层函数调用（字段信息和成员属性信息）		
		if(null != objClass)
		{
			Type type			= objClass.GetType();
			m_allMethods			= type.GetMethods();
		}
		
		m_CurrentInvokerMethod	= null;
		m_pOutArgList			= null;
		m_pReturnValue			= null;
	}
	
	/// <summary>
	/// Calls the method named pMethodName with the host's arguments: 1, or -9 when no method has that name,
	/// -5 when built from a null object. The return value goes to *ppReturnValue; the values of by-ref
	/// parameters are written back into the host's arguments marked by-ref. The return value stays owned
	/// here until the next call or Release.
	/// </summary>
	public int Invoke(char* pMethodName, IPBArgumentList* pInArgList, IPBValue** ppReturnValue)
	{
		if(null == m_clsClass || null == m_allMethods)
			return -5;

		Object[]	arrInParameters		= CCSArgumentList.FromPBArgumentList(pInArgList).ToArray();
		Object[]	arrOutParameters	= null;
		Object		objReturnValue		= null;

		// Frees the previous return value before the new call. A failed lookup returns without
		// touching *ppReturnValue, even though the old value has already been freed.
		Release();
		int nRet = InvokeRealMethod(pMethodName, arrInParameters, ref arrOutParameters, ref objReturnValue);

		if(null == m_CurrentInvokerMethod)
			return nRet;

		ParameterInfo[] arrInfo = m_CurrentInvokerMethod.GetParameters();
		// Host argument i maps to parameter i, so parameters filled from defaults have no host
		// argument and are not written back. arrOutParameters is the array handed to reflection,
		// so it holds the by-ref values the method set.
		for(int i = 0; null != pInArgList && i < arrInfo.Length && i < pInArgList->Count && i < arrOutParameters.Length; i++)
		{
			IPBValue* pArg = pInArgList->Items[i];
			if(arrInfo[i].ParameterType.IsByRef && 0 != pArg->IsRef)
			{
				ICSValue csOut = new CCSValue();
				csOut.SetValue(arrOutParameters[i]);
				IPBValue* pOut = CCSValue.ToPBValue(csOut);
				// The host keeps its own value: its contents are replaced, its by-ref flag stays.
				*pArg			= *pOut;
				// The struct copy overwrote the flag with the converted value's own flag, so it is
				// set again. Only the block pOut itself is freed, because its contents now live in
				// the host's value.
				pArg->IsRef		= 1;
				Marshal.FreeHGlobal((IntPtr)pOut);
			}
		}
		m_pOutArgList	= pInArgList;

		ICSValue csReturn = new CCSValue();
		csReturn.SetValue(objReturnValue);
		// Reflection returns null both for void methods and for a null result. Only a null result
		// gets the declared return type, so the host still sees a typed null.
		if(null == objReturnValue && typeof(void) != m_CurrentInvokerMethod.ReturnType)
			csReturn.SetCSType(m_CurrentInvokerMethod.ReturnType);

		m_pReturnValue	= CCSValue.ToPBValue(csReturn);
		if(null != ppReturnValue)
			*ppReturnValue = m_pReturnValue;

		return nRet;
	}

	/// <summary>
	/// Frees the return value last handed out; the argument list is the host's and is only forgotten.
	/// </summary>
	public void Release()
	{
		IPBValue.Free(m_pReturnValue);
		m_pReturnValue	= null;
		m_pOutArgList	= null;
	}

	private static ResolveEventHandler	m_LoadEventHandler = new ResolveEventHandler(CurrentDomain_AssemblyResolve);
	private int InvokeRealMethod(char* pMethodName, System.Object[] arrInParameters, 
				ref System.Object[] arrOutParameters, ref System.Object objReturnValue)
	{
		MethodInfo	csMethodInfo		= null;
		Object[]	arrParams			= null;
		int			nRet				= 1;
		String		strMethodName		= new String(pMethodName);
		bool		bMethodNameIsExist	= false;

		arrParams						= null;
		m_CurrentInvokerMethod			= null;
		
		//精确查找
		csMethodInfo		= ExactLookUpMethod(strMethodName, arrInParameters, ref arrParams);
		
		// Each lookup clones the raw arguments, so the fuzzy pass starts from the host's values
		// and not from anything the exact pass changed.
		if(csMethodInfo == null)
			csMethodInfo		= FuzzyLookUpMethod(strMethodName, arrInParameters, ref arrParams);

        if(null != csMethodInfo)
        {					
			objReturnValue			= csMethodInfo.Invoke(m_clsClass, arrParams);
        }
		else
		{
			//如果差模糊参数查找匹配，但是C#类里如果有太多的同名函数也行不通
			foreach(MethodInfo mi in m_allMethods)
			{
				if(strMethodName.Equals(mi.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					bMethodNameIsExist		= true;
					// This last pass checks names only. The first overload whose parameter count
					// equals the argument count wins, otherwise the first overload with that name.
					// It is invoked with the raw arguments, unconverted and without defaults.
					arrParams				= (object[])arrInParameters.Clone();	//克隆新的参数列表

					if(mi.GetParameters().Length == arrParams.Length)
					{
						csMethodInfo = mi;
						break;
					}
					else
					{
						if(csMethodInfo == null)
						{
							csMethodInfo = mi;
						}
					}
				}
			}

			if(null != csMethodInfo)
			{
				objReturnValue			= csMethodInfo.Invoke(m_clsClass, arrParams);
			}
		}

		if(csMethodInfo != null)
		{
			m_CurrentInvokerMethod	= csMethodInfo;
			arrOutParameters		= arrParams;
		}		
		else
			nRet	= bMethodNameIsExist ? 1 : -9;
		
		return nRet;
	}	

	private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) 
	{	
		Assembly				objAssembly				= null;
		String					strAssemblyPath			= null;
		System.Exception		ex						= null;

		// The handler is detached while it runs so the Assembly.Load below cannot re-enter it. It
		// is attached again before each return.
		AppDomain.CurrentDomain.AssemblyResolve -= m_LoadEventHandler;

		//防止循环加载，并加强了容错性---------
		objAssembly = null;
		
		//获取dll的名字
		String strAssemblyName;
					
		// For example, "Foo.Bar, Culture=neutral" gives "Foo.Bar". A name without a comma only
		// loses any literal "*.dll" text.
		if(args.Name.Contains(","))
			strAssemblyName = args.Name.Substring(0, args.Name.IndexOf(","));
		else
			strAssemblyName = args.Name.Replace("*.dll", "");

		//如果是resource自己请求的Dll加载请求就直接返回，防止程序死循环
		if (strAssemblyName.Replace(".", "_").EndsWith("_resources")) 
		{
			// For example, "Foo.resources" becomes "Foo_resources" and gets null without any load
			// attempt.
			AppDomain.CurrentDomain.AssemblyResolve += m_LoadEventHandler;
			return objAssembly;
		}

		//加强容错性---------
		try
		{	
			objAssembly = Assembly.Load(args.Name);

			AppDomain.CurrentDomain.AssemblyResolve += m_LoadEventHandler;

			return objAssembly;
		}
		catch(System.Exception)
		{
			char[] chars = { ',' };  
						  
			//解析出程序集名称 
			string[]	fullNames		= args.Name.Split(chars);

			//可以从任何绝对路径加载指定程序集
			strAssemblyPath				= Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// For example, a request for Foo.Bar tries Foo.Bar.dll beside the executing assembly.
			// If that load fails too, null is returned.
			strAssemblyPath				= Path.Combine(strAssemblyPath, fullNames[0].Trim() + ".dll");
			try
			{	
				objAssembly = Assembly.LoadFrom(strAssemblyPath);
			}
			catch(System.Exception nex)
			{
				ex				= nex;
			}
		}

		AppDomain.CurrentDomain.AssemblyResolve += m_LoadEventHandler;

		return objAssembly;
	}

	private MethodInfo	ExactLookUpMethod(string strMethodName, object[] arrInParam, ref object[] arrOutParam)
	{
		MethodInfo				csRetMethodInfo		= null;

		arrOutParam				= (object[])arrInParam.Clone();	//克隆新的参数列表
		
		foreach(MethodInfo mi in m_allMethods)
		{
			if(strMethodName.Equals(mi.Name, System.StringComparison.OrdinalIgnoreCase))
			{
				ParameterInfo[]	arrInfo		= mi.GetParameters();
				bool			bIsMatch	= (0 != CArgumentHelper.ArguemntListIsMatch(arrInfo, arrOutParam, 1));		//精确匹配

				if(bIsMatch)
				{
					// A match with as many parameters as arguments ends the search; otherwise the
					// first match is kept. For 2 arguments with matching overloads of 3 and then 2
					// parameters, the 3-parameter one is held until the 2-parameter one replaces
					// it.
					if(arrInfo.Length == arrOutParam.Length)
					{
						csRetMethodInfo = mi;
						break;
					}
					else
					{
						if(null == csRetMethodInfo)
						{
							csRetMethodInfo = mi;
						}
					}
				}
			}
		}

		if(null != csRetMethodInfo)
		{
			ParameterInfo[] anInfo		= csRetMethodInfo.GetParameters();

			// Only a method with more parameters than arguments gets its trailing ones filled, and
			// the helper may replace arrOutParam.
			if(anInfo.Length > arrOutParam.Length)
			{
				CArgumentHelper.DealDefaultArgumentList(anInfo, ref arrOutParam);
			}
		}
		
		return csRetMethodInfo;
	}
	
	private MethodInfo FuzzyLookUpMethod(string strMethodName, object[] arrInParam, ref object[] arrOutParam)
	{
		MethodInfo				csRetMethodInfo		= null;

		arrOutParam				= (object[])arrInParam.Clone();	//克隆新的参数列表

		foreach(MethodInfo mi in m_allMethods)
		{
			if(strMethodName.Equals(mi.Name, System.StringComparison.OrdinalIgnoreCase))
			{
				ParameterInfo[]	arrInfo		= mi.GetParameters();
				bool			bIsMatch	= (0 != CArgumentHelper.ArguemntListIsMatch(arrInfo, arrOutParam, 0));		//模糊匹配

				if(bIsMatch)
				{
					if(arrInfo.Length == arrOutParam.Length)
					{
						csRetMethodInfo = mi;
						break;
					}
					else
					{
						if(null == csRetMethodInfo)
						{
							csRetMethodInfo = mi;
						}
					}
				}
			}
		} 
		
		if(null != csRetMethodInfo)
		{
			ParameterInfo[] anInfo		= csRetMethodInfo.GetParameters();

			//这里因为PowerBuilder的数据类型和C#的数据类型不一样例如pb type double ----> c# float
			//在找到了pb合格的方法调用以后，需要对脚本类型进行调整，调整到适合C#方法的类型
			CArgumentHelper.DealFuzzyArgumentList(anInfo, ref arrOutParam);

			//这里因为C#的参数匹配机制跟PowerBuilder的不一样
			//PowerBuilder支持方法缺少参数的调用，这种情况下可以允许，但是C#不行，所以碰到C#方法的参数多于传过来的参数
			//就需要自动添加默认值参数
			if(anInfo.Length > arrOutParam.Length)
			{
				CArgumentHelper.DealDefaultArgumentList(anInfo, ref arrOutParam);
			}
		}		
		
		return csRetMethodInfo;
	}	
	};
}
