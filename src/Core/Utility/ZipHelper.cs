using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using IXRONO.Core;

namespace IXRONO.Utility
{
    public class ZipHelper
    {
        /// <summary>
        /// 把目录中的文件压缩为 zipFile，进度从 40% 走到 80%
        /// </summary>
        public void Zip(string folder, string zipFile, string password, Progress progress)
        {
            string[] files = Directory.GetFiles(folder);
            using (ZipOutputStream zs = new ZipOutputStream(File.Create(zipFile)))
            {
                zs.SetLevel(9);
                if (!string.IsNullOrEmpty(password))
                {
                    zs.Password = password;
                }
                for (int i = 0; i < files.Length; i++)
                {
                    ZipEntry entry = new ZipEntry(Path.GetFileName(files[i]));
                    entry.DateTime = File.GetLastWriteTime(files[i]);
                    zs.PutNextEntry(entry);
                    using (FileStream fs = File.OpenRead(files[i]))
                    {
                        fs.CopyTo(zs);
                    }
                    int percent = (i + 1) * 100 / files.Length;
                    int barValue = 40 + percent * 40 / 100;
                    progress.ProgressUpdate(barValue, barValue + "%", "正在压缩数据............................................." + percent + "%");
                }
                zs.Finish();
            }
        }
    }
}
