/*
 * Makes a 64-bit ID from a new GUID and returns an OMError on failure instead of throwing; null
 * means success, with the ID written through the ref parameter.
 */
using System;

namespace Welbeza
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides functionality to generate Unique ID 8 bytes
    /// </summary>
    public class UniqueID
    {
        private static object Lock = new object();

        public static OMError Read(ref UInt64 UniqueID)
        {
            string uuid = null;
            OMError errMsg = null;
            try
            {
                lock (Lock)
                {
                    uuid = System.Guid.NewGuid().ToString();
                    // Default GUID text has 36 characters in the 8-4-4-4-12 form, so dropping the
                    // first 24 keeps the last 12 hex digits, and the ID stays below 2^48.
                    uuid = uuid.Remove(0, 24);
                    UniqueID = System.Convert.ToUInt64(uuid, 16);

                }
            }
            catch (Exception ex)
            {
                errMsg = new OMError(OMErrorCodes.UNIQUEID_GENERATION_FAILED, "UniqueID Generation Failed.", OMErrorObjectType.UNIQUEID,
                                 "UniqueID", OMErrorType.EXCEPTION, ex, "");
                return errMsg;
            }
            return null;
        }
    }
}
