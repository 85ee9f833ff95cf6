using System;
using System.IO;
using ImageMagick;
using RecoveryBLL.Utility;

namespace ToolsBag.PhotoTool
{
    /// <summary>
    /// Writes a JPEG beside a copied HEIC photo.
    /// </summary>
    public static class HEIFHelper
    {
        /// <summary>
        /// Writes saveFolder/fileName.jpg from the HEIC file and gives it the photo's creation time.
        /// </summary>
        public static void Heic2Jpg(string extension, string heicFilePath, string fileName, DateTime createTime, string saveFolder)
        {
            string jpgPath = WriteJpg(heicFilePath, fileName, saveFolder);
            if (jpgPath != null)
            {
                try
                {
                    File.SetCreationTime(jpgPath, createTime);
                }
                catch (Exception)
                {
                }
            }
        }

        public static void Heic2Jpg(string extension, string heicFilePath, string fileName, string saveFolder)
        {
            WriteJpg(heicFilePath, fileName, saveFolder);
        }

        /// <summary>
        /// The path of the JPEG written, or null when the HEIC file could not be converted.
        /// </summary>
        private static string WriteJpg(string heicFilePath, string fileName, string saveFolder)
        {
            try
            {
                string jpgPath = RecoveryCaches.CreateInstence().CreatFilePath(saveFolder, fileName, ".jpg");
                using (MagickImage image = new MagickImage(heicFilePath))
                {
                    image.Format = MagickFormat.Jpeg;
                    image.Write(jpgPath);
                }
                return jpgPath;
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("convert heic to jpg failed: " + ex.Message);
                return null;
            }
        }
    }
}
