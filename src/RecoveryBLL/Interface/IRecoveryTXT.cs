/*
 * Contract for text exporters, implemented by WhatsAppTXTRecovery: item name and file head lines.
 */
using System.Collections.Generic;

namespace RecoveryBLL.Interface
{
    interface IRecoveryTXT
    {
        string GetRecoveryItemName();

        List<string> CreateTxtFileHeadData();
    }
}
