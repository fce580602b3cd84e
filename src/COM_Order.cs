/*
 * Carries one order or deal as public fields: account identity strings, prices, lots, quantities,
 * times, and int type fields whose possible codes are the int constants in the nested static
 * classes. Clone gives an independent copy of the whole record.
 */
using System;

namespace PlatformTransmitCom
{
    public class COM_Order
    {
        public string msAccount = "";
        public string msAccountId = "";
        public string msAccountLogin = "";
        public string msAccountNumber = "";
        /// <summary>
        /// 99 lies outside every code below, which range from 0 up to at most 6, so a field still
        /// at 99 matches none of them.
        /// </summary>
        public int meDealType = 99;
        /// <summary>
        /// The three average-price fields each start at 0 and are set separately, and nothing here
        /// keeps them equal.
        /// </summary>
        public double mdAverageFillPrice;
        public double mdAvgFilledPrice;
        public double mdAvgFillPrice;
        public string msExecutionId = "";
        public string msExpert = "";
        public long mnDealTicket;
        /// <summary>
        /// mnFilledTime is a DateTime despite its prefix, and while unset it holds
        /// DateTime.MinValue, as mnTime does.
        /// </summary>
        public DateTime mnFilledTime;
        public double mdLots;
        public string msInstrument = "";
        public int meInstrumentType = 99;
        public int meMarketPosition = 99;
        public int meOrderAction = 99;
        public string msOrderId = "";
        public int meOrderType = 99;
        public long mnOrderTicket;
        public double mdPositionLots;
        public int mnPositionQuantity;
        public double mdPositionVolume;
        public int mePositionType = 99;
        public double mdPrice;
        public int mnQuantity;
        public int mePurpose = 99;
        public int meSecurityType = 99;
        public string msSymbol = "";
        public int meSymbolCalcMode = 99;
        public DateTime mnTime;
        public double mdVolume;

        // The type fields above are int (99 = never set), so each group of codes is a set of int
        // constants rather than an enum.
        public static class OrderAction
        {
            public const int Buy = 0;
            public const int BuyToCover = 1;
            public const int Sell = 2;
            public const int SellShort = 3;
        }

        public static class Purpose
        {
            public const int ToOpen = 0;
            public const int ToClose = 1;
        }

        //MT4 order type codes
        public static class OrderType
        {
            /// <summary>
            /// The same name can carry different codes in different classes: OrderType.Sell and
            /// DealType.Sell are 1, while OrderAction.Sell is 2, so test a field only against its
            /// own class.
            /// </summary>
            public const int Buy = 0;
            public const int Sell = 1;
            public const int BuyLimit = 2;
            public const int SellLimit = 3;
            public const int BuyStop = 4;
            public const int SellStop = 5;
        }

        //MT5 deal types
        public static class DealType
        {
            public const int Buy = 0;
            public const int Sell = 1;
        }

        public static class SymbolCalcMode
        {
            public const int Forex = 0;
            public const int CFD = 1;
            public const int CFD_CurrencyPair = 2;
            public const int CFD_RareCurrencyPair = 3;
            public const int CFD_Index = 4;
            public const int CFD_IndexBased = 5;
            public const int CFD_Stock = 6;
        }

        /// <summary>
        /// MemberwiseClone copies every field. All fields are value types or immutable strings, so
        /// later changes to the copy never show up in the original.
        /// </summary>
        public COM_Order Clone()
        {
            return (COM_Order) this.MemberwiseClone();
        }
    }
}
