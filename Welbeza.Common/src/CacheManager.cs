namespace Welbeza
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Net;
    using System.Threading;
    using System.Web;
    using System.Web.Caching;
    using System.Xml.XPath;

    /// <summary>
    /// Custom, static, Class for caching. Enables the user to perform various operations on cache
    /// </summary>
    public static class CacheManager
    {
        /// <summary>
        /// Delegate definition to allow return of error to client application
        /// </summary>
        public delegate void OnError(Exception ex);

        /// <summary>
        /// Static reference to the OnError delegate to be returned
        /// </summary>
        public static OnError Error;

        /// <summary>
        /// Thread safe lock object
        /// </summary>
        private static object lockedObject = new object();

        /// <summary>
        /// Method to add an item to cache
        /// </summary>
        /// <param name="name">Name of the item</param>
        /// <param name="objTobeCached">Item to be cached</param>
        /// <returns>Returns boolean indicating status of operation</returns>
        public static bool AddCacheItem(string name, object objTobeCached)
        {
            // Names are upper-cased on every call, so "job" and "JOB" are the same entry; a null
            // name throws inside the try and the method returns false.
            try
            {
                // The check and the insert must happen under one lock; otherwise two threads could
                // both see the name as missing and the later insert would overwrite the earlier
                // one.
                lock (lockedObject)// thread safety
                {
                    // If the name is already cached, the existing entry is kept and false is
                    // returned; callers must remove it first to replace it.
                    if (HttpRuntime.Cache.Get(name.ToUpper()) == null)
                    {
                        HttpRuntime.Cache.Insert(name.ToUpper(), objTobeCached);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                raiseError(ex);
            }

            return false;
        }

        /// <summary>
        /// Adding the item to the cache which depends on a file.
        /// </summary>
        public static bool AddCacheItem(string name, object objTobeCached, string fileName)
        {
            CacheDependency objDependency = null;            
            try
            {
                lock (lockedObject)// thread safety
                {
                     if (HttpRuntime.Cache.Get(name.ToUpper()) == null)
                    {
                        // The entry is evicted when the named file changes. The dependency is
                        // created only after the existence check so an unused one is not made.
                        objDependency = new CacheDependency(fileName);
                        HttpRuntime.Cache.Insert(name.ToUpper(), objTobeCached, objDependency);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                raiseError(ex);
            }
            return false;
        }

        
        public static bool AddCacheItem(string CacheItemName, object ObjectToBeCached, double CacheEnabledSlidingMinutes)
        {
            try
            {
                lock (lockedObject)
                {
                    if (HttpRuntime.Cache.Get(CacheItemName.ToUpper()) == null)
                    {
                        // Sliding expiry: the entry is dropped after this many minutes without
                        // being read. For example, 20 means 20 minutes of no access, with no fixed
                        // deadline.
                        HttpRuntime.Cache.Insert(CacheItemName.ToUpper(), ObjectToBeCached, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(CacheEnabledSlidingMinutes));
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                raiseError(ex);
            }

            return false;
        }

        /// <summary>
        /// Method to check if an item with a given name is currently cached
        /// </summary>
        /// <param name="name">Name of the item</param>
        /// <returns>returns a boolean indicating whether the item is currently cached or not</returns>
        public static bool IsCached(string name)
        {
            try
            {
                // Reads do not take the lock, so an item can expire or be removed between this
                // check and the caller's next call.
                if (HttpRuntime.Cache.Get(name.ToUpper()) != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                raiseError(ex);
            }

            return false;
        }

        /// <summary>
        /// Method to retrieve stored item from cache. Item has to be cast to correct object type before use.
        /// </summary>
        /// <param name="name">Name of the item to be retrieved</param>
        /// <returns>Returns the stored object. returns NULL in case of an exception or if the object is not currently chached</returns>
        public static object GetCacheItem(string name)
        {
            try
            {
                // The entry can expire between the check and the indexer read, so null can still
                // be returned even after the check passes.
                if (HttpRuntime.Cache.Get(name.ToUpper()) != null)
                {
                    return HttpRuntime.Cache[name.ToUpper()];
                }
            }
            catch (Exception ex)
            {
                raiseError(ex);
            }

            return null;
        }

        /// <summary>
        /// Method to remove stored item from cache
        /// </summary>
        /// <param name="name">Name of the item to be removed from cache</param>
        /// <returns>Returns boolean indicating the status of the operation</returns>
        public static bool RemoveCacheItem(string name)
        {
            bool loadBalance = false;
            Thread _t;
            try
            {
                lock (lockedObject) // thread safety
                {
                    // The peer refresh starts only when an entry was actually removed here;
                    // removing an absent name tells no peers.
                    if (HttpRuntime.Cache[name.ToUpper()] != null)
                    {
                        HttpRuntime.Cache.Remove(name.ToUpper());
                        // A missing IsLoadBalanceSetup setting converts to false. A value that is
                        // not a boolean throws, which is caught below and turns this into a false
                        // return after the local removal has already happened.
                        loadBalance = Convert.ToBoolean(ConfigurationManager.AppSettings["IsLoadBalanceSetup"]);
                        if (loadBalance)
                        {
                            // Peers are told on a separate thread so slow or down peers do not
                            // hold the cache lock or delay the caller.
                            _t = new Thread(refreshCacheOnPeers);
                            _t.Start(name.ToUpper());
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                raiseError(ex);
            }
            return false;
        }

        /// <summary>
        /// private method to handle the returning of the error
        /// </summary>
        private static void raiseError(Exception ex)
        {
            // With no handler attached, cache errors are dropped and show only as false or null
            // returns.
            if (Error != null)
            {
                Error(ex);
            }
        }

        /// <summary>
        /// Refresh cache items on peer servers
        /// </summary>
        /// <param name="refreshedItem">Name of the refreshed cache item</param>
        private static void refreshCacheOnPeers(object refreshedItem)
        {
            XPathDocument Doc = null;
            XPathNavigator oNav = null;
            XPathNodeIterator oNodeIter = null;
            XPathNodeIterator PeerNodes = null;
            XPathNodeIterator UrlNode = null;
            string itemName = null;            
            string ConfigXmlPath = null;
            string Url = null;

            try
            {
                itemName = refreshedItem as string;
                if (!string.IsNullOrEmpty(itemName))
                {                    
                    ConfigXmlPath = ALCommon.GetConfigurationXMLPath();
                    // The peer list is read from Welbeza.xml in the configured folder on every
                    // removal, so edits take effect without a restart.
                    ConfigXmlPath += @"\Welbeza.xml";

                    Doc = new XPathDocument(ConfigXmlPath);
                    oNav = Doc.CreateNavigator();
                    oNodeIter = oNav.Select(@"Welbeza/PeerServers");
                    if (oNodeIter != null && oNodeIter.MoveNext())
                    {
                        PeerNodes = oNodeIter.Current.Select("Peer");
                        while (PeerNodes.MoveNext())
                        {
                            UrlNode = PeerNodes.Current.Select("Url");
                            if (!UrlNode.MoveNext())
                            {
                                continue;
                            }
                            // Only the first Url under each Peer is read. Each Url must already
                            // contain a query string, because the item name is added with &.
                            Url = UrlNode.Current.Value;
                            // The item name is appended without URL encoding; it is already
                            // upper-cased by the caller.
                            Url += @"&RefreshedItem=" + itemName;
                            try
                            {
                                HttpWebRequest peerReq = null;
                                peerReq = (HttpWebRequest)HttpWebRequest.Create(Url);
                                peerReq.Method = "GET";
                                // The response is closed without being read. A failure on one peer is
                                // caught so the remaining peers are still told.
                                peerReq.GetResponse().Close();
                            }
                            catch (Exception ex2)
                            {
                                string dummy = ex2.Message;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors reading the peer configuration are dropped on purpose, because this runs
                // on a background thread with no caller to report to.
                string dummy = ex.Message;
            }
        }
    }
}
