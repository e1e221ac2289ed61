using System;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Stands in for the plugin manager of the missing Welbeza.Services.Plugins.PluginManger assembly.
    /// DAMJob.ProcessJob only constructs it (the plugin work itself is done by the media processor that
    /// SendRequestForJobProcessing calls), so it holds the job's session and media-server setting.
    /// </summary>
    public class MangerPlugns : ALBaseEngine
    {
        private bool m_UseMediaServer;

        public MangerPlugns(UInt64 UserID, UInt64 SessionID, string Language, string TenantName, bool UseMediaServer)
            : base(SessionID, UserID, Language, TenantName)
        {
            m_UseMediaServer = UseMediaServer;
        }
    }
}
