/*
 * Stages data in instance fields before sending it through base methods. Order sends take two
 * steps: a SendOrderData_set_* call builds one order, and the matching parameterless
 * SendOrderData_* call sends it. Position sends repeat SendPositionData_add_* to build a list,
 * then SendPositionData_*(activeAccounts) sends the list and clears it. A static cache of four
 * parallel lists, shared by every instance, tracks orders to update. RegisterOrderToUpdate adds,
 * matches, updates or removes cache entries, and GetRegisteredOrderToUpdate takes out the entry in
 * state 8.
 */
using System;
using System.Collections.Generic;

namespace PlatformTransmitCom
{
	public class PlatformTransmitCom2Manager :
		PlatformTransmitComManager
	{
		public static PlatformTransmitCom2Manager mpManager		 = null;

		/// <summary>
		/// The four lists are parallel: index i in each describes the same cached order, so every
		/// add and remove must touch all four to keep their lengths equal.
		/// </summary>
		static List<string> lstOrderToUpdateId = new List<string>    ();
		static List<string> lstOrderToUpdateIdData = new List<string>();
		static List<int>	lstOrderToUpdateState  = new List<int>   ();
		static List<string> lstOrderToUpdateData   = new List<string>();

		internal PlatformTransmitCom2Manager (
			int source,
			bool createInstanceId) :
			base(source, createInstanceId)
		{
		}

		internal PlatformTransmitCom2Manager (
			string sC2APIKey,
			int source,
			string sourceVersion,
			int nSendPositionFailRetryCycles) :
			base(source, sourceVersion, nSendPositionFailRetryCycles)
		{
			// The base receives the retry cycle count, and the API key is kept afterwards in
			// msC2APIKey.
			msC2APIKey = sC2APIKey;
		}

		internal static void clearCacheData()
		{
			// Clearing all four together keeps them aligned; being static, this empties the cache
			// for every instance.
			lstOrderToUpdateId.Clear();
			lstOrderToUpdateIdData.Clear();
			lstOrderToUpdateState.Clear();
			lstOrderToUpdateData.Clear();
		}

		internal int SendInitialize2(
			int nStatus)
		{
			// The ini-file write runs before the base SendInitialize, whose result is returned
			// unchanged.
			setLiteComDataToIniFile();
			return SendInitialize(nStatus);
		}

		internal void SendOrderData_set_TS9(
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
			// nFilledTime counts seconds from midnight 1 Jan 2000; for example, 86400 gives 2 Jan
			// 2000 00:00.
			DateTime dtFilledTime0h = new DateTime(2000, 1, 1);

			dtFilledTime0h = dtFilledTime0h.AddSeconds(nFilledTime);

			// Replaces any previously staged order, so only the latest set call reaches
			// SendOrderData_TS9.
			mOrderDataToSend = new COM_Order
										{
											msAccountId = sAccountId,
											mdAvgFilledPrice = dAvgFilledPrice,

                                            mnFilledTime = dtFilledTime0h,
											msOrderId = sOrderId,

                                            meOrderAction = eOrderAction,
											meOrderType = eOrderType,

                                            mnPositionQuantity = nPositionQuantity,
											mePurpose = ePurpose,

                                            mnQuantity = nQuantity,
											meSecurityType = eSecurityType,
                                            msSymbol = sSymbol
                                        };
		}

		internal void SendOrderData_set_TS10(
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
			// Same epoch and conversion as the TS9 variant.
			DateTime dtFilledTime0h = new DateTime(2000, 1, 1);

			dtFilledTime0h = dtFilledTime0h.AddSeconds(nFilledTime);

			mOrderDataToSend = new COM_Order
											{
						msAccountId = sAccountId,
						mdAvgFilledPrice = dAvgFilledPrice,
						mnFilledTime = dtFilledTime0h,
						msOrderId = sOrderId,
						meOrderAction = eOrderAction,
						meOrderType = eOrderType,
						mnPositionQuantity = nPositionQuantity,
						mePurpose = ePurpose,
						mnQuantity = nQuantity,
						meSecurityType = eSecurityType,
						msSymbol = sSymbol
											};
		}

		internal void SendOrderData_set_MT4(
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
			// nTime is Unix seconds; for example, 3600 gives 1970-01-01 01:00. AddSeconds throws
			// ArgumentOutOfRangeException if the result falls outside the DateTime range.
			DateTime dtTime1Jan1970 = new DateTime(1970, 1, 1);

			dtTime1Jan1970 = dtTime1Jan1970.AddSeconds(nTime);

			// Only the MT4-relevant fields are set; all other COM_Order fields keep their
			// defaults.
			mOrderDataToSend = new COM_Order
										{
											msAccountNumber = sAccountNumber,
											msExpert = sExpert,
											mdLots = dLots,
											mnOrderTicket = nOrderTicket,
											meOrderType = eOrderType,
											mdPositionLots = dPositionLots,
											mdPrice = dPrice,
											mePurpose = ePurpose,
											msSymbol = sSymbol,
											meSymbolCalcMode = eSymbolCalcMode,
											mnTime = dtTime1Jan1970
										};
		}

		internal void SendOrderData_set_MT5(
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
			DateTime dtTime1Jan1970 = new DateTime(1970, 1, 1);

			dtTime1Jan1970 = dtTime1Jan1970.AddSeconds(nTime);

			// Only the MT5-relevant fields are set; all other COM_Order fields keep their
			// defaults.
			mOrderDataToSend = new COM_Order
										{
											msAccountLogin = sAccountLogin,
											mnDealTicket = nDealTicket,
											meDealType = eDealType,
											msExpert = sExpert,
											meOrderType = eOrderType,
											mePositionType = ePositionType,
											mdPositionVolume = dPositionVolume,
											mdPrice = dPrice,
											mePurpose = ePurpose,
											msSymbol = sSymbol,
											meSymbolCalcMode = eSymbolCalcMode,
											mnTime = dtTime1Jan1970,
											mdVolume = dVolume
										};
		}

		internal string SendOrderData_TS9()
		{
			// Sends the order staged by the last SendOrderData_set_TS9 call; this wrapper does not
			// reset it.
			return SendOrderData_TS9(mOrderDataToSend);
		}

		internal string SendOrderData_TS10()
		{
			return SendOrderData_TS10(mOrderDataToSend);
		}

		internal string SendOrderData_MT4()
		{
			return SendOrderData_MT4(mOrderDataToSend);
		}

		internal string SendOrderData_MT5()
		{
			return SendOrderData_MT5(mOrderDataToSend);
		}

		internal void SendPositionData_add_TS9(
			string sAccountId,
			double dAveragePrice,
			int ePositionType,
			int nQuantity,
			int eSecurityType,
			string sSymbol)
		{
			COM_Position lComPosition = new COM_Position
														{
															msAccountId = sAccountId,
															mdAveragePrice = dAveragePrice,
															mePositionType = ePositionType,
															mnQuantity = nQuantity,
															meSecurityType = eSecurityType,
															msSymbol = sSymbol
														};

			// Calls accumulate; entries for the same symbol are not merged here.
			mPositionsDataToSend.Add(lComPosition);
		}

		internal void SendPositionData_add_TS10(
			string sAccountId,
			double dAveragePrice,
			int ePositionType,
			int nQuantity,
			int eSecurityType,
			string sSymbol)
		{
			COM_Position lComPosition = new COM_Position
														{
															msAccountId = sAccountId,
															mdAveragePrice = dAveragePrice,
															mePositionType = ePositionType,
															mnQuantity = nQuantity,
															meSecurityType = eSecurityType,
															msSymbol = sSymbol
														};

			mPositionsDataToSend.Add(lComPosition);
		}

		internal void SendPositionData_add_MT4(
			string sAccountNumber,
			double dAveragePrice,
			double dLots,
			string sSymbol,
			int eSymbolCalcMode)
		{
			COM_Position lComPosition = new COM_Position
														{
															msAccountNumber = sAccountNumber,
															mdAveragePrice = dAveragePrice,
															mdLots = dLots,
															msSymbol = sSymbol,
															meSymbolCalcMode = eSymbolCalcMode
														};

			mPositionsDataToSend.Add(lComPosition);
		}

		internal void SendPositionData_add_MT5(
			string sAccountLogin,
			double dPriceOpen,
			string sSymbol,
			int eSymbolCalcMode,
			int eType,
			double dVolume)
		{
			COM_Position lComPosition = new COM_Position
														{
															msAccountLogin = sAccountLogin,
															mdPriceOpen = dPriceOpen,
															msSymbol = sSymbol,
															meSymbolCalcMode = eSymbolCalcMode,
															meType = eType,
															mdVolume = dVolume
														};

			mPositionsDataToSend.Add(lComPosition);
		}

		internal string SendPositionData_TS9(
			string activeAccounts)
		{
			string resp = SendPositionData_TS9(activeAccounts, mPositionsDataToSend);

			// Clear runs after the send whatever the response, so the next batch starts empty; if
			// the base call throws, Clear is skipped and the positions stay staged.
			mPositionsDataToSend.Clear();

			return resp;
		}

		internal string SendPositionData_TS10(
			string activeAccounts)
		{
			string resp = SendPositionData_TS10(activeAccounts, mPositionsDataToSend);

			mPositionsDataToSend.Clear();

			return resp;
		}

		internal string SendPositionData_MT4(
			string activeAccounts)
		{
			string resp = SendPositionData_MT4(activeAccounts, mPositionsDataToSend);

			mPositionsDataToSend.Clear();

			return resp;
		}

		internal string SendPositionData_MT5(
			string activeAccounts)
		{
			string resp = SendPositionData_MT5(activeAccounts, mPositionsDataToSend);

			mPositionsDataToSend.Clear();

			return resp;
		}

		internal static void RegisterOrderToUpdate(
			string sId,
			string sIdData,
			int nState,
			string sData)
		{
			// i holds the matching cache index, or -1 when there is none.
			int i = -1;

			// State 1 never searches for an existing entry, so it always appends. For other
			// states, sId and sIdData must be non-null, because their Length is read.
			if (nState != 1)
			{
				// The first lookup is by sId; an empty sId skips it.
				if (sId.Length > 0)				i = lstOrderToUpdateId.IndexOf(sId);

				if (i < 0)
				{
					// As a fallback, the first entry with the same sIdData and an empty sId adopts
					// sId and prefixes its data with it. For example, the entry ("", "D7", 1,
					// "|x") with sId "A" becomes ("A", "D7", 1, "A|x") before its state is updated
					// below.
					if (sIdData.Length > 0)
					{
						for (int j = 0, n = lstOrderToUpdateIdData.Count; j < n; j++)
						{
							if (	(lstOrderToUpdateIdData[j] == sIdData) &&
									(lstOrderToUpdateId[j].Length <= 0)											)
							{
								lstOrderToUpdateId[j] = sId;
								lstOrderToUpdateData[j] = (sId + lstOrderToUpdateData[j]);
								i = j;
								break;
							}
						}
					}
				}
			}

			if (i < 0)
			{
				// With no match, state -1 means there is nothing to remove, so the request is
				// dropped; any other state appends a new entry.
				if (nState == -1)
				{
					//Nothing to do
				}
				else
				{
					lstOrderToUpdateId.Add(sId);
					lstOrderToUpdateIdData.Add(sIdData);
					lstOrderToUpdateState.Add(nState);
					lstOrderToUpdateData.Add(sData);
				}
			}
			else //i >= 0
			{
				// With a match, -1 removes the entry. Otherwise only the state changes, and the
				// sData passed in is ignored.
				if (nState == -1)
				{
					lstOrderToUpdateId.RemoveAt(i);
					lstOrderToUpdateIdData.RemoveAt(i);
					lstOrderToUpdateState.RemoveAt(i);
					lstOrderToUpdateData.RemoveAt(i);
				}
				else
				{
					lstOrderToUpdateState[i] = nState;
				}
			}
		}

		internal static string GetRegisteredOrderToUpdate()
		{
			// IndexOf returns the lowest index, which is the earliest-added entry in state 8,
			// because entries are only appended and RemoveAt keeps the order. Entries in other
			// states stay cached.
			int i = lstOrderToUpdateState.IndexOf(8);

			if (i < 0)
			{
				// An empty string means no entry is ready.
				return "";
			}

			// The data is read before removal, because RemoveAt shifts later entries down.
			string sData = lstOrderToUpdateData[i];

			lstOrderToUpdateId.RemoveAt(i);
			lstOrderToUpdateIdData.RemoveAt(i);
			lstOrderToUpdateState.RemoveAt(i);
			lstOrderToUpdateData.RemoveAt(i);

			return sData;
		}
	}
}
