/*
 * Formats one call as a plain-text block made of a name line, a dashed separator, a tab-separated
 * header, one tab-separated data row and two line-break entries. The name comes from GetFileName,
 * and each row value passes through ConvertContent. Culture picks a switch branch for the item
 * name and header, but every branch gives the same text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RecoveryBLL.Interface;
using SqliteDAO.Model;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.CallHistory
{
    class CallHistoryTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {
        public string GetRecoveryItemName()
        {
            string result = "";
            switch (Culture)
            {
                case "en-US":
                    result = "CallHistory";
                    break;
                case "de-DE":
                    result = "CallHistory";
                    break;
                case "ja-JP":
                    result = "CallHistory";
                    break;
                case "fr-FR":
                    result = "CallHistory";
                    break;
                case "sp-SP":
                    result = "CallHistory";
                    break;
                default:
                    result = "CallHistory";
                    break;
            }
            return result;
        }

        public List<string> CreateTxtFileHeadData()
        {
            List<string> fileHead = new List<string>();
            // The dashed line comes first, so it sits between the name line and the column header
            // in each block.
            fileHead.Add("-------------------------------------------------------------------------------------------------------------------");
            switch (Culture)
            {
                case "en-US":
                    fileHead.Add("Number\tType\tCall Time\tDuration");
                    break;
                case "de-DE":
                    fileHead.Add("Number\tType\tCall Time\tDuration");
                    break;
                case "ja-JP":
                    fileHead.Add("Number\tType\tCall Time\tDuration");
                    break;
                case "fr-FR":
                    fileHead.Add("Number\tType\tCall Time\tDuration");
                    break;
                case "sp-SP":
                    fileHead.Add("Number\tType\tCall Time\tDuration");
                    break;
                default:
                    fileHead.Add("Number\tType\tCall Time\tDuration");
                    break;
            }
            return fileHead;
        }

        public override string GetFileName(DataBaseModel model)
        {
            CallHistoryModel call = (CallHistoryModel)model;
            // Falls back to the phone address when Name is null or empty; either value is passed
            // through Tools.CorrectFileName.
            if (string.IsNullOrEmpty(call.Name))
            {
                return Tools.CorrectFileName(call.Address);
            }
            return Tools.CorrectFileName(call.Name);
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            CallHistoryModel call = (CallHistoryModel)model;
            List<string> callContent = new List<string>();
            // The first line reuses GetFileName, so a call without a name is titled by its
            // address.
            callContent.Add(this.GetFileName(model));
            callContent.AddRange(this.CreateTxtFileHeadData());
            StringBuilder callData = new StringBuilder();
            // Values are written in header order (Number, Type, Call Time, Duration), with a tab
            // between each and none after the last.
            callData.Append(this.ConvertContent(call.Address)).Append("\t");
            callData.Append(this.ConvertContent(call.CallingType.ToString())).Append("\t");
            callData.Append(this.ConvertContent(call.DateText)).Append("\t");
            callData.Append(this.ConvertContent(call.DurationText));
            callContent.Add(callData.ToString());
            // The two separate "\r\n" entries leave blank space after the block, which separates
            // it from the next call's block when blocks are written one after another.
            callContent.Add("\r\n");
            callContent.Add("\r\n");

            return callContent;
        }
    }
}
