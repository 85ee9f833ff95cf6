using System;
using System.IO;

namespace ToolsBag.Tool
{
    /// <summary>
    /// File helpers. The copy helpers return 0, -39 when the disk is full and -10 for another failure.
    /// </summary>
    public static class Tools
    {
        private static readonly char[] InvalidFileNameChars = "\\/:*?\"<>|".ToCharArray();

        /// <summary>
        /// Replaces the characters that a file name may not hold with '_'.
        /// </summary>
        public static string CorrectFileName(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            char[] chars = fileName.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (char.IsControl(chars[i]) || Array.IndexOf(InvalidFileNameChars, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars).Trim();
        }

        public static string TryGetFileNameWithoutExtension(this string fileName)
        {
            try
            {
                return Path.GetFileNameWithoutExtension(fileName);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// The extension with its leading dot, or "" when there is none.
        /// </summary>
        public static string TryGetExtension(this string fileName)
        {
            try
            {
                return Path.GetExtension(fileName) ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static int TryCopyFile(string sourcePath, string targetPath)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                File.Copy(sourcePath, targetPath, true);
                return 0;
            }
            catch (Exception ex)
            {
                return ErrorCodeOf(ex);
            }
        }

        public static int TryCopyFileHoldCreateTime(string sourcePath, string targetPath, DateTime createTime)
        {
            int ret = TryCopyFile(sourcePath, targetPath);
            if (ret == 0)
            {
                try
                {
                    File.SetCreationTime(targetPath, createTime);
                }
                catch (Exception)
                {
                }
            }
            return ret;
        }

        /// <summary>
        /// -39 for an exception that tells of a full disk, -10 for any other.
        /// </summary>
        public static int ErrorCodeOf(Exception ex)
        {
            return ex is IOException && ex.HResultPublic() == (uint)Win32MSG.ERROR_DISK_FULL ? (int)Errors.kErrorDiskFull : -10;
        }

        /// <summary>
        /// True when the file is not there afterwards.
        /// </summary>
        public static bool TryDeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetStartupPath()
        {
            return AppContext.BaseDirectory;
        }

        /// <summary>
        /// The current time in Unix seconds.
        /// </summary>
        public static long ConvertCurrentToLowTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// The Win32 error code of an exception. On Linux .NET puts the errno there, so ENOSPC
        /// becomes ERROR_DISK_FULL.
        /// </summary>
        public static uint HResultPublic(this Exception ex)
        {
            uint code = (uint)ex.HResult & 0xFFFF;
            if (!OperatingSystem.IsWindows() && code == 28)
            {
                code = (uint)Win32MSG.ERROR_DISK_FULL;
            }
            return code;
        }
    }

    public enum Errors
    {
        kErrorDiskFull = -39,
    }

    public enum Win32MSG
    {
        ERROR_DISK_FULL = 112,
    }
}
