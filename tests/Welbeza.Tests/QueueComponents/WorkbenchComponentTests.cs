using System;
using System.IO;
using Welbeza.QueueComponents;
using Welbeza.Services.WindowsService.QueueHost;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 001 AL_WorkbenchComponent fed a CLEAR_WEBDAV_LOCATION request through RabbitMQ by the queue host's dispatcher.
    /// The WebDAV base is Welbeza.xml's WEBDAVLOCATION (/var/lib/welbeza/WebDAV). Run with MONO_IOMAP=all.
    /// </summary>
    // Folders are deleted through 004's SASMOMDirectory, which asks ALInfrastructureWS for the mount points on this machine
    [Collection("ALServices")]
    public class WorkbenchComponentTests
    {
        [Fact]
        public void ClearWebDAVLocationDeletesTheFileFolderAndTheProcessFolder()
        {
            string strQueue = @".\private$\test_workbench";
            string strProcessID = DateTime.Now.Ticks.ToString();
            string strProcessFolder = Path.Combine("/var/lib/welbeza/WebDAV/SampleTenant", strProcessID);
            string strFile = Path.Combine(strProcessFolder, "doc", "file.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            File.WriteAllText(strFile, "x");
            QueueDispatcher objDispatcher = new QueueDispatcher(strQueue, new AL_WorkbenchComponent());

            Assert.Null(new MSMQWrapper(strQueue, QueueAccessMode.SendMessage).SendMessage("CLEAR_WEBDAV_LOCATION",
                "<REQUEST><REQUESTHEADER><TENANTNAME>SampleTenant</TENANTNAME><USERID>1</USERID><SESSIONID>1</SESSIONID>" +
                "<LANGUAGE>ENGLISH</LANGUAGE><SOLUTIONNAME>PROCESSMANAGER</SOLUTIONNAME></REQUESTHEADER><INPUTXML>" +
                "<EVENT>CLEAR_WEBDAV_LOCATION</EVENT><PROCESSID>" + strProcessID + "</PROCESSID><WEBDAVLOCATION>" + strFile +
                "</WEBDAVLOCATION></INPUTXML></REQUEST>"));
            Assert.True(objDispatcher.ProcessNext(TimeSpan.FromSeconds(30)));

            Assert.False(Directory.Exists(strProcessFolder));
        }
    }
}
