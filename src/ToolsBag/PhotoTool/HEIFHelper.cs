using System;

namespace ToolsBag.PhotoTool
{
    public static class HEIFHelper
    {
        private const string Issue = "Files from a backup and from the device: photos, media, app files, HEIC";

        public static void Heic2Jpg(string extension, string heicFilePath, string fileName, DateTime createTime, string saveFolder)
        {
            throw new NotImplementedException(Issue);
        }

        public static void Heic2Jpg(string extension, string heicFilePath, string fileName, string saveFolder)
        {
            throw new NotImplementedException(Issue);
        }
    }
}
