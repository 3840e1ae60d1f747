/*
 * Checks that the event provider classes link a connection point container with .NET delegates.
 * Adding a handler advises a sink on the matching connection point, and raising through the point
 * calls the handlers. Removing handlers or disposing the provider unadvises them. The load events
 * test also checks that a handler's return value and ref argument flow back to the caller that
 * raised the event.
 */
using System;
using System.Collections.Generic;
using COMClientAPILib;
using Stubs.ConnectionPoints;
using Xunit;

namespace Tests.COMClientAPILib
{
    public class EventProviderTests
    {
        private class TestAlarm : Alarm { }

        [Fact]
        public void ClientEventsReachTheAddedHandlers()
        {
            // The container offers both event interfaces, but only the client events point is
            // raised in this test.
            ConnectionPointContainer lServer = new ConnectionPointContainer(typeof(_ICOMClientEvents), typeof(_IAsynchLoadEvents));
            ConnectionPoint lPoint = lServer[typeof(_ICOMClientEvents)];
            _ICOMClientEvents_EventProvider lProvider = new _ICOMClientEvents_EventProvider(lServer);
            _ICOMClientEvents_Event lEvents = lProvider;

            List<object> lSeen = new List<object>();
            _ICOMClientEvents_OnAlarmEventHandler lAlarm = a => lSeen.Add(a);
            _ICOMClientEvents_OnClientStateEventHandler lFirst = s => lSeen.Add("first " + s);
            _ICOMClientEvents_OnClientStateEventHandler lSecond = s => lSeen.Add("second " + s);
            lEvents.OnAlarm += lAlarm;
            lEvents.OnClientState += lFirst;
            lEvents.OnClientState += lSecond;
            // Three adds give three connections, so two handlers on one event still count as two
            // connections.
            Assert.Equal(3, lPoint.Count);

            TestAlarm lRaised = new TestAlarm();
            lPoint.Raise<_ICOMClientEvents>(s => s.OnAlarm(lRaised));
            lPoint.Raise<_ICOMClientEvents>(s => s.OnClientState(EClientState.eConnected));
            // Handlers of one event are called in the order they were added.
            Assert.Equal(new object[] { lRaised, "first eConnected", "second eConnected" }, lSeen);

            lEvents.OnClientState -= lFirst;
            lSeen.Clear();
            lPoint.Raise<_ICOMClientEvents>(s => s.OnClientState(EClientState.eDisconnected));
            // OnEvent has no handler, so raising it adds nothing to the list and does not fail.
            lPoint.Raise<_ICOMClientEvents>(s => s.OnEvent(new int[0]));
            Assert.Equal(new object[] { "second eDisconnected" }, lSeen);

            // Disposing the provider drops every remaining connection, here the two that were
            // left.
            lProvider.Dispose();
            Assert.Equal(0, lPoint.Count);
        }

        [Fact]
        public void LoadBatchesReturnTheHandlersAnswer()
        {
            ConnectionPointContainer lServer = new ConnectionPointContainer(typeof(_IAsynchLoadEvents));
            ConnectionPoint lPoint = lServer[typeof(_IAsynchLoadEvents)];
            _IAsynchLoadEvents_EventProvider lProvider = new _IAsynchLoadEvents_EventProvider(lServer);
            int lBatch = 0;
            // The handler records the batch size and replaces the array through ref, and the test
            // reads both back.
            _IAsynchLoadEvents_OnLoadEventHandler lHandler = (ref Array pObjects) => { lBatch = pObjects.Length; pObjects = new[] { "replaced" }; return true; };
            lProvider.OnLoad += lHandler;

            Array lObjects = new[] { 1, 2, 3 };
            bool lResult = false;
            lPoint.Raise<_IAsynchLoadEvents>(s => lResult = s.OnLoad(ref lObjects));
            Assert.True(lResult);
            Assert.Equal(3, lBatch);
            Assert.Equal(new[] { "replaced" }, lObjects);

            lProvider.OnLoad -= lHandler;
            Assert.Equal(0, lPoint.Count);
            // A sink helper created on its own, with no handler, answers false.
            Assert.False(new _IAsynchLoadEvents_SinkHelper().OnLoad(ref lObjects));
            // This container only offers the load events point, so adding a client event handler
            // to a provider over it throws COMException.
            Assert.Throws<System.Runtime.InteropServices.COMException>(() => new _ICOMClientEvents_EventProvider(lServer).OnAlarm += a => { });
        }
    }
}
