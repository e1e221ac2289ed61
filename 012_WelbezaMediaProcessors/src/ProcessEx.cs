using System;
using System.Diagnostics;
using System.Web;

using com.artesia.metadata;
using com.artesia.asset;
using com.artesia.metadata.constants;
using com.artesia.storage.constants;
using com.artesia.workflow;
using com.artesia.entity.query;
using com.artesia.entity;
using com.artesia.common;
using com.artesia.util.config;
using com.artesia.logging;
using com.artesia.workflow.common;
using com.artesia.frameworkhelpers;
using com.artesia.security;
using com.artesia.security.constants;
using com.artesia.search;
using com.artesia.container;
using com.artesia.asset.service;
using com.artesia.relationship.service;
using com.artesia.entity.service;
using com.artesia.storage;
using com.artesia.entity.attribute;
using com.artesia.workflow.task;
using com.artesia.customdataobject;
using com.artesia.user;
using com.artesia.slice;
using com.artesia.customdataobject.common;
using com.artesia.systemobjects.util;
using com.proximity.artesia.api.controls;
using com.artesia.security.service;
using com.artesia.user.service;
using com.artesia.metadata.service;


namespace Welbeza.MediaProcessors {
    /// <summary>
    /// Process object to help with threadding.
    /// </summary>
    public class ProcessEx:Process
    {
        /// <summary>
        /// Holds any caller-supplied object alongside the process, so it can be read back wherever
        /// the process is handled, such as in exit or output event handlers on another thread. It
        /// is a plain field with no locking, so each thread sees whatever was last assigned.
        /// </summary>
        public Object ThreadObj;
    }
}
