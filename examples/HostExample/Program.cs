// Plays a trading platform's part against the web service: first an NT8 strategy calling the
// manager directly, then an MT4 expert calling the static entry functions of PlatformTransmitCom2.
// Arguments: the service's base address and the C2APIKey.
using System;
using System.Collections.Generic;
using PlatformTransmitCom;

public class Program
{
    public static void Main(string[] args)
    {
        // The first argument is the service's base address. Without it, the posts go to port 8088
        // on the local machine.
        string sAddress = (args.Length > 0 ? args[0] : "http://127.0.0.1:8088/");
        // Without a second argument the key stays empty. The service in this document answers
        // every post that carries an empty C2APIKey with an error.
        string sKey = (args.Length > 1 ? args[1] : "");

        // NT8 strategy
        PlatformTransmitComManager pNT8 = new PlatformTransmitComManager(3, "8.1", 5);
        pNT8.mbSendToWebServerLive = false;
        // The given address goes into the simulated-service field, and the live flag was cleared
        // just before.
        pNT8.msWebServiceName_Simulated = sAddress;
        pNT8.msC2APIKey = sKey;
        // Writes msC2APIKey and the dialog flag into the ini file as "C2APIKey:" and
        // "DoNotShowDialogInitialization:" lines. It runs before SendInitialize so the file
        // already holds the key given here.
        pNT8.setLiteComDataToIniFile();
        // Status 1 means running. The service shown here refuses it with "IP Address conflict"
        // when a different address already holds the key.
        Console.WriteLine("NT8 SendInitialize(1): " + pNT8.SendInitialize(1));

        // NT8 hands its order over as a COM_Order object. The MT4 part further down passes the
        // same facts as plain arguments instead.
        COM_Order pOrder = new COM_Order
        {
            msAccount = "Sim101",
            msInstrument = "ES 03-27",
            meOrderAction = COM_Order.OrderAction.Buy,
            mePurpose = COM_Order.Purpose.ToOpen,
            mnQuantity = 1,
            mdAverageFillPrice = 6010.25,
            mnTime = DateTime.Now,
            msOrderId = "NT8-1"
        };
        Console.WriteLine("NT8 SendOrderData_NT8: " + pNT8.SendOrderData_NT8(pOrder));
        // For ORDEREXE_PT_Post_OK, logToPT builds a line of the form "C2 | ORD | POST |
        // Account=... | OrderID=..." from the order passed in.
        Console.WriteLine(pNT8.logToPT(pOrder, LogType.ORDEREXE_PT_Post_OK));

        COM_Position pPosition = new COM_Position { msAccount = "Sim101", mdAveragePrice = 6010.25, msInstrument = "ES 03-27", mnQuantity = 1 };
        Console.WriteLine("NT8 SendPositionData_NT8: " + pNT8.SendPositionData_NT8(new List<string> { "Sim101" }, new List<COM_Position> { pPosition }));
        // A position log line takes no order, so null is passed.
        Console.WriteLine(pNT8.logToPT(null, LogType.POSSYNC_PT_Resp));

        pNT8.SendDeinitialize();
        Console.WriteLine("NT8 SendDeinitialize");

        // MT4 expert
        PlatformTransmitCom2.CreateManager(sKey, 5, "4.0", 5);
        PlatformTransmitCom2Manager pMT4 = PlatformTransmitCom2Manager.mpManager;
        pMT4.mbSendToWebServerLive = false;
        pMT4.msWebServiceName_Simulated = sAddress;
        Console.WriteLine("MT4 SendInitialize2(1): " + PlatformTransmitCom2.SendInitialize2(1));

        // The values are only stored here. SendOrderData_MT4 on the next line posts them, and
        // nTime is given in Unix seconds.
        PlatformTransmitCom2.SendOrderData_set_MT4("MT4-1001", "ExampleExpert", 0.5, 1001, COM_Order.OrderType.Buy, 0.5, 1.0852,
            COM_Order.Purpose.ToOpen, "EURUSD", COM_Order.SymbolCalcMode.Forex, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        Console.WriteLine("MT4 SendOrderData_MT4: " + PlatformTransmitCom2.SendOrderData_MT4());
        // Both log lines are built from the order stored by the set call, so no order object is
        // passed.
        Console.WriteLine(pMT4.logToPT(null, LogType.ORDEREXE_PT_Post_OK));
        Console.WriteLine(pMT4.logToPT(null, LogType.ORDEREXE_PT_Resp));

        // Each add call queues one position. The send below posts both positions in one batch and
        // empties the queue.
        PlatformTransmitCom2.SendPositionData_add_MT4("MT4-1001", 1.0852, 0.5, "EURUSD", COM_Order.SymbolCalcMode.Forex);
        PlatformTransmitCom2.SendPositionData_add_MT4("MT4-1001", 1.2701, 0.2, "GBPUSD", COM_Order.SymbolCalcMode.Forex);
        // Active accounts go as one string, each name followed by " | ". The reply lists the
        // accounts separated by commas.
        Console.WriteLine("MT4 SendPositionData_MT4: " + PlatformTransmitCom2.SendPositionData_MT4("MT4-1001 | "));
        Console.WriteLine(pMT4.logToPT(null, LogType.POSSYNC_PT_Resp));

        // Deinitialize goes through the manager object, because the static class has no entry for
        // it.
        pMT4.SendDeinitialize();
        Console.WriteLine("MT4 SendDeinitialize");
    }
}
