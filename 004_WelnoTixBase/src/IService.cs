/*
 * Adds Connect and Disconnect to a container; IItem.Owner returns this type.
 */
namespace WelnoTix.Base
{
    public interface IService : IContainer, IItem
    {
        void Connect ();

        void Disconnect ();
    }
}
