namespace DotNetInvokerNS{
using DotNetNS;

/// <summary>
/// Error codes returned here: -51 when the ID is already registered, -5 when storing fails, -52
/// when the ID is not found; 1 means success.
/// </summary>
unsafe internal class CPBEventHandler
{
	public CPBEventHandler()
	{
		
	}


	public int RegisterObject(ulong nNativeObject, string  strRegisterID)
	{
		// A non-zero entry means the ID is taken, so an existing registration is never
		// overwritten.
		if(CEventManager.Get (strRegisterID) != 0)
			return -51;
		
		if(CEventManager.Set (strRegisterID, nNativeObject))
			return 1;
		else
			return -5;
	}
	
	public int UnRegisterObject(string strRegisterID)
	{
		if(CEventManager.Remove (strRegisterID))
			return 1;
		else
			return -52;
	}

	/// <summary>
	/// Fires strEventName on the PowerBuilder object registered under strRegisterID and returns the
	/// host's status, or -52 when the ID is not registered. A text the event returns lands in
	/// strReturnValue; a null one leaves it as it was.
	/// </summary>
	public int TriggerEvent(string strRegisterID, string strEventName, string strEventParam, ref string strReturnValue)
	{
		ulong nNativeObject = (null == strRegisterID) ? 0 : CEventManager.Get (strRegisterID);
		if(nNativeObject == 0)
			return -52;

		IPBObject* pObject = (IPBObject*)nNativeObject;
		char* pReturnValue = null;
		int nRet;
		fixed(char* pEventName = strEventName, pEventParam = strEventParam)
		{
			nRet = pObject->TriggerEvent(pEventName, pEventParam, &pReturnValue);
		}
		if(null != pReturnValue)
			strReturnValue = new string(pReturnValue);
		return nRet;
	}
}
}
