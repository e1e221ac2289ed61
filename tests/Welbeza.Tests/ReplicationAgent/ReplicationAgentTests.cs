using System;
using System.IO;
using System.Security;
using Welbeza.ReplicationAgent;
using Welbeza.Services.WindowsService.QueueHost;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 017 ReplicationAgent fed a file event through RabbitMQ by the queue host's dispatcher. On one machine the file is
    /// fetched from the replication server's temp path locally. Run with MONO_IOMAP=all: the paths use '\'.
    /// </summary>
    public class ReplicationAgentTests
    {
        [Fact]
        public void ACreatedFileEventFetchesTheFileToTheReplicationPath()
        {
            string strFolder = FetchCreated("a.txt");

            Assert.Equal("replicated", File.ReadAllText(Path.Combine(strFolder, "local", "a.txt")));
            Assert.Equal(new string[] { Path.Combine(strFolder, "local", "a.txt") }, Directory.GetFiles(Path.Combine(strFolder, "local")));
            Directory.Delete(strFolder, true);
        }

        /// <summary>
        /// A file whose name holds an ampersand, as file names often do.
        /// </summary>
        [Fact]
        public void AFileWithAnAmpersandInItsNameIsFetchedToo()
        {
            string strFolder = FetchCreated("R&D.txt");

            Assert.Equal("replicated", File.ReadAllText(Path.Combine(strFolder, "local", "R&D.txt")));
            Directory.Delete(strFolder, true);
        }

        /// <summary>
        /// Puts a file of the given name on the replication server's temp path, sends its CREATED event through the queue
        /// and has the dispatcher process it; answers the test's folder (its "local" folder is the replication path).
        /// </summary>
        private static string FetchCreated(string FileName)
        {
            string strQueue = @".\private$\test_replication";
            string strFolder = Path.Combine(Path.GetTempPath(), "rep" + Guid.NewGuid().ToString("N"));
            string strServerFile = Path.Combine(strFolder, "server", FileName);
            Directory.CreateDirectory(Path.GetDirectoryName(strServerFile));
            Directory.CreateDirectory(Path.Combine(strFolder, "local"));
            File.WriteAllText(strServerFile, "replicated");
            QueueDispatcher objDispatcher = new QueueDispatcher(strQueue, new ReplicationAgent.ReplicationAgent());
            new MSMQWrapper(strQueue, QueueAccessMode.ReadMessage).EmptyQueue();

            Assert.Null(new MSMQWrapper(strQueue, QueueAccessMode.SendMessage).SendMessage("CREATED",
                "<REQUEST><INPUTXML><EVENTTYPE>CREATED</EVENTTYPE><REPLICATIONPATH>" + SecurityElement.Escape(strFolder + "\\local\\" + FileName) + "</REPLICATIONPATH>" +
                "<REPLICATIONSERVERTEMPPATH>" + SecurityElement.Escape(strServerFile) + "</REPLICATIONSERVERTEMPPATH><ACTUALNAME>" + SecurityElement.Escape(FileName) + "</ACTUALNAME>" +
                "<CHANGEELEMENT>FILE</CHANGEELEMENT></INPUTXML></REQUEST>"));
            Assert.True(objDispatcher.ProcessNext(TimeSpan.FromSeconds(30)));
            return strFolder;
        }
    }
}
