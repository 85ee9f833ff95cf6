using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class VoiceMailDataDAL : AbstractData
    {
        public List<VoiceMailModel> VoiceMailList { get; set; }
        public List<VoiceMailModel> AddVoiceMailItems { get; set; }

        public Dictionary<string, string> voiceMailAttaList = new Dictionary<string, string>();

        public void InsertRecoverData(List<int> rowIdList)
        {
            throw new NotImplementedException(MergeIssue);
        }
    }
}
