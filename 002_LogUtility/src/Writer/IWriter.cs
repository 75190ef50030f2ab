/*
 * Contract for log destinations; each implementation decides how to record a Message.
 */
namespace LogUtility.Writer
{
    public interface IWriter
    {
        void AddMessage(Message message);
    }
}
