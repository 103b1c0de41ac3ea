/*
 * Connect and Disconnect throw NotImplementedException until a derived service overrides them;
 * container behavior comes from ContainerBase.
 */
using System;

namespace WelnoTix.Base
{
    public abstract class ServiceBase : ContainerBase, IService
    {
        #region Virtual Methods

        public virtual void Connect()
        {
            throw new NotImplementedException();
        }

        public virtual void Disconnect()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
