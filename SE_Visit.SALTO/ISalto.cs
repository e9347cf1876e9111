using System.Collections.Generic;
using System;

namespace SE_Visit.SALTO
{
    /// <summary>
    /// Billing Interface Salto.
    /// </summary>
    public interface ISalto
    {
        /// <summary>
        /// Revokes the permissions.
        /// </summary>
        /// <param name="extUserId">The ext user id.</param>
        /// <param name="res">The result or the error.</param>
        /// <returns></returns>
        bool RevokePermissions(string extUserId, out string res);
        /// <summary>
        /// Updates the permissions.
        /// </summary>
        /// <param name="saltoUser">The salto user.</param>
        /// <param name="extPermissionIds"></param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="res">The result or the error.</param>
        /// <returns></returns>
        bool UpdatePermissions(SaltoUser saltoUser, ICollection<AccessPermission> extPermissionIds, DateTime startTime, DateTime endTime, out string res);
        /// <summary>
        /// Gets the persons.
        /// </summary>
        /// <param name="res">The result or the error.</param>
        /// <returns></returns>
        IDictionary<string, SaltoPerson> GetPersons(out string res);
        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <param name="res">The result or the error.</param>
        /// <returns></returns>
        bool GetVersion(out string res);
        /// <summary>
        /// Determines whether this instance is licensed.
        /// </summary>
        /// <param name="res">The result or the error.</param>
        /// <returns></returns>
        bool IsLicensed(out string res);
        /// <summary>
        /// Returns the machine's system ID, the same value the licence check is bound to.
        /// </summary>
        string GetSystemKey();
    }
}
