/*
 * Identifies each kind of recovered data; WhatsAppRecovery passes WhatsApp and WhatsAppAttach to
 * RecoveryCaches to set up its export folders. Values run from 0 to 30 without gaps, and each
 * attachment kind directly follows its parent kind, such as Message 4 and MessageAttach 5.
 */
namespace RecoveryBLL.RecoveryData
{
    public enum RecoveryDataEnum
    {
        Note = 0,
        NoteAttach = 1,
        CallHistory = 2,
        Contact = 3,
        Message = 4,
        MessageAttach = 5,
        Bookmark = 6,
        SafariHistory = 7,
        Calendar = 8,
        Reminder = 9,
        VoiceMail = 10,
        Photos = 11,
        Thumbnail = 12,
        PhotoVideos = 13,
        VoiceMemo = 14,
        iBook = 15,
        Ringtone = 16,
        Music = 17,
        Video = 18,
        AudioBook = 19,
        Playlist = 20,
        AppDocument = 21,
        AppPhotos = 22,
        AppAudio = 23,
        AppVideo = 24,
        WhatsApp = 25,
        WhatsAppAttach = 26,
        Line = 27,
        LineAttach = 28,
        Kik = 29,
        KikAttach = 30,
    }
}
