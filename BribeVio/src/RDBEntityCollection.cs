/*
 * Holds recovery database entries for COM callers as a concrete RecoveryDBEntity array behind
 * interface-typed accessors.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.DirectoryServices;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace BribeVio
{
    [Guid("F70312A2-6474-4E16-8DB5-00CD70146665"), ComVisible(true)]
    public class RDBEntityCollection : IRDBEntityCollection, IEntity
    {

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public RecoveryDBEntity[] arrRDBEntity;

        /// <summary>
        /// Returns the stored array through covariance; putting a different IRecoveryDBEntity
        /// implementation into it throws ArrayTypeMismatchException.
        /// </summary>
        public IRecoveryDBEntity[] getRDBEntity()
        {
            return arrRDBEntity;
        }

        /// <summary>
        /// Each element must be a RecoveryDBEntity, whatever the array's element type; null passes.
        /// </summary>
        public void setRDBEntity(IRecoveryDBEntity[] entities)
        {
            // ConvertAll builds a new array, so later replacing slots in the caller's array leaves
            // this one alone, though the element objects are shared.
            arrRDBEntity = entities == null ? null : Array.ConvertAll(entities, e => (RecoveryDBEntity)e);
        }

    }
}
