/*
 * Contract for CSV exporters: one header string plus the item name.
 */
namespace RecoveryBLL.Interface
{
    interface IRecoveryCSV
    {
        string CreateCSVFileHeadData();

        string GetRecoveryItemName();
    }
}
