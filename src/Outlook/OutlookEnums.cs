/*
 * Defines Outlook-related option enums: contact add or delete, business card type, download state,
 * gender, importance and remote status. Every member has an explicit integer value, so stored or
 * passed numbers keep their meaning if members are reordered.
 */
namespace RecoveryBLL.RecoveryData.Outlook
{
    public enum EnumOlContactOperation
    {
        Add = 0,
        Delete = 1,
    }

    public enum OlBusinessCardType
    {
        olBusinessCardTypeOutlook = 0,
        olBusinessCardTypeInterConnect = 1,
    }

    public enum OlDownloadState
    {
        olHeaderOnly = 0,
        olFullItem = 1,
    }

    public enum OlGender
    {
        olUnspecified = 0,
        olFemale = 1,
        olMale = 2,
    }

    public enum OlImportance
    {
        olImportanceLow = 0,
        olImportanceNormal = 1,
        olImportanceHigh = 2,
    }

    public enum OlRemoteStatus
    {
        olRemoteStatusNone = 0,
        olUnMarked = 1,
        olMarkedForDownload = 2,
        olMarkedForCopy = 3,
        olMarkedForDelete = 4,
    }
}
