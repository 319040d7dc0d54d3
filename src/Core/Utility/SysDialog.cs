/*
 * Wraps three WinForms dialogs that return a chosen folder, a chosen file or a save path as a
 * string; the caller gets a string back whether the user confirms or cancels.
 */
using System.Windows;

namespace IXRONO.Core.Utility
{
    internal class SysDialog
    {
        public static string SelectFilePath()
        {
            string filePath = "";
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "请选择文件路径";
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                filePath = fbd.SelectedPath;
            }
            // Stays empty when the user cancels.
            return filePath;
        }

        public static string SelectFile()
        {
            string filePath = "";
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Multiselect = true;//设置多选文件
            ofd.Title = "请选择文件";
            ofd.Filter = "所有文件(*.*)|*.*";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Several files may be picked, but only FileName, the first selected file, is
                // returned.
                filePath = ofd.FileName;
            }
            return filePath;
        }

        public static string SaveFileDialog(string fName)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "TELROBEX-DATA|*.telrobexRVT";
            saveFileDialog.FilterIndex = 2;
            //RestoreDirectory 对话框关闭前是否还原当前目录。 
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.FileName = fName;

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fName = saveFileDialog.FileName;
            }
            // On cancel the suggested name comes back unchanged, so the caller cannot tell cancel
            // from accepting the default.
            return fName;
        }
    }
}
