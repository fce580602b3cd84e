/*
 * Carries one open position as public fields: account identity strings, prices, and size as lots,
 * quantity and volume, with int type fields starting at 99 like the order class.
 */
namespace PlatformTransmitCom
{
    public class COM_Position
    {
        public string msAccount = "";
        public string msAccountId = "";
        public string msAccountLogin = "";
        public string msAccountNumber = "";
        /// <summary>
        /// The two average-price fields both start at 0, and nothing keeps them in step.
        /// </summary>
        public double mdAveragePrice;
        public double mdAvgPrice;
        public string msInstrument = "";
        public int meInstrumentType = 99;
        public double mdLots;
        public int meMarketPosition = 99;
        public int mePositionType = 99;
        public double mdPriceOpen;
        public int mnQuantity;
        public int meSecurityType = 99;
        public string msSymbol = "";
        public int meSymbolCalcMode = 99;
        public int meType = 99;
        public double mdVolume;
    }
}
