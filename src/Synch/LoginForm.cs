/*
 * Login dialog: user and password are sent to the server; on success the user picks a project,
 * whose code library map the sync upload matches element codes against. A refusal shows the
 * server's message and the form stays open.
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
        private Button btnLogin = new Button { Name = "btnLogin", Text = "登录", Left = 80, Top = 104, Width = 85 };
        private Button btnOK = new Button { Name = "btnOK", Text = "确定", Left = 175, Top = 104, Width = 85, Enabled = false };

        public LoginForm()
        {
            Text = "登录";
            ClientSize = new System.Drawing.Size(280, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            Controls.Add(new Label { Text = "用户名", Left = 12, Top = 15, Width = 64 });
            Controls.Add(new Label { Text = "密码", Left = 12, Top = 45, Width = 64 });
            Controls.Add(new Label { Text = "项目", Left = 12, Top = 75, Width = 64 });
            Controls.AddRange(new Control[] { tbUser, tbPassword, cbProject, btnLogin, btnOK });
            cbProject.DisplayMember = "Value";
            cbProject.ValueMember = "Key";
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
            cbProject.Enabled = btnOK.Enabled = cbProject.Items.Count > 0;
            if (cbProject.Enabled)
            {
                cbProject.SelectedIndex = 0;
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
            GlobalObject.projectId = projectId;
            GlobalObject.codeMap = codes.ToObject<Dictionary<string, string>>();
            DialogResult = DialogResult.OK;
        }
    }
}
