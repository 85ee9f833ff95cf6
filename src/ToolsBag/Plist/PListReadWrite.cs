using System;

namespace ToolsBag.Plist
{
    public static class PListReadWrite
    {
        public static object readPlist(byte[] data)
        {
            throw new NotImplementedException("Messages and chats: SMS, WhatsApp, Kik and Line export, with attachments");
        }
    }
}
