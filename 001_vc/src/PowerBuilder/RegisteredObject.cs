/*
 * Static entry points that raise a named event on a registered object by creating a new
 * CPBEventHandler for each call. The overloads that leave out the parameter or the return value
 * pass null in their place. Each one returns the handler's TriggerEvent result.
 */
using System;
namespace PowerBuilder
{
    public class RegisteredObject
    {
        public static int TriggerEvent(String registeredObject, String eventName, String eventParam, ref String returnValue)
        {
            DotNetInvokerNS.CPBEventHandler pbEventHandler = new DotNetInvokerNS.CPBEventHandler();
            return pbEventHandler.TriggerEvent(registeredObject, eventName, eventParam, ref returnValue);
        }

        /// <summary>
        /// The parameter is null here, while returnValue is still passed by reference so the
        /// handler can fill it.
        /// </summary>
        public static int TriggerEvent(String registeredObject, String eventName, ref String returnValue)
        {
            String eventParam = null;
            DotNetInvokerNS.CPBEventHandler pbEventHandler = new DotNetInvokerNS.CPBEventHandler();
            return pbEventHandler.TriggerEvent(registeredObject, eventName, eventParam, ref returnValue);
        }

        /// <summary>
        /// returnValue is a local here, so any value the handler writes into it is dropped.
        /// </summary>
        public static int TriggerEvent(String registeredObject, String eventName, String eventParam)
        {
            String returnValue = null;
            DotNetInvokerNS.CPBEventHandler pbEventHandler = new DotNetInvokerNS.CPBEventHandler();
            return pbEventHandler.TriggerEvent(registeredObject, eventName, eventParam, ref returnValue);
        }

        public static int TriggerEvent(String registeredObject, String eventName)
        {
            String eventParam = null;
            String returnValue = null;
            DotNetInvokerNS.CPBEventHandler pbEventHandler = new DotNetInvokerNS.CPBEventHandler();
            return pbEventHandler.TriggerEvent(registeredObject, eventName, eventParam, ref returnValue);
        }
    }
}
