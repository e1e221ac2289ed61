/*
 * Stores events through two engines and reads them back with EngineData.Find.
 * EventMessageEngine.StampEvent writes a new EVENT and returns it in strOutput. Event.LogEvent
 * writes each EVENTLOG and fills its id into the input it was given by ref. Both tests take the
 * new id from what the engine hands back, then check which input values reached which stored
 * fields.
 */
using System;
using System.Xml;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.SubscriptionEngine;
using Xunit;

namespace Welbeza.Tests.Engines
{
    public class EventEnginesTests
    {
        [Fact]
        public void StampEventStoresANewEventWithItsData()
        {
            string strOutput = null;
            XmlDocument objEvent = new XmlDocument();

            // The last string is stored as EVENTDATA and comes back as nested XML, so the search
            // can reach DIGITALASSETID inside it.
            Assert.Null(new EventMessageEngine(9, 7, "English", EngineData.Tenant).StampEvent("DAM", "DELETEASSETS", "<EVENT TYPE='DELETEASSETS' />",
                "<DIGITALASSETID>11,12</DIGITALASSETID>", ref strOutput));
            objEvent.LoadXml(strOutput);
            XmlDocument objFound = EngineData.Find("EVENT", "EVENTID", EngineData.Text(objEvent, "EVENT/EVENTID"));

            Assert.Equal("DELETEASSETS", EngineData.Text(objFound, "EVENTCOLLECTION/EVENT/EVENTTYPE"));
            // STATUS is not part of the input, so NEW is set by StampEvent.
            Assert.Equal("NEW", EngineData.Text(objFound, "EVENTCOLLECTION/EVENT/STATUS"));
            Assert.Equal("11,12", EngineData.Text(objFound, "EVENTCOLLECTION/EVENT/EVENTDATA/DIGITALASSETID"));
        }

        [Fact]
        public void LogEventStoresEachEventLogAndGivesBackItsID()
        {
            // EVENTID is left empty. LogEvent writes the new EVENTLOG id into it, which is why the
            // id is read from that element afterwards.
            string strEvents = "<EVENTLOGCOLLECTION><EVENTLOG><EVENT><EVENTID></EVENTID><NAME>CREATEDIGITALASSETINSECTION</NAME></EVENT><ENTITYSTATEXML><STATEXML><SUBSCRIPTION>" +
                "<SUBSCRIBEDENTITY><ENTITYID>5</ENTITYID></SUBSCRIBEDENTITY><TARGETENTITY><ENTITYID>6</ENTITYID></TARGETENTITY></SUBSCRIPTION><STATE/></STATEXML></ENTITYSTATEXML>" +
                "</EVENTLOG></EVENTLOGCOLLECTION>";
            XmlDocument objEvents = new XmlDocument();

            Assert.Null(new Event(7, "English", EngineData.Tenant).LogEvent(ref strEvents));
            objEvents.LoadXml(strEvents);
            XmlDocument objFound = EngineData.Find("EVENTLOG", "EVENTLOGID", EngineData.Text(objEvents, "EVENTLOGCOLLECTION/EVENTLOG/EVENT/EVENTID"));

            // The stored row flattens the input. EVENT/NAME becomes EVENTNAME, and the ENTITYID
            // values of SUBSCRIBEDENTITY and TARGETENTITY become SUBSCRIBEDENTITYID and
            // TARGETENTITYID.
            Assert.Equal("CREATEDIGITALASSETINSECTION", EngineData.Text(objFound, "EVENTLOGCOLLECTION/EVENTLOG/EVENTNAME"));
            Assert.Equal("5", EngineData.Text(objFound, "EVENTLOGCOLLECTION/EVENTLOG/SUBSCRIBEDENTITYID"));
            Assert.Equal("6", EngineData.Text(objFound, "EVENTLOGCOLLECTION/EVENTLOG/TARGETENTITYID"));
        }
    }
}
