/*
 * Declares two boolean recovery operations, for an iOS device and for iCloud.
 */
namespace RecoveryBLL.Interface
{
    interface IRecoveryDevice
    {
        bool RecoveryiOSDevice();

        bool RecoveryiOSiCloud();
    }
}
