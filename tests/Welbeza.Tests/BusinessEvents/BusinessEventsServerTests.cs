using System;
using System.Configuration;
using Welbeza.Services.WindowsService.BusinessEventsService;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// The business events server in-process: a change sent by 003's BusinessEvent.AppendChangeByRelationship, with the
    /// arguments the DAM engine gives it after an asset update, is read from the change queue and stored, then read
    /// back through IBusinessEventsServer over .NET Remoting (tcp, 127.0.0.1, the test configuration's port).
    /// </summary>
    public class BusinessEventsServerTests
    {
        [Fact]
        public void AQueuedAssetChangeShowsInGetAllChangesAsTheObjectsNextChange()
        {
            ulong ulAssetID = (ulong)(DateTime.Now.Ticks % 100000000000L);
            string strChangeList = null;
            BusinessEventsServer.Listen();
            ChangeQueueReader objReader = new ChangeQueueReader(ConfigurationManager.AppSettings["QueuePath"]);

            foreach (string strName in new string[] { "a.txt", "b.txt" })
            {
                Assert.Null(BusinessEvent.AppendChangeByRelationship("1", "1", "SampleTenant", "English", "DAM", null, null, null, "1", DateTime.Now,
                    "<DIGITALASSET><DIGITALASSETID>" + ulAssetID + "</DIGITALASSETID><NAME>" + strName + "</NAME></DIGITALASSET>", null, "INNERXML", null, false, null));
            }
            while (objReader.ProcessNext(TimeSpan.FromSeconds(2)))
            {
            }
            Assert.Null(new BusinessEvent("1", "1", "SampleTenant", "English").GetAllChanges(ulAssetID, "DAM", null, null, true, out strChangeList));

            Assert.Contains("<SEQUENCENUMBER>2</SEQUENCENUMBER><CHANGEDATE>", strChangeList);
            Assert.Matches("<SEQUENCENUMBER>1</SEQUENCENUMBER>.*<NAME>a.txt</NAME>.*<SEQUENCENUMBER>2</SEQUENCENUMBER>.*<NAME>b.txt</NAME>", strChangeList);
        }
    }
}
