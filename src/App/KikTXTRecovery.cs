/*
 * Builds the plain-text lines for one Kik chat for KikRecovery.CreateTextMethod. The output is a
 * name line, a separator, a column header, and one tab-separated row per message with its date,
 * direction and text. The file name comes from the chat's ZNAME through CorrectFileName. The
 * culture switches give the same English text for every culture, and the base-class GetFileName
 * and CreateDataContent return null because the Kik-specific methods are used instead.
 */
using RecoveryBLL.Interface;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.App
{
	class KikTXTRecovery : DetailBaseRecovery, IRecoveryTXT
	{
		/// <summary>
		/// Every branch, including a null Culture, returns "Message".
		/// </summary>
		public string GetRecoveryItemName()
		{
			string result = "";
			string culture;
			if ((culture = base.Culture) != null)
			{
				if (!(culture == "en-US"))
				{
					if (!(culture == "de-DE"))
					{
						if (!(culture == "ja-JP"))
						{
							if (!(culture == "fr-FR"))
							{
								if (culture == "sp-SP")
								{
									result = "Message";
								}
								else
								{
									result = "Message";
								}
							}
							else
							{
								result = "Message";
							}
						}
						else
						{
							result = "Message";
						}
					}
					else
					{
						result = "Message";
					}
				}
				else
				{
					result = "Message";
				}
			}
			else
			{
				result = "Message";
			}
			return result;
		}
		/// <summary>
		/// Returns a separator line and a tab-separated Title, Date, Content header; the text is
		/// the same for every culture, including null.
		/// </summary>
		public List<string> CreateTxtFileHeadData()
		{
			List<string> list = new List<string>();
			list.Add("-------------------------------------------------------------------------------------------------------------------");
			string culture;
			if ((culture = base.Culture) != null)
			{
				if (!(culture == "en-US"))
				{
					if (!(culture == "de-DE"))
					{
						if (!(culture == "ja-JP"))
						{
							if (!(culture == "fr-FR"))
							{
								if (culture == "sp-SP")
								{
									list.Add("Title\tDate\tContent");
								}
								else
								{
									list.Add("Title\tDate\tContent");
								}
							}
							else
							{
								list.Add("Title\tDate\tContent");
							}
						}
						else
						{
							list.Add("Title\tDate\tContent");
						}
					}
					else
					{
						list.Add("Title\tDate\tContent");
					}
				}
				else
				{
					list.Add("Title\tDate\tContent");
				}
			}
			else
			{
				list.Add("Title\tDate\tContent");
			}
			return list;
		}
		public string GetKikFileName(KikChatModel model)
		{
			return ToolsBag.Tool.Tools.CorrectFileName(model.ZNAME);
		}

		/// <summary>
		/// Null for a null model or a model without a message list.
		/// </summary>
		public List<string> CreateWDataContent(KikChatModel model)
		{
			List<KikMessageModel> kikModelList = (model == null) ? null : model.MsgModelList;
			if (model == null || kikModelList == null)
			{
				LogMessager.WriteInfo("Create Kik Content is Null!");
				return null;
			}
			List<string> result = new List<string>();
			// The chat name appears twice: once before the colon and once inside the brackets.
			result.Add(model.ZNAME + ":[" + model.ZNAME + "]");
			result.Add("-------------------------------------------------------------------------------------------------------------------");
			string headStr = string.Format("{0}\t\t        {1}\t\t\t{2}\t\t\t\t\t\t", "Date", "Type", "Message");
			
			result.Add(headStr);
			// A message whose timestamp is zero gets an empty date column from FormatDate.
			foreach (KikMessageModel kikModel in kikModelList)
			{
				string dateText = this.ConvertContent(this.FormatDate((long)kikModel.ZTimeStamp));
				bool isRead = false;
				// ZSender 1 is labelled Read, and every other value is labelled Sent.
				if (kikModel.ZSender == 1)
				{
					isRead = true;
				}
				string typeText = isRead ? "Read" : "Sent";
				string msgText = kikModel.MsgText;
				
				result.Add(string.Format("{0}\t\t{1}\t\t\t{2}\t\t\t\t\t\t", dateText, typeText, msgText));
			}
			return result;
		}
		/// <summary>
		/// Returns an empty string for zero or on any conversion error. The cast to uint drops the
		/// upper bits of larger values. The output is, for example, "2015-03-07 14:05:09".
		/// </summary>
		private string FormatDate(long date)
		{
			string result = "";
			try
			{
				if (date != 0L)
				{
					result = CommonTool.GetDateTimeFromTimeStamp2001((uint)date).ToString("yyyy-MM-dd HH:mm:ss");
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Returns null; chat file names come from GetKikFileName instead.
		/// </summary>
		public override string GetFileName(DataBaseModel model)
		{
			return null;
		}

		/// <summary>
		/// Returns null; chat content comes from CreateWDataContent(KikChatModel) instead.
		/// </summary>
		public override List<string> CreateDataContent(DataBaseModel model)
		{
			return null;
		}
	}
}
