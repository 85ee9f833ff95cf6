/*
 * Contract for HTML exporters: item name plus head, body and end sections, each as a list of
 * lines.
 */
using System.Collections.Generic;

namespace RecoveryBLL.Interface
{
    interface IRecoveryHTML
    {
        string GetRecoveryItemName();

        List<string> GenerateHeadHtml();

        List<string> GenerateBodyHtml();

        List<string> GenerateEndHtml();
    }
}
