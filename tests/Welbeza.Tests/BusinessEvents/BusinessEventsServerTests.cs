using System;
using System.Configuration;
using Welbeza.Services.WindowsService.BusinessEventsService;
using Welbeza.Tests.DAM;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// The business events server in-process: a change sent by 003's BusinessEvent.AppendChangeByRelationship, with the
    /// arguments the DAM engine gives it after an asset update, is read from the change queue and stored, then read
    /// back through IBusinessEventsServer over .NET Remoting (tcp, 127.0.0.1, the test configuration's port).
    /// The tenant XML turns on the DAM engine's change tracking (DAMSETTINGS/ENABLECHANGEMANAGEMENT).
    /// </summary>
    public class BusinessEventsServerTests
    {
        static BusinessEventsServerTests()
        {
            BusinessEventsServer.Listen();
        }

        [Fact]
        public void AQueuedAssetChangeShowsInGetAllChangesAsTheObjectsNextChange()
        {
            ulong ulAssetID = (ulong)(DateTime.Now.Ticks % 100000000000L);
            string strChangeList = null;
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

        [Fact]
        public void AnAssetChangeMadeThroughTheDAMEngineShowsInGetAllChanges()
        {
            DAMWorld objWorld = DAMWorld.Get;
            string strAssetID = objWorld.NewAsset("tracked.txt");
            string strChangeList = null;
            ChangeQueueReader objReader = new ChangeQueueReader(ConfigurationManager.AppSettings["QueuePath"]);

            DAMWorld.Ok(objWorld.Service().UpdateDigitalAsset("<DIGITALASSET><DIGITALASSETID>" + strAssetID + "</DIGITALASSETID><DESCRIPTION>Tracked</DESCRIPTION></DIGITALASSET>"));
            while (objReader.ProcessNext(TimeSpan.FromSeconds(2)))
            {
            }
            Assert.Null(new BusinessEvent(objWorld.Admin.SessionID.ToString(), objWorld.Admin.UserID.ToString(), "SampleTenant", "English").GetAllChanges(ulong.Parse(strAssetID), "DAM", null, null,
                true, out strChangeList));

            Assert.Contains("<DESCRIPTION>Tracked</DESCRIPTION>", strChangeList);
        }
    }
}
