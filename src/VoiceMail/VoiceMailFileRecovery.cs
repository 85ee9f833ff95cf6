namespace RecoveryBLL.RecoveryData.VoiceMail
{
    /// <summary>
    /// VoiceMail File Recovery
    /// </summary>
    class VoiceMailFileRecovery
    {
        public VoiceMailFileRecovery()
        {
        }
    }
}
