/*
 * Login dialog: user and password are sent to the server; on success the user picks a project,
 * whose code library map the sync upload matches element codes against, and one of its packages,
 * which the old scene and model API files its records under. A refusal shows the server's message
 * and the form stays open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IXRONO.Core;
using Newtonsoft.Json.Linq;

namespace IXRONO.Synch
{
    public class LoginForm : Form
    {
        private TextBox tbUser = new TextBox { Name = "tbUser", Left = 80, Top = 12, Width = 180 };
        private TextBox tbPassword = new TextBox { Name = "tbPassword", Left = 80, Top = 42, Width = 180, UseSystemPasswordChar = true };
        private ComboBox cbProject = new ComboBox { Name = "cbProject", Left = 80, Top = 72, Width = 180, DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false };
        private ComboBox cbPackage = new ComboBox { Name = "cbPackage", Left = 80, Top = 102, Width = 180, DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false };
        private Button btnLogin = new Button { Name = "btnLogin", Text = "登录", Left = 80, Top = 134, Width = 85 };
        private Button btnOK = new Button { Name = "btnOK", Text = "确定", Left = 175, Top = 134, Width = 85, Enabled = false };

        public LoginForm()
        {
            Text = "登录";
            ClientSize = new System.Drawing.Size(280, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            Controls.Add(new Label { Text = "用户名", Left = 12, Top = 15, Width = 64 });
            Controls.Add(new Label { Text = "密码", Left = 12, Top = 45, Width = 64 });
            Controls.Add(new Label { Text = "项目", Left = 12, Top = 75, Width = 64 });
            Controls.Add(new Label { Text = "包", Left = 12, Top = 105, Width = 64 });
            Controls.AddRange(new Control[] { tbUser, tbPassword, cbProject, cbPackage, btnLogin, btnOK });
            cbProject.DisplayMember = cbPackage.DisplayMember = "Value";
            cbProject.ValueMember = cbPackage.ValueMember = "Key";
            cbProject.SelectedIndexChanged += cbProject_SelectedIndexChanged;
            btnLogin.Click += btnLogin_Click;
            btnOK.Click += btnOK_Click;
        }

        /// <summary>
        /// Returns the result of a server answer with code 200; otherwise shows its message.
        /// </summary>
        private JToken Result(string response)
        {
            JObject json = null;
            try
            {
                json = JObject.Parse(response);
            }
            catch (Exception)
            {
            }
            if (json == null || (int?)json["code"] != 200)
            {
                MessageBox.Show(json == null ? "无法连接服务器！" : (string)json["msg"], "登录");
                return null;
            }
            return json["result"];
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            JToken token = Result(API.Login("userName=" + Uri.EscapeDataString(tbUser.Text) + "&password=" + Uri.EscapeDataString(tbPassword.Text)));
            if (token == null)
            {
                return;
            }
            API.SetTokenId((string)token["token"]);
            JToken projects = Result(API.SelectPro(""));
            if (projects == null)
            {
                return;
            }
            cbProject.Items.Clear();
            foreach (JToken project in projects)
            {
                cbProject.Items.Add(new KeyValuePair<string, string>((string)project["id"], (string)project["name"]));
            }
            cbProject.Enabled = cbProject.Items.Count > 0;
            if (cbProject.Enabled)
            {
                cbProject.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Lists the chosen project's packages; the old API answers plain records, or nothing.
        /// </summary>
        private void cbProject_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbProject.SelectedItem == null)
            {
                return;
            }
            API.SetProId(((KeyValuePair<string, string>)cbProject.SelectedItem).Key);
            JArray packages = null;
            try
            {
                packages = JArray.Parse(API.GetProPkgList());
            }
            catch (Exception)
            {
            }
            cbPackage.Items.Clear();
            foreach (JToken package in packages ?? new JArray())
            {
                cbPackage.Items.Add(new KeyValuePair<string, string>((string)package["XMBBH"], (string)package["XMBMC"]));
            }
            cbPackage.Enabled = btnOK.Enabled = cbPackage.Items.Count > 0;
            if (cbPackage.Enabled)
            {
                cbPackage.SelectedIndex = 0;
            }
            else
            {
                MessageBox.Show("未获取到项目的包！", "登录");
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string projectId = ((KeyValuePair<string, string>)cbProject.SelectedItem).Key;
            JToken codes = Result(API.CodeLib("projectId=" + Uri.EscapeDataString(projectId)));
            if (codes == null)
            {
                return;
            }
            API.SetProId(projectId);
            API.SetProPkgId(((KeyValuePair<string, string>)cbPackage.SelectedItem).Key);
            GlobalObject.projectId = projectId;
            GlobalObject.codeMap = codes.ToObject<Dictionary<string, string>>();
            DialogResult = DialogResult.OK;
        }
    }
}
