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
}
}
