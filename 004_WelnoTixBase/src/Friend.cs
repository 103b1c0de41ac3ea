/*
 * Friend declares no members, inheriting all container behavior from ContainerBase.
 */
namespace WelnoTix.Base
{
    public abstract class Friend : ContainerBase
    {

    }
}
