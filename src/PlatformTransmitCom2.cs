/*
 * Routes calls from the TS9, TS10, MT4 and MT5 platforms to one shared PlatformTransmitCom2Manager
 * held in the static mpManager field. CreateManager has to run first, because every order,
 * position and initialize function reads the manager from that field. Orders work as
 * set-then-send: a SendOrderData_set_ call stores one order's values, and the matching
 * SendOrderData_ call posts them and returns the service's reply text. Positions are gathered the
 * same way: each SendPositionData_add_ call adds one, and SendPositionData_ posts the gathered
 * batch together with an active-accounts string. The registry functions and clearCacheData call
 * static members of the manager class, so they do not go through mpManager.
 */
namespace PlatformTransmitCom
{
	/// <summary>
	/// Entry functions for the TS9, TS10, MT4 and MT5 platforms, which call static functions of the
	/// library. CreateManager makes the manager in mpManager; the other functions pass their values
	/// on to it. Its public members (logToPT, SendDeinitialize, the settings) are reached through
	/// PlatformTransmitCom2Manager.mpManager.
	/// </summary>
	public static class PlatformTransmitCom2
	{
		/// <summary>
		/// Builds a manager without a key. Each CreateManager call replaces whatever manager
		/// mpManager held before, so the calls that follow all go to the newest one.
		/// </summary>
		public static void CreateManager(
			int source,
			bool createInstanceId)
		{
			PlatformTransmitCom2Manager.mpManager = new PlatformTransmitCom2Manager(source, createInstanceId);
		}

		/// <summary>
		/// This is the keyed overload. The tests pass source 5 with MT4 calls, 4 with TS9, 6 with
		/// MT5 and 7 with TS10. The example also passes 5 for MT4.
		/// </summary>
		public static void CreateManager(
			string sC2APIKey,
			int source,
			string sourceVersion,
			int nSendPositionFailRetryCycles)
		{
			PlatformTransmitCom2Manager.mpManager = new PlatformTransmitCom2Manager(sC2APIKey, source, sourceVersion, nSendPositionFailRetryCycles);
		}

		/// <summary>
		/// Passes on the manager's int result. The Initialize2 test expects 1 for status 1, and
		/// checks that the key was written to the ini file and posted to sendInitialize.
		/// </summary>
		public static int SendInitialize2(
			int nStatus)
		{
			return PlatformTransmitCom2Manager.mpManager.SendInitialize2(nStatus);
		}

		/// <summary>
		/// The enums arrive as plain ints. The TS9 test reads eOrderAction 1 to 4 as Buy, Sell,
		/// SellShort and BuyToCover. It reads nFilledTime as seconds from the start of the year
		/// 2000, so 86400 lands one day after that start.
		/// </summary>
		public static void SendOrderData_set_TS9(
			string sAccountId,
			double dAvgFilledPrice,
			int nFilledTime,
			string sOrderId,
			int eOrderAction,
			int eOrderType,
			int nPositionQuantity,
			int ePurpose,
			int nQuantity,
			int eSecurityType,
			string sSymbol)
		{
			PlatformTransmitCom2Manager.mpManager.SendOrderData_set_TS9(sAccountId, dAvgFilledPrice, nFilledTime, sOrderId, eOrderAction, eOrderType, nPositionQuantity, ePurpose, nQuantity, eSecurityType, sSymbol);
		}

		/// <summary>
		/// Takes the same arguments as TS9. The values stay stored until SendOrderData_TS10 posts
		/// them.
		/// </summary>
		public static void SendOrderData_set_TS10(
			string sAccountId,
			double dAvgFilledPrice,
			int nFilledTime,
			string sOrderId,
			int eOrderAction,
			int eOrderType,
			int nPositionQuantity,
			int ePurpose,
			int nQuantity,
			int eSecurityType,
			string sSymbol)
		{
			PlatformTransmitCom2Manager.mpManager.SendOrderData_set_TS10(sAccountId, dAvgFilledPrice, nFilledTime, sOrderId, eOrderAction, eOrderType, nPositionQuantity, ePurpose, nQuantity, eSecurityType, sSymbol);
		}

		/// <summary>
		/// nTime counts Unix seconds: the MT4 test passes 3600 and expects one hour past the epoch,
		/// posted as Eastern wall-clock ticks. The order types Buy, BuyLimit and BuyStop all log as
		/// Action=Buy.
		/// </summary>
		public static void SendOrderData_set_MT4(
			string sAccountNumber,
			string sExpert,
			double dLots,
			long nOrderTicket,
			int eOrderType,
			double dPositionLots,
			double dPrice,
			int ePurpose,
			string sSymbol,
			int eSymbolCalcMode,
			long nTime)
		{
			PlatformTransmitCom2Manager.mpManager.SendOrderData_set_MT4(sAccountNumber, sExpert, dLots, nOrderTicket, eOrderType, dPositionLots, dPrice, ePurpose, sSymbol, eSymbolCalcMode, nTime);
		}

