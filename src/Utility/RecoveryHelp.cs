/*
 * Writes text lines to a file and forwards file-name cleanup to Tools. Exceptions are turned into
 * the error codes of Tools.ErrorCodeOf.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ToolsBag.Tool;

namespace RecoveryBLL.Utility
{
    public static class RecoveryHelp
    {
        /// <summary>
        /// Writes the lines as UTF-8: 0, -39 when the disk is full, -10 for another failure.
        /// </summary>
        public static int CommonSaveDataToFile(string filePath, List<string> dataList, bool isAppend = false)
        {
            try
            {
                // A bare file name has an empty directory, which CreateDirectory rejects, so such
                // a path returns -10.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                // Writes no byte order mark. Without isAppend an existing file is overwritten, and
                // an empty list leaves an empty file.
                using (StreamWriter writer = new StreamWriter(filePath, isAppend, new UTF8Encoding(false)))
                {
                    foreach (string line in dataList)
                    {
                        writer.WriteLine(line);
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                return Tools.ErrorCodeOf(ex);
            }
        }

        public static string CorrectFileName(string fileName)
        {
            return Tools.CorrectFileName(fileName);
        }
    }
}
