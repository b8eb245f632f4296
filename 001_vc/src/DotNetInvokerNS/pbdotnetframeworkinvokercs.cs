/*
 * Stores call arguments as an ordered list of ICSValue objects, and delegates conversion to and
 * from a native PB argument-list pointer to PBArgumentListConverter. Values are added singly or
 * wrapped from an object array, and read back by index or as an object array. Each member ends
 * with GC.KeepAlive, so the instance stays reachable until the call finishes.
 */
using System;
using System.Collections.Generic;

namespace DotNetInvokerNS
{
public abstract class ICSArgumentList : IDisposable
{
public abstract void Release();
public abstract void AddArgument(ICSValue pValue);
public abstract ICSValue GetArgument(uint iIndex);
public abstract uint GetCount();
public abstract void AddArray(object[] arrObj);
public abstract object[] ToArray();

protected virtual void Dispose(bool disposing)
{
}

public void Dispose()
{
Dispose(true);

GC.SuppressFinalize(this);
}
}

public class CCSArgumentList : ICSArgumentList
{
private List<ICSValue> m_lstValue = new List<ICSValue>();

public override void Release()
{
m_lstValue.Clear();
GC.KeepAlive(this);
}

public static unsafe ICSArgumentList FromPBArgumentList(DotNetNS.IPBArgumentList* pPBValueList)
{
return PBArgumentListConverter.ToCSArgumentList(pPBValueList);
}

public static unsafe DotNetNS.IPBArgumentList* ToPBArgumentList(ICSArgumentList csValueList)
{
return PBArgumentListConverter.ToPBArgumentList(csValueList);
}

public override void AddArgument(ICSValue pValue)
{
m_lstValue.Add(pValue);
GC.KeepAlive(this);
}

public override ICSValue GetArgument(uint uiIndex)
{
ICSValue value = null;
// An out-of-range index returns null instead of throwing; with 2 values, index 2 gives null.
if (m_lstValue.Count > 0 && uiIndex < (uint)m_lstValue.Count)
{
value = m_lstValue[(int)uiIndex];
}
GC.KeepAlive(this);
return value;
}

public override uint GetCount()
{
int count = m_lstValue.Count;
GC.KeepAlive(this);
return (uint)count;
}

public override void AddArray(object[] arrParam)
{
// Each element, null included, is wrapped in its own new CCSValue, so the count grows by
// arrParam.Length.
for (int i = 0; i < arrParam.Length; i++)
{
ICSValue value = new CCSValue();
value.SetValue(arrParam[i]);
m_lstValue.Add(value);
}
GC.KeepAlive(this);
}

public override object[] ToArray()
{
object[] result;
if (m_lstValue.Count > 0)
{
result = new object[m_lstValue.Count];
for (int i = 0; i < m_lstValue.Count; i++)
{
ICSValue value = m_lstValue[i];
// A null entry leaves its slot null in the result.
if (value != null)
{
result[i] = value.GetValue();
}
}
}
else
{
// An empty list yields a zero-length array, never null.
result = new object[0];
}
GC.KeepAlive(this);
return result;
}
}
}
