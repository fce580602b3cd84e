/*
 * Checks the text of the manager's log lines, its four log files, the static instance counter and
 * the version parser. logToPT returns a " | "-separated line that starts with "C2", and its fields
 * depend on the LogType. For NT orders, the price comes from mdAverageFillPrice under source 3 and
 * from mdAvgFillPrice under source 2. Each order test sets both fields to different values, which
 * shows which one is read.
 */
using System;
using System.IO;
using PlatformTransmitCom;
using Xunit;

namespace PlatformTransmitCom.Tests
{
    public class ManagerTests
    {
        [Fact]
        public void LogLineOfNT8OrderNamesActionPurposeAndAverageFillPrice()
        {
            PlatformTransmitComManager pManager = new PlatformTransmitComManager(3, "8.1", 5);
            COM_Order pOrder = new COM_Order
            {
                msAccount = "Sim101",
                msInstrument = "ES 03-27",
                meOrderAction = COM_Order.OrderAction.SellShort,
                mePurpose = COM_Order.Purpose.ToOpen,
                mnQuantity = 2,
                mdAverageFillPrice = 6012.25,
                mdAvgFillPrice = 1,
                mnTime = new DateTime(2026, 3, 2, 9, 30, 0),
                msOrderId = "ord-7"
            };

            // Action joins meOrderAction and mePurpose with a dot. Time is the order's DateTime in
            // its default ToString form.
            Assert.Equal("C2 | ORD | POST | Account=Sim101 | Symbol=ES 03-27 | Action=SellShort.ToOpen | Qty=2 | Price=6012.25 | Time="
                + pOrder.mnTime.ToString() + " | OrderID=ord-7", pManager.logToPT(pOrder, LogType.ORDEREXE_PT_Post_OK));
        }

        [Fact]
        public void QntLowLineOfNT7OrderUsesAvgFillPrice()
        {
            PlatformTransmitComManager pManager = new PlatformTransmitComManager(2, "7.0", 5);
            COM_Order pOrder = new COM_Order
            {
                msInstrument = "6E 03-27",
                meOrderAction = COM_Order.OrderAction.BuyToCover,
                mePurpose = COM_Order.Purpose.ToClose,
                mnQuantity = 5000,
                mdAvgFillPrice = 1.5,
                mdAverageFillPrice = 9,
                msOrderId = "ord-8"
            };

            // Under source 2, the QntLow warning names a minimum of 10000 and leaves out Account
            // and Time.
            Assert.Equal("C2 | ORD | Warn | Minimum Lot Size is 10000 | Symbol=6E 03-27 | Action=BuyToCover.ToClose | Qty=5000 | Price=1.5 | OrderID=ord-8",
                pManager.logToPT(pOrder, LogType.ORDEREXE_PT_Post_NOK_QntLow));
        }

        [Fact]
        public void StartLineCarriesTheText()
        {
            PlatformTransmitComManager pManager = new PlatformTransmitComManager(3, false);

            // For ACCOUNT_PT_Start the object passed in is a plain string, and it is placed at the
            // end of the line.
            Assert.Equal("C2 | CLIENT | STARTED | Sim101", pManager.logToPT("Sim101", LogType.ACCOUNT_PT_Start));
        }

        [Fact]
        public void LogMethodsAppendATimedLineToTheirOwnFiles()
        {
            TestFolder.Use();
            PlatformTransmitComManager.addToLogFile_DEBUG("DEBUG text");
            PlatformTransmitComManager.addToLogFile_ACCOUNT("ACCOUNT text");
            PlatformTransmitComManager.addToLogFile_ORDEREXE("ORDEREXE text");
            PlatformTransmitComManager.addToLogFile_POSSYNC("POSSYNC text");
            PlatformTransmitComManager.addToLogFile_POSSYNC("POSSYNC again");

            foreach (string sName in new[] { "DEBUG", "ACCOUNT", "ORDEREXE", "POSSYNC" })
            {
                // Each log has its own file: msFolder, a backslash, the log name and ".log".
                // Deleting the file after reading means the next run starts again from one line.
                string sFile = PlatformTransmitComManager.msFolder + "\\" + sName + ".log";
                string[] asLines = File.ReadAllLines(sFile);
                File.Delete(sFile);

                // Every line begins with a "yyyy-MM-dd HH:mm:ss | " timestamp. The second POSSYNC
                // call appends instead of overwriting, which gives 2 lines.
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \| " + sName + " text$", asLines[0]);
                Assert.Equal(sName == "POSSYNC" ? 2 : 1, asLines.Length);
            }
        }

        [Fact]
        public void InstanceExistsOnlyWhileOneIsAdded()
        {
            // The call returns whether an instance existed before it; true adds one and false
            // removes one. Traced: 0 to 1 gives false, 1 to 2 true, 2 to 1 true, 1 to 0 true, and
            // 0 to 1 false again.
            Assert.False(PlatformTransmitComManager.platformTransmitInstanceExists(true));
            Assert.True(PlatformTransmitComManager.platformTransmitInstanceExists(true));
            Assert.True(PlatformTransmitComManager.platformTransmitInstanceExists(false));
            Assert.True(PlatformTransmitComManager.platformTransmitInstanceExists(false));
            Assert.False(PlatformTransmitComManager.platformTransmitInstanceExists(true));
            // Removes the last instance, so the static counter is back to zero for other tests.
            PlatformTransmitComManager.platformTransmitInstanceExists(false);
        }

        [Fact]
        public void VersionIsReadFromTheFullName()
        {
            // The result is the value of the "Version=" field. A name without that field gives an
            // empty string.
            Assert.Equal("1.2.3.4", PlatformTransmitComManager.getVersionFromAssemblyFullName(
                "PlatformTransmitCom, Version=1.2.3.4, Culture=neutral, PublicKeyToken=null"));
            Assert.Equal("", PlatformTransmitComManager.getVersionFromAssemblyFullName("PlatformTransmitCom"));
        }
    }
}
