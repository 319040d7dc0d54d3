/*
 * Runs a one-shot export when the form loads. It asks for a target path, serializes the export
 * data's info object to a JSON file and has the export data write an FBX next to it. It then zips
 * whichever of the two files exist into the chosen path and deletes them; if zipping fails, it says
 * so and keeps them. The whole sequence runs
 * inside the Load handler, and the form then closes itself, so its controls never take input. The
 * ExportData given to the constructor is the single source for the project name, the serializable
 * info and the FBX export call.
 */
using IXRONO.Core;
using IXRONO.Core.Utility;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Forms;

namespace IXRONO.Export
{
    public class ExportForm : Form
    {
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox gbStatus;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.ProgressBar pbExport;
        private System.Windows.Forms.TreeView tView;

        private ExportData m_exportData = null;
        private List<NodeData3> m_NodeDatas = null;

        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Controls and the Load handler are set up first; the export data is only read once Load
        /// fires.
        /// </summary>
        public ExportForm(ExportData exportData)
        {
            this.InitializeComponent();

            m_exportData = exportData;
        }

        private void ExportForm_Load(object sender, EventArgs e)
        {
            // When the export data reports it is not loaded, the form closes without prompting or
            // writing anything.
            if (!m_exportData.IsLoad)
            {
                this.Close();
                return;
            }
            SaveFileData();
            this.Close();
        }

