using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using IXRONO.Core.Utility;
using IXRONO.NewExport;
using IXRONO.Synch;

namespace IXRONO.Core
{
    /// <summary>
    /// 导出设置窗口：细分精度（detailLevels 的下标），导出模型时还有路径和选项。
    /// 只有点“确定”才写回命令，否则命令的 isCloseLevelForm 为 true。
    /// </summary>
    public class ExportLevel : Form
    {
        // 上限 8：MeshUpAction/MeshDownAction 在 level 上加减 count，仍须落在 detailLevels 内
        private static readonly string[] levelNames = { "粗糙", "较粗", "标准", "较细", "精细" };
        private static readonly uint[] levels = { 1, 3, 5, 7, 8 };

        private SynchCommand synch;
        private ExportModel model;
        private ComboBox cbLevel;
        private TextBox tbPath;
        private CheckBox chkSelect, chkLink, chkSplit, chkImg;
        private RadioButton rbAppearance, rbMaterial;

        public ExportLevel(SynchCommand command)
        {
            synch = command;
            synch.isCloseLevelForm = true;
            Init("同步设置", command.level, 12);
        }

        public ExportLevel(ExportModel command)
        {
            model = command;
            model.isCloseLevelForm = true;
            int y = Init("导出设置", command.level, 132);
            Add(new Label(), "lblPath", "导出路径", 12, 47, 66);
            tbPath = Add(new TextBox(), "tbPath", command.filePath, 80, 44, 240);
            Add(new Button(), "btnBrowse", "浏览", 328, 43, 70).Click += (s, e) =>
            {
                string path = SysDialog.SelectFilePath();
                if (path != "")
                {
                    tbPath.Text = path;
                }
            };
            chkSelect = Add(new CheckBox(), "chkSelect", "仅导出选中构件", 12, 76, 180);
            chkLink = Add(new CheckBox(), "chkLink", "包含链接模型", 200, 76, 180);
            chkSplit = Add(new CheckBox(), "chkSplit", "拆分组", 12, 104, 180);
            chkImg = Add(new CheckBox(), "chkImg", "提示丢失材质", 200, 104, 180);
            chkSelect.Checked = GlobalObject.isExportSelect;
            chkLink.Checked = command.isLinkModel;
            chkSplit.Checked = command.isSplitGroup;
            chkImg.Checked = command.isImgTips;
            // 颜色：0 外观颜色，1 材质颜色
            rbAppearance = Add(new RadioButton(), "rbAppearance", "外观颜色", 12, y - 36, 180);
            rbMaterial = Add(new RadioButton(), "rbMaterial", "材质颜色", 200, y - 36, 180);
            rbAppearance.Checked = command.choiceColor == 0;
            rbMaterial.Checked = command.choiceColor == 1;
        }

        private int Init(string title, uint level, int y)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Add(new Label(), "lblLevel", "细分精度", 12, 15, 66);
            cbLevel = Add(new ComboBox(), "cbLevel", "", 80, 12, 120);
            cbLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            cbLevel.Items.AddRange(levelNames);
            int index = Array.IndexOf(levels, level);
            cbLevel.SelectedIndex = index < 0 ? 2 : index;
            y += 36;
            Button btnOK = Add(new Button(), "btnOK", "确定", 240, y, 75);
            Button btnCancel = Add(new Button(), "btnCancel", "取消", 323, y, 75);
            btnOK.Click += OK_Click;
            btnCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(410, y + 36);
            return y;
        }

        private T Add<T>(T control, string name, string text, int x, int y, int width) where T : Control
        {
            control.Name = name;
            control.Text = text;
            control.SetBounds(x, y, width, control.Height);
            Controls.Add(control);
            return control;
        }

        private void OK_Click(object sender, EventArgs e)
        {
            uint level = levels[cbLevel.SelectedIndex];
            if (synch != null)
            {
                synch.level = level;
                synch.isCloseLevelForm = false;
            }
            else
            {
                if (tbPath.Text == "" || !Directory.Exists(tbPath.Text))
                {
                    MessageBox.Show("请选择正确路径！");
                    return;
                }
                model.level = level;
                model.filePath = tbPath.Text;
                model.isLinkModel = chkLink.Checked;
                model.isSplitGroup = chkSplit.Checked;
                model.isImgTips = chkImg.Checked;
                model.choiceColor = rbMaterial.Checked ? 1 : 0;
                GlobalObject.isExportSelect = chkSelect.Checked;
                model.isCloseLevelForm = false;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
