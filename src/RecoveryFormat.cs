/*
 * Output formats; WhatsAppRecovery writes only HTML and TEXT and returns false for the others.
 */
namespace RecoveryBLL.RecoveryData
{
    public enum RecoveryFormat
    {
        HTML = 0,
        TEXT = 1,
        VCF = 2,
        CSV = 3,
        PDF = 4,
        File = 5,
        CTDevice = 6,
        DDTDevice = 7,
    }
}
