/*
 * Abstract contract for finding, saving and deleting AuthAccount entries grouped under a service
 * identifier; subclasses supply the storage.
 */
using System.Collections.Generic;
using TeldeVik;

namespace EllaBex.Auth
{
    /// <summary>
    /// Base class for AuthAccount stores.
    /// </summary>
    public abstract class AccountStore
    {
        public abstract IEnumerable<AuthAccount> FindAccountsForService(string serviceId);
        public abstract void Save (AuthAccount account, string serviceId);

        public abstract void Delete (AuthAccount account, string serviceId);
    }
}