		/// <summary>
		/// MT5 reports a deal. In the test, Qty comes from dVolume, OrderID from nDealTicket, and
		/// nTime counts Unix seconds as with MT4.
		/// </summary>
		public static void SendOrderData_set_MT5(
			string sAccountLogin,
			long nDealTicket,
			int eDealType,
			string sExpert,
			int eOrderType,
			int ePositionType,
			double dPositionVolume,
			double dPrice,
			int ePurpose,
			string sSymbol,
			int eSymbolCalcMode,
			long nTime,
			double dVolume)
		{
			PlatformTransmitCom2Manager.mpManager.SendOrderData_set_MT5(sAccountLogin, nDealTicket, eDealType, sExpert, eOrderType, ePositionType, dPositionVolume, dPrice, ePurpose, sSymbol, eSymbolCalcMode, nTime, dVolume);
		}

		/// <summary>
		/// Each send posts the values stored by the last matching set call. It returns the
		/// service's reply as received, for example "|O|Order 1 received for ESM26".
		/// </summary>
		public static string SendOrderData_TS9()
		{
			return PlatformTransmitCom2Manager.mpManager.SendOrderData_TS9();
		}

		public static string SendOrderData_TS10()
		{
			return PlatformTransmitCom2Manager.mpManager.SendOrderData_TS10();
		}

		public static string SendOrderData_MT4()
		{
			return PlatformTransmitCom2Manager.mpManager.SendOrderData_MT4();
		}

		public static string SendOrderData_MT5()
		{
			return PlatformTransmitCom2Manager.mpManager.SendOrderData_MT5();
		}

		/// <summary>
		/// Adds one position to the pending batch. Nothing is posted until SendPositionData_TS9
		/// runs.
		/// </summary>
		public static void SendPositionData_add_TS9(
			string sAccountId,
			double dAveragePrice,
			int ePositionType,
			int nQuantity,
			int eSecurityType,
			string sSymbol)
		{
			PlatformTransmitCom2Manager.mpManager.SendPositionData_add_TS9(sAccountId, dAveragePrice, ePositionType, nQuantity, eSecurityType, sSymbol);
		}

		public static void SendPositionData_add_TS10(
			string sAccountId,
			double dAveragePrice,
			int ePositionType,
			int nQuantity,
			int eSecurityType,
			string sSymbol)
		{
			PlatformTransmitCom2Manager.mpManager.SendPositionData_add_TS10(sAccountId, dAveragePrice, ePositionType, nQuantity, eSecurityType, sSymbol);
		}

		public static void SendPositionData_add_MT4(
			string sAccountNumber,
			double dAveragePrice,
			double dLots,
			string sSymbol,
			int eSymbolCalcMode)
		{
			PlatformTransmitCom2Manager.mpManager.SendPositionData_add_MT4(sAccountNumber, dAveragePrice, dLots, sSymbol, eSymbolCalcMode);
		}

		public static void SendPositionData_add_MT5(
			string sAccountLogin,
			double dPriceOpen,
			string sSymbol,
			int eSymbolCalcMode,
			int eType,
			double dVolume)
		{
			PlatformTransmitCom2Manager.mpManager.SendPositionData_add_MT5(sAccountLogin, dPriceOpen, sSymbol, eSymbolCalcMode, eType, dVolume);
		}

		/// <summary>
		/// activeAccounts lists account names, each followed by " | ". The call posts the pending
		/// positions and leaves the batch empty, so a second call straight after posts 0 positions.
		/// </summary>
		public static string SendPositionData_TS9(
			string activeAccounts)
		{
			return PlatformTransmitCom2Manager.mpManager.SendPositionData_TS9(activeAccounts);
		}

		public static string SendPositionData_TS10(
			string activeAccounts)
		{
			return PlatformTransmitCom2Manager.mpManager.SendPositionData_TS10(activeAccounts);
		}

		public static string SendPositionData_MT4(
			string activeAccounts)
		{
			return PlatformTransmitCom2Manager.mpManager.SendPositionData_MT4(activeAccounts);
		}

		public static string SendPositionData_MT5(
			string activeAccounts)
		{
			return PlatformTransmitCom2Manager.mpManager.SendPositionData_MT5(activeAccounts);
		}

		/// <summary>
		/// Goes to a static registry that no manager instance owns. State 1 always adds an entry
		/// under sIdData, and a later call with an id adopts the first entry of that sIdData that
		/// has no id yet. State -1 removes the entry with that id, and for an unknown id it adds
		/// nothing.
		/// </summary>
		public static void RegisterOrderToUpdate(
			string sId,
			string sIdData,
			int nState,
			string sData)
		{
			PlatformTransmitCom2Manager.RegisterOrderToUpdate(sId, sIdData, nState, sData);
		}

		/// <summary>
		/// Hands out one pending entry, or an empty string when none is waiting. An entry is handed
		/// out only once.
		/// </summary>
		public static string GetRegisteredOrderToUpdate()
		{
			return PlatformTransmitCom2Manager.GetRegisteredOrderToUpdate();
		}

		/// <summary>
		/// Empties the registry, so entries still pending are never handed out.
		/// </summary>
		public static void clearCacheData()
		{
			PlatformTransmitCom2Manager.clearCacheData();
		}
	}
}
