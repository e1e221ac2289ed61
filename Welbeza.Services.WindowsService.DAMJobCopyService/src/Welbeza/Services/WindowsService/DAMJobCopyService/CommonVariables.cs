using System;

namespace Welbeza.Services.WindowsService.DAMJobCopyService
{
    public enum DAMJobCopyErrorCodes
    {
        /// <summary>
        /// OK is the only zero value; every failure or special outcome is nonzero.
        /// </summary>
        OK = 0,
        ERROR = 1,
        /// <summary>
        /// Members after ERROR take implicit values counting up from 1, so COULDNOTOPENASSETINFO is
        /// 2 and JOB_RENAMED is 7. Inserting or reordering a member here changes every later code.
        /// </summary>
        COULDNOTOPENASSETINFO,
        FILECOUNT_DOES_NOT_MATCH,
        ORG_FOLDER_NOT_FOUND,
        TIME_OUT,
        ERROR_IN_MOVEJOB,
        JOB_RENAMED,
    }


    /// <summary>
    /// Holds Tenant information corresponding to each tenant. Using this data the jobs
    /// are copied to the tenant's individual locations.
    /// </summary>
    public struct TenantInfo
    {
        /// <summary>
        /// External base mount path
        /// </summary>
        public String ExternalMountPoint;

        /// <summary>
        /// Base mount point for job copy destination
        /// </summary>
        public String MountPoint;

        /// <summary>
        /// Tenant name
        /// </summary>
        public String TenantName;

        /// <summary>
        /// Retry count to get the asset info that we need from the DAM Server
        /// </summary>
        public String AssetInfoRetryCount;

        /// <summary>
        /// Time to wait between retries to get the asset info
        /// </summary>
        public String AssetInfoRetryInterval;


        public String ServiceName;
       
    }

   
}
