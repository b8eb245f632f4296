/*
 * Declares a class with no state; its constructor does nothing.
 */
namespace ValdaVex.Others.Shared
{
    public class SharedMessages
    {
        public SharedMessages()
        {
        }
    }
}
