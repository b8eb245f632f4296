/*
 * Reads and writes public properties of a wrapped .NET object by name for a native host, matching
 * names case-insensitively against metadata read once by reflection. SetProperty converts the host
 * value to a managed object and, where the helper reports a fuzzy type match, converts it to the
 * property type. GetProperty converts the value back for the host and keeps it until the next get
 * or Release.
 */
namespace DotNetInvokerNS{
using System;
using System.Reflection;
using msclr.interop;

using DotNetNS;

unsafe public class CProperty
{
	private Object				m_clsClass			= null;
	private PropertyInfo[]		m_allProperties		= null;
	IPBValue*					m_pPBValue			= null;
	
	public CProperty(Object objClass)
	{
		m_clsClass			= objClass;
		
		//把所有信息事先保存好，减少一层函数调用（字段信息和成员属性信息）		
		if(null != objClass)
		{
			Type type			= objClass.GetType();
			m_allProperties		= type.GetProperties();
		}
		
		m_pPBValue				= null;
	}
	
	public int	SetProperty(char* lpPropertyName, IPBValue* pValue)
	{
		if(m_clsClass == null || m_allProperties == null)
			return -5;			
		else
		{
			String strPropertyName = new String (lpPropertyName);
			ICSValue csValue = CCSValue.FromPBValue (pValue);

			if(null == csValue)
				return -13;

			Object objValue = csValue.GetValue ();
			PropertyInfo cpi = FindPropertyInfo(strPropertyName);
			
			if(cpi == null)
				return -11;

			MethodInfo smi = cpi.GetSetMethod();

			if(null == smi || !smi.IsPublic)
				return -18;

			if(objValue != null)
			{
				Object objFuzzy = null;
				// Result 2 asks for a scalar conversion and 3 for an array conversion. Any other
				// result, or a conversion that yields null, leaves the value as it came.
				int nRet = CArgumentHelper.ObjectTypeIsEqualWithFuzzy(cpi.PropertyType, objValue.GetType());

				if(nRet == 2)
				{
					objFuzzy	= CArgumentHelper.ConvertToObjectFromObject(objValue, cpi.PropertyType);
				}
				else if(nRet == 3)
				{
					objFuzzy	= CArgumentHelper.ConvertToArrayObjectFromArrayObject(objValue, cpi.PropertyType);
				}
				
				if(null != objFuzzy)
					objValue = objFuzzy;
			}

			// A null value reaches the setter unchanged, and exceptions from the setter are not
			// caught.
			cpi.SetValue(m_clsClass, objValue, null);
			return 1;
		}
	}

	public int	GetProperty(char* lpPropertyName, IPBValue** ppReturnValue)
	{
		// Same codes as SetProperty: -5 when built from a null object, -11 for an unknown name and -18
		// when there is no public getter. The value handed out stays owned here until the next get or
		// Release.
		if(m_clsClass == null || m_allProperties == null)
			return -5;

		PropertyInfo cpi = FindPropertyInfo(new String (lpPropertyName));

		if(cpi == null)
			return -11;

		MethodInfo gmi = cpi.GetGetMethod();

		if(null == gmi || !gmi.IsPublic)
			return -18;

		ICSValue csValue = new CCSValue();
		csValue.SetValue(cpi.GetValue(m_clsClass, null));

		// A null value still tells the host the property's type.
		if(csValue.IsNull() != 0)
			csValue.SetCSType(cpi.PropertyType);

		// Frees the value from the previous get. ppReturnValue is written without a check, so it
		// must point to writable storage.
		Release();
		m_pPBValue		= CCSValue.ToPBValue(csValue);
		*ppReturnValue	= m_pPBValue;
		return 1;
	}

	public void Release()
	{
		IPBValue.Free(m_pPBValue);
		m_pPBValue = null;
	}

	private PropertyInfo FindPropertyInfo(string sPropertyName)
	{
		foreach(PropertyInfo pi in m_allProperties)
		{			
			// The first case-insensitive match in reflection order wins.
			if(sPropertyName.Equals(pi.Name, System.StringComparison.OrdinalIgnoreCase))
			{
				return pi;
			}
		}
		
		return null;
	}
};
}