        /// <summary>
        /// Serializes with the runtime type of data rather than T, so members of a derived type are
        /// included; any serialization error returns null instead of throwing.
        /// </summary>
        private string ToJson<T>(T data)
        {
            try
            {
                DataContractJsonSerializer dc = new DataContractJsonSerializer(data.GetType());
                using (MemoryStream stream = new MemoryStream())
                {
                    dc.WriteObject(stream, data);
                    // The JSON serializer writes UTF-8 bytes into the stream, and they are decoded
                    // back to a string here.
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch
            {
                return null;
            }
        }

        private void SaveFileData()
        {
            string filename = m_exportData.GetProjectInformation();
            // Strips only the last extension, so "A.B.rvt" becomes "A.B"; a name with no dot is
            // kept whole.
            if (filename.Contains("."))
            {
                filename = filename.Substring(0, filename.LastIndexOf("."));
            }
            string path = SysDialog.SaveFileDialog(filename);

            // A returned path equal to the suggested base name stops the export with a message and
            // writes no files.
            if (filename == path.Trim())
            {
                MessageBox.Show("请选择正确路径！");
                return;
            }
            string outputPath = Path.GetFullPath(path);
            // Example: choosing "D:\out\House.telrobexRVT" gives base name "House", temporary
            // files "D:\out/House.fbx" and "D:\out/House.json", and the package at the full chosen
            // path.
            filename = Path.GetFileName(outputPath).Replace(".telrobexRVT", "");
            path = Path.GetDirectoryName(path);
            string fbxPath = path + "/" + filename + ".fbx";
            string jsonPath = path + "/" + filename + ".json";
            string json = this.ToJson(m_exportData.m_DataInfo);
            // A null result from ToJson skips the JSON file, so the package will not contain it.
            if (null != json)
            {
                StreamWriter sw = new StreamWriter(jsonPath, false, Encoding.UTF8);
                sw.Write(json);
                sw.Flush();
                sw.Close();
            }

            m_exportData.FbxExport(path, filename + ".fbx");

            // 创建压缩文件
            List<string> filesToPack = new List<string>();
            // Only files that actually exist are packed, so if one step produced nothing the
            // package holds just the other file.
            if (File.Exists(fbxPath))
                filesToPack.Add(fbxPath);
            if (File.Exists(jsonPath))
                filesToPack.Add(jsonPath);

            if (!CreateZipFile(filesToPack.ToArray(), outputPath, ""))
            {
                return;
            }
            // Temporary files are removed after packing; only the package at outputPath remains.
            if (File.Exists(fbxPath))
                File.Delete(fbxPath);
            if (File.Exists(jsonPath))
                File.Delete(jsonPath);

            MessageBox.Show("导出完成！");
        }
        
        /// <summary>
        /// Only closes the form; the export has already run during Load.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
           
            Close();
           
        }
        #region 压缩文件
        /// <summary> 
        /// 创建zip包文件 
        /// </summary> 
        /// <param name="files">要压缩的文件列表</param> 
        /// <param name="zipFilePath">压缩后文件路径</param> 
        /// <param name="sPassWord">加密密码</param> 
        private bool CreateZipFile(string[] files, string zipFilePath, string sPassWord)
        {
            // Any exception is shown and returns false, so the caller keeps the temporary files and
            // reports no completion.
            try
            {
                //File Stream will be closed automatically when close ZipOutputStream. 
                using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipFilePath)))//压缩文件名 
                {
                    //Compression is 0-9. 
                    zipStream.SetLevel(9);

                    //加密码 
                    if (sPassWord != "")
                    {
                        zipStream.Password = sPassWord;
                    }
                    byte[] buffer = new byte[4096];
                    foreach (string filename in files)
                    {
                        if (!string.IsNullOrEmpty(filename))
                        {
                            //检查文件是否存在。

                            if (System.IO.File.Exists(filename))
                            {
                                // Entries use the bare file name, so the package is flat, with no
                                // directory structure.
                                ZipEntry entry = new ZipEntry(Path.GetFileName(filename)); //文件名 
                                entry.DateTime = System.DateTime.Now;
                                zipStream.PutNextEntry(entry);
                                using (FileStream fs = File.OpenRead(filename))
                                {
                                    int sourceBytes;
                                    // Copies in 4096-byte chunks; the final pass reads 0 bytes and
                                    // writes nothing before the loop ends.
                                    do
                                    {
                                        sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                        zipStream.Write(buffer, 0, sourceBytes);
                                    } while (sourceBytes > 0);
                                }
                            }
                            else
                            {
                                System.Diagnostics.Debug.Print("文件：" + filename + "不存在。");
                            }
                        }
                    }

                    zipStream.Finish();
                    zipStream.Close();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Print("压缩文件时异常！");
                System.Diagnostics.Debug.Print("异常描述：\t" + ex.Message);
                System.Diagnostics.Debug.Print("异常方法：\t" + ex.TargetSite);
                System.Diagnostics.Debug.Print("异常堆栈：\t" + ex.StackTrace);
                MessageBox.Show("压缩文件时异常！" + ex.Message);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 清理资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on explicit disposal, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 窗体设计生成代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tView = new System.Windows.Forms.TreeView();
            this.gbStatus = new System.Windows.Forms.GroupBox();
            this.pbExport = new System.Windows.Forms.ProgressBar();
            this.btnExport = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.gbStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tView);
            this.groupBox1.Location = new System.Drawing.Point(12, 102);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(602, 255);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "构件列表";
            // 
            // tView
            // 
            this.tView.Location = new System.Drawing.Point(7, 21);
            this.tView.Name = "tView";
            this.tView.Size = new System.Drawing.Size(589, 228);
            this.tView.TabIndex = 0;
            // 
            // gbStatus
            // 
            this.gbStatus.Controls.Add(this.pbExport);
            this.gbStatus.Location = new System.Drawing.Point(12, 13);
            this.gbStatus.Name = "gbStatus";
            this.gbStatus.Size = new System.Drawing.Size(521, 56);
            this.gbStatus.TabIndex = 1;
            this.gbStatus.TabStop = false;
            this.gbStatus.Text = "状态";
            // 
            // pbExport
            // 
            this.pbExport.Location = new System.Drawing.Point(7, 21);
            this.pbExport.Name = "pbExport";
            this.pbExport.Size = new System.Drawing.Size(508, 23);
            this.pbExport.TabIndex = 0;
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(539, 13);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(75, 56);
            this.btnExport.TabIndex = 2;
            this.btnExport.Text = "导 出";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // ExportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(627, 85);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.gbStatus);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "模型数据导出";
            this.Load += new System.EventHandler(this.ExportForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.gbStatus.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
