using System;
using System.IO;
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
            string strQueue = @".\private$\test_replication";
            string strFolder = Path.Combine(Path.GetTempPath(), "rep" + Guid.NewGuid().ToString("N"));
            string strServerFile = Path.Combine(strFolder, "server", "a.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(strServerFile));
            Directory.CreateDirectory(Path.Combine(strFolder, "local"));
            File.WriteAllText(strServerFile, "replicated");
            QueueDispatcher objDispatcher = new QueueDispatcher(strQueue, new ReplicationAgent.ReplicationAgent());
            new MSMQWrapper(strQueue, QueueAccessMode.ReadMessage).EmptyQueue();

            Assert.Null(new MSMQWrapper(strQueue, QueueAccessMode.SendMessage).SendMessage("CREATED",
                "<REQUEST><INPUTXML><EVENTTYPE>CREATED</EVENTTYPE><REPLICATIONPATH>" + strFolder + "\\local\\a.txt</REPLICATIONPATH>" +
                "<REPLICATIONSERVERTEMPPATH>" + strServerFile + "</REPLICATIONSERVERTEMPPATH><ACTUALNAME>a.txt</ACTUALNAME>" +
                "<CHANGEELEMENT>FILE</CHANGEELEMENT></INPUTXML></REQUEST>"));
            Assert.True(objDispatcher.ProcessNext(TimeSpan.FromSeconds(30)));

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
            string strQueue = @".\private$\test_replication";
            string strFolder = Path.Combine(Path.GetTempPath(), "rep" + Guid.NewGuid().ToString("N"));
            string strServerFile = Path.Combine(strFolder, "server", "R&D.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(strServerFile));
            Directory.CreateDirectory(Path.Combine(strFolder, "local"));
            File.WriteAllText(strServerFile, "replicated");
            QueueDispatcher objDispatcher = new QueueDispatcher(strQueue, new ReplicationAgent.ReplicationAgent());
            new MSMQWrapper(strQueue, QueueAccessMode.ReadMessage).EmptyQueue();

            Assert.Null(new MSMQWrapper(strQueue, QueueAccessMode.SendMessage).SendMessage("CREATED",
                "<REQUEST><INPUTXML><EVENTTYPE>CREATED</EVENTTYPE><REPLICATIONPATH>" + strFolder + "\\local\\R&amp;D.txt</REPLICATIONPATH>" +
                "<REPLICATIONSERVERTEMPPATH>" + strFolder + "\\server\\R&amp;D.txt</REPLICATIONSERVERTEMPPATH><ACTUALNAME>R&amp;D.txt</ACTUALNAME>" +
                "<CHANGEELEMENT>FILE</CHANGEELEMENT></INPUTXML></REQUEST>"));
            Assert.True(objDispatcher.ProcessNext(TimeSpan.FromSeconds(30)));

            Assert.Equal("replicated", File.ReadAllText(Path.Combine(strFolder, "local", "R&D.txt")));
            Directory.Delete(strFolder, true);
        }
    }
}
