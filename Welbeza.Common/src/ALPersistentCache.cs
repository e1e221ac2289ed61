/*
 * Stores, reads and deletes string data as one .xml file per key on disk, switched on by the
 * PersistentCacheEnabled app setting, which each call reads again. Files go to a per-tenant folder
 * under ALCommon.GetTempPath() unless the static custom path is set, in which case all tenants
 * share that one folder. Add creates the folder and overwrites any existing file, while Get and
 * Remove only look for the file. Every failure is logged through ALCommon.WriteLog together with
 * the key name and then swallowed, so callers never see an exception.
 */
using System;
using System.IO;
using System.Text;
using System.Configuration;

namespace Welbeza
{
    public class ALPersistentCache
    {
        private const string PERSISTENTCACHEENABLED = "PersistentCacheEnabled";

        private ALPersistentCache()
        {

        }

        /// <summary>
        /// Shared by all callers in the process; when non-empty it replaces the whole folder part
        /// of the path and the key is appended to it directly, so it needs a trailing separator:
        /// "D:\cache\" with key "abc" gives "D:\cache\abc.xml".
        /// </summary>
        public static string m_CustomPersistentCachePath;
        public static string CustomPersistentCachePath
        {
            get
            {
                return m_CustomPersistentCachePath;
            }
            set
            {
                m_CustomPersistentCachePath = value;
            }
        }


        public static void Add(string tenantName, string sessionID, string keyName, string dataToCache)
        {
            bool isPersistentCacheEnabled = false;

            try
            {
                // A missing setting converts to false; a value other than true or false throws
                // FormatException, which the catch below logs.
                isPersistentCacheEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings[PERSISTENTCACHEENABLED]);
                if (isPersistentCacheEnabled)
                {
                    StringBuilder PersistentCachePath = new StringBuilder(100);
                    if (string.IsNullOrEmpty(m_CustomPersistentCachePath))
                    {
                        // Default folder: temp path T and tenant "t1" give "T\t1_Cache\".
                        PersistentCachePath.AppendFormat("{0}\\{1}_Cache\\", ALCommon.GetTempPath(), tenantName);
                    }
                    else
                    {
                        PersistentCachePath.Append(m_CustomPersistentCachePath);
                    }

                    // Only Add creates the folder, so Get and Remove on a fresh folder simply find
                    // no file.
                    if (Directory.Exists(PersistentCachePath.ToString()) == false)
                    {
                        Directory.CreateDirectory(PersistentCachePath.ToString());
                    }

                    PersistentCachePath.AppendFormat("{0}.xml", keyName);
                    // WriteAllText replaces any earlier file for the same key.
                    File.WriteAllText(PersistentCachePath.ToString(), dataToCache);
                }
            }
            catch (Exception exp)
            {
                // Errors are logged, not rethrown, so after a failed Add the caller is not told
                // and the key may be absent or hold older data.
                ALCommon.WriteLog(tenantName, "PersistentCache", "Unknown", sessionID, "Exception at Add::" + exp.Message);                
                ALCommon.WriteLog(tenantName, "PersistentCache", "Unknown", sessionID, "KeyName ::" + keyName);                
            }
        }

        public static void Remove(string tenantName, string sessionID, string keyName)
        {
            bool isPersistentCacheEnabled = false;

            try
            {
                isPersistentCacheEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings[PERSISTENTCACHEENABLED]);
                if (isPersistentCacheEnabled)
                {
                    StringBuilder PersistentCachePath = new StringBuilder(100);
                    if (string.IsNullOrEmpty(m_CustomPersistentCachePath))
                    {
                        // Must build the same path as Add, or Get and Remove will not find the
                        // files Add wrote.
                        PersistentCachePath.AppendFormat("{0}\\{1}_Cache\\{2}.xml", ALCommon.GetTempPath(), tenantName, keyName);
                    }
                    else
                    {
                        PersistentCachePath.Append(m_CustomPersistentCachePath + keyName + ".xml");
                    }
                    if (File.Exists(PersistentCachePath.ToString()))
                    {
                        File.Delete(PersistentCachePath.ToString());
                    }
                }
            }
            catch (Exception exp)
            {
                ALCommon.WriteLog(tenantName, "PersistentCache", "Unknown", sessionID, "Exception at Remove::" + exp.Message);
                ALCommon.WriteLog(tenantName, "PersistentCache", "Unknown", sessionID, "KeyName ::" + keyName);
            }
        }

        /// <summary>
        /// Returns the stored text, or null when caching is off, the file is absent or reading
        /// fails; the caller cannot tell these three cases apart.
        /// </summary>
        public static string Get(string tenantName, string sessionID, string keyName)
        {
            bool isPersistentCacheEnabled = false;

            try
            {
                isPersistentCacheEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings[PERSISTENTCACHEENABLED]);
                if (isPersistentCacheEnabled)
                {
                    StringBuilder PersistentCachePath = new StringBuilder(100);
                    if (string.IsNullOrEmpty(m_CustomPersistentCachePath))
                    {
                        PersistentCachePath.AppendFormat("{0}\\{1}_Cache\\{2}.xml", ALCommon.GetTempPath(), tenantName, keyName);
                    }
                    else
                    {
                        PersistentCachePath.Append(m_CustomPersistentCachePath + keyName + ".xml");
                    }

                    if (File.Exists(PersistentCachePath.ToString()))
                    {
                        return File.ReadAllText(PersistentCachePath.ToString());
                    }
                }
            }
            catch (Exception exp)
            {
                ALCommon.WriteLog(tenantName, "PersistentCache", "Unknown", sessionID, "Exception at Get::" + exp.Message);
                ALCommon.WriteLog(tenantName, "PersistentCache", "Unknown", sessionID, "KeyName ::" + keyName);
                return null;
            }
            return null;
        }

    }
}
