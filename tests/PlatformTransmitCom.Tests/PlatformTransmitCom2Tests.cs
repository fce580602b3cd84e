/*
 * Drives each TS and MT platform through PlatformTransmitCom2's static functions and checks three
 * things: the JSON fields posted, the reply text handed back, and the log lines logToPT builds
 * from the stored order. createManager makes a keyed manager and passes it to Server.Use.
 * Server.LastPost then returns the latest body posted to a named endpoint. Because mpManager and
 * the order registry are static, each posting test creates its own manager under its own key, and
 * the registry test clears the cache first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using PlatformTransmitCom;
using Xunit;

namespace PlatformTransmitCom.Tests
{
    // The TS and MT platforms' jobs, through the static entry functions as those platforms call them
    public class PlatformTransmitCom2Tests
    {
        private static PlatformTransmitCom2Manager createManager(string sKey, int nSource)
        {
            // Creating a manager replaces mpManager, so the static calls that follow reach the
            // manager made here.
            PlatformTransmitCom2.CreateManager(sKey, nSource, "1.0", 5);
            return Server.Use(PlatformTransmitCom2Manager.mpManager, sKey);
        }

        // Eastern wall-clock ticks of a platform's local time
        private static long easternTicks(DateTime dtLocal)
        {
            // Expected Time fields are built the way the posts carry them: a local DateTime
            // converted to New York wall-clock time, taken as ticks.
            return TimeZoneInfo.ConvertTime(dtLocal, TimeZoneInfo.Local, TimeZoneInfo.FindSystemTimeZoneById("America/New_York")).Ticks;
        }

        [Fact]
        public void MT4OrderPostsTheSetValuesAndLogLinesNameItsCodes()
        {
            PlatformTransmitCom2Manager pManager = createManager("key-mt4", 5);

            // A SellLimit order with ToClose. The log shows Action=Sell.ToClose, Qty comes from
            // dLots 0.5 rather than dPositionLots 0.7, and 3600 seconds becomes one hour past the
            // Unix epoch.
            PlatformTransmitCom2.SendOrderData_set_MT4("MT4-1", "Expert1", 0.5, 1001, COM_Order.OrderType.SellLimit, 0.7, 1.0852,
                COM_Order.Purpose.ToClose, "EURUSD", COM_Order.SymbolCalcMode.Forex, 3600);
            // The reply comes back exactly as the server sent it, including its "|O|" prefix.
            Assert.Equal("|O|Order 1 received for EURUSD", PlatformTransmitCom2.SendOrderData_MT4());
            JsonElement pPost = Server.LastPost("sendOrder");
            Assert.Equal("MT4-1", pPost.GetProperty("AccountNumber").GetString());
            Assert.Equal("Expert1", pPost.GetProperty("Expert").GetString());
            // The posted JSON keeps MT4's own field names, such as AccountNumber and OrderTicket,
            // rather than shared ones.
            Assert.Equal(1001, pPost.GetProperty("OrderTicket").GetInt64());
            Assert.Equal(COM_Order.OrderType.SellLimit, pPost.GetProperty("OrderType").GetInt32());
            Assert.Equal(0.7, pPost.GetProperty("PositionLots").GetDouble());
            Assert.Equal(1.0852, pPost.GetProperty("Price").GetDouble());
            Assert.Equal(easternTicks(new DateTime(1970, 1, 1, 1, 0, 0)), pPost.GetProperty("Time").GetInt64());
            Assert.Equal("C2 | ORD | POST | Account=MT4-1 | Symbol=EURUSD | Action=Sell.ToClose | Qty=0.5 | Price=1.0852 | Time="
                + new DateTime(1970, 1, 1, 1, 0, 0).ToString() + " | OrderID=1001", pManager.logToPT(null, LogType.ORDEREXE_PT_Post_OK));
            // For MT4 the QntLow warning names a minimum of 0.1. It drops the purpose from the
            // action and leaves out Account and Time.
            Assert.Equal("C2 | ORD | Warn | Minimum Lot Size is 0.1 | Symbol=EURUSD | Action=Sell | Qty=0.5 | Price=1.0852 | OrderID=1001",
                pManager.logToPT(null, LogType.ORDEREXE_PT_Post_NOK_QntLow));

            foreach (int eOrderType in new[] { COM_Order.OrderType.Buy, COM_Order.OrderType.BuyLimit, COM_Order.OrderType.BuyStop })
            {
                // Only the Action field is checked here, to show that every buy order type logs as
                // plain Buy with its purpose.
                PlatformTransmitCom2.SendOrderData_set_MT4("MT4-1", "", 1, 1, eOrderType, 0, 1, COM_Order.Purpose.ToOpen, "EURUSD", 0, 0);
                Assert.Contains(" | Action=Buy.ToOpen | ", pManager.logToPT(null, LogType.ORDEREXE_PT_Post_OK));
            }

            Dictionary<int, string> dicCalcModes = new Dictionary<int, string>
            {
                { COM_Order.SymbolCalcMode.Forex, "Forex" }, { COM_Order.SymbolCalcMode.CFD, "Future" },
                { COM_Order.SymbolCalcMode.CFD_CurrencyPair, "Future" }, { COM_Order.SymbolCalcMode.CFD_RareCurrencyPair, "Future" },
                { COM_Order.SymbolCalcMode.CFD_Index, "Index" }, { COM_Order.SymbolCalcMode.CFD_IndexBased, "Index" },
                { COM_Order.SymbolCalcMode.CFD_Stock, "Stock" }
            };
            foreach (KeyValuePair<int, string> pMode in dicCalcModes)
            {
                // The line carries only the symbol and the mode's name. Forex itself also produces
                // the warning text, so logToPT formats the line whatever the mode is.
                PlatformTransmitCom2.SendOrderData_set_MT4("MT4-1", "", 1, 1, 0, 0, 1, 0, "US30", pMode.Key, 0);
                Assert.Equal("C2 | ORD | Warn | Only Forex Symbols are supported | Symbol=US30 | CalcMode=" + pMode.Value,
                    pManager.logToPT(null, LogType.ORDEREXE_PT_Post_NOK_OnlyForex));
            }
        }

        [Fact]
        public void TS9OrderCountsSecondsFrom2000AndNamesTheActionCodes()
        {
            PlatformTransmitCom2Manager pManager = createManager("key-ts9", 4);

            // Action 3 means SellShort and quantity is 2. 86400 seconds is one day past the start
            // of 2000, so FilledTime is the Eastern ticks of that next day.
            PlatformTransmitCom2.SendOrderData_set_TS9("TS-1", 5001.5, 86400, "TS-ORD-1", 3, 2, 0, COM_Order.Purpose.ToOpen, 2, 1, "ESM26");
            Assert.Equal("|O|Order 1 received for ESM26", PlatformTransmitCom2.SendOrderData_TS9());
            JsonElement pPost = Server.LastPost("sendOrder");
            Assert.Equal("TS-1", pPost.GetProperty("AccountId").GetString());
            Assert.Equal(5001.5, pPost.GetProperty("AvgFilledPrice").GetDouble());
            Assert.Equal(easternTicks(new DateTime(2000, 1, 2)), pPost.GetProperty("FilledTime").GetInt64());
            Assert.Equal("C2 | ORD | POST | Account=TS-1 | Symbol=ESM26 | Action=SellShort.ToOpen | Qty=2 | Price=5001.5 | Time="
                + new DateTime(2000, 1, 2).ToString() + " | OrderID=TS-ORD-1", pManager.logToPT(null, LogType.ORDEREXE_PT_Post_OK));

            // Index 0 is left empty, so each action code points straight at its own name.
            string[] asActions = { "", "Buy", "Sell", "SellShort", "BuyToCover" };
            for (int eOrderAction = 1; eOrderAction <= 4; eOrderAction++)
            {
                // Only the action changes on each pass. ToClose shows that the purpose still
                // follows after the dot.
                PlatformTransmitCom2.SendOrderData_set_TS9("TS-1", 1, 0, "", eOrderAction, 0, 0, COM_Order.Purpose.ToClose, 1, 0, "ESM26");
                Assert.Contains(" | Action=" + asActions[eOrderAction] + ".ToClose | ", pManager.logToPT(null, LogType.ORDEREXE_PT_Post_OK));
            }
        }

        [Fact]
        public void MT5OrderPostsTheDealAndNamesTheDealType()
        {
            PlatformTransmitCom2Manager pManager = createManager("key-mt5", 6);

            // Qty comes from dVolume 0.3 and OrderID from deal ticket 501. 7200 seconds is two
            // hours past the Unix epoch.
            PlatformTransmitCom2.SendOrderData_set_MT5("MT5-1", 501, COM_Order.DealType.Sell, "Expert5", 1, 0, 0.3, 1.27, COM_Order.Purpose.ToOpen, "GBPUSD", 0, 7200, 0.3);
            Assert.Equal("|O|Order 1 received for GBPUSD", PlatformTransmitCom2.SendOrderData_MT5());
            JsonElement pPost = Server.LastPost("sendOrder");
            Assert.Equal("MT5-1", pPost.GetProperty("AccountLogin").GetString());
            Assert.Equal(501, pPost.GetProperty("DealTicket").GetInt64());
            Assert.Equal(COM_Order.DealType.Sell, pPost.GetProperty("DealType").GetInt32());
            Assert.Equal(easternTicks(new DateTime(1970, 1, 1, 2, 0, 0)), pPost.GetProperty("Time").GetInt64());
            Assert.Equal("C2 | ORD | POST | Account=MT5-1 | Symbol=GBPUSD | Action=Sell.ToOpen | Qty=0.3 | Price=1.27 | Time="
                + new DateTime(1970, 1, 1, 2, 0, 0).ToString() + " | OrderID=501", pManager.logToPT(null, LogType.ORDEREXE_PT_Post_OK));

            // A Buy deal with ToClose is expected to log as Action=Buy.ToClose.
            PlatformTransmitCom2.SendOrderData_set_MT5("MT5-1", 502, COM_Order.DealType.Buy, "", 0, 0, 0, 1, COM_Order.Purpose.ToClose, "GBPUSD", 0, 0, 1);
            Assert.Contains(" | Action=Buy.ToClose | ", pManager.logToPT(null, LogType.ORDEREXE_PT_Post_OK));
        }

        [Fact]
        public void AddedPositionsGoInOneBatchThatTheSendEmpties()
        {
            createManager("key-pos-ts10", 7);

            // The two adds build one pending batch of two positions on two accounts. Nothing is
            // posted before the send.
            PlatformTransmitCom2.SendPositionData_add_TS10("TS-1", 5001.5, 1, 2, 1, "ESM26");
            PlatformTransmitCom2.SendPositionData_add_TS10("TS-2", 180.25, 2, 3, 1, "NQM26");
            // The reply counts the posted Positions array and lists the accounts from the string,
            // where each name ends with " | ".
            Assert.Equal("|P|2 positions synced for TS-1, TS-2", PlatformTransmitCom2.SendPositionData_TS10("TS-1 | TS-2 | "));
            Assert.Equal("NQM26", Server.LastPost("sendPosition").GetProperty("Positions")[1].GetProperty("Symbol").GetString());

            // The earlier send emptied the batch, so this send posts 0 positions.
            Assert.Equal("|P|0 positions synced for TS-1", PlatformTransmitCom2.SendPositionData_TS10("TS-1 | "));
        }

        [Fact]
        public void Initialize2WritesTheKeyIntoTheIniFileAndPosts()
        {
            createManager("key-init2", 5);
            // TestFolder.Use runs before SendInitialize2, which writes the key into msIniFile; the
            // test then reads that file.
            TestFolder.Use();

            // SendInitialize2 writes the manager's own key into the ini file and posts it to
            // sendInitialize, returning 1 here.
            Assert.Equal(1, PlatformTransmitCom2.SendInitialize2(1));

            Assert.Contains("C2APIKey: key-init2", File.ReadAllText(PlatformTransmitComManager.msIniFile));
            Assert.Equal("key-init2", Server.LastPost("sendInitialize").GetProperty("C2APIKey").GetString());
        }

        [Fact]
        public void RegistryAddsAdoptsRemovesAndHandsOutOrdersOnce()
        {
            // The registry is static and outlives each test, so it is emptied first.
            PlatformTransmitCom2.clearCacheData();

            // State 1 always adds, so the same sIdData stands twice without an id
            PlatformTransmitCom2.RegisterOrderToUpdate("", "tag-A", 1, "|data-1");
            PlatformTransmitCom2.RegisterOrderToUpdate("", "tag-A", 1, "|data-2");
            // Each later id adopts the first entry of that sIdData still without one
            PlatformTransmitCom2.RegisterOrderToUpdate("ID-1", "tag-A", 8, "other");
            // ID-1 adopts the first tag-A entry, the one holding data-1. The handed-out text is
            // the id followed by that entry's data; the "other" passed with state 8 does not
            // appear.
            Assert.Equal("ID-1|data-1", PlatformTransmitCom2.GetRegisteredOrderToUpdate());
            // An entry is handed out only once. The second tag-A entry still has no id, so it is
            // not handed out either.
            Assert.Equal("", PlatformTransmitCom2.GetRegisteredOrderToUpdate());
            PlatformTransmitCom2.RegisterOrderToUpdate("ID-2", "tag-A", 8, "other");
            // ID-2 adopts the remaining tag-A entry.
            Assert.Equal("ID-2|data-2", PlatformTransmitCom2.GetRegisteredOrderToUpdate());

            // -1 removes the matched entry, so a later state 8 for that id starts a new one
            PlatformTransmitCom2.RegisterOrderToUpdate("ID-3", "", 5, "|old");
            // The removal matches by id and takes away the entry that state 5 registered.
            PlatformTransmitCom2.RegisterOrderToUpdate("ID-3", "", -1, "");
            PlatformTransmitCom2.RegisterOrderToUpdate("ID-3", "", 8, "|data-3");
            // An entry first registered under its id is handed out as its data alone, with no id
            // in front.
            Assert.Equal("|data-3", PlatformTransmitCom2.GetRegisteredOrderToUpdate());

            // -1 for an unknown id adds nothing
            PlatformTransmitCom2.RegisterOrderToUpdate("ID-4", "", -1, "|removed");
            PlatformTransmitCom2.RegisterOrderToUpdate("ID-4", "", 8, "|data-4");
            // Only data-4 comes out, which shows the -1 call for ID-4 left nothing behind.
            Assert.Equal("|data-4", PlatformTransmitCom2.GetRegisteredOrderToUpdate());

            PlatformTransmitCom2.RegisterOrderToUpdate("ID-5", "", 8, "|data-5");
            // Clearing drops the ID-5 entry before it is ever handed out.
            PlatformTransmitCom2.clearCacheData();
            Assert.Equal("", PlatformTransmitCom2.GetRegisteredOrderToUpdate());
        }
    }
}
