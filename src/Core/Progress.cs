using System;
using System.Drawing;
using System.Windows.Forms;

namespace IXRONO.Core
{
    /// <summary>
    /// 进度窗口。由另一线程 ShowDialog，命令线程调用 ProgressUpdate 和 Close：
    /// 未显示前的更新在显示时补上，显示前的关闭使 ShowDialog 立即返回。
    /// </summary>
    public class Progress : Form
    {
        private readonly object sync = new object();
        private ProgressBar bar = new ProgressBar();
        private Label lblText = new Label();
        private Label lblPercent = new Label();
        private int value;
        private string percent = "";
        private string text = "";
        private bool closeRequested;

        public Progress(int max)
        {
            Text = "进度";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(460, 70);
            bar.Maximum = max;
            bar.SetBounds(12, 12, 380, 22);
            lblPercent.SetBounds(400, 16, 50, 20);
            lblText.SetBounds(12, 42, 436, 20);
            Controls.Add(bar);
            Controls.Add(lblPercent);
            Controls.Add(lblText);
        }

        public void ProgressUpdate(int value, string percent, string text)
        {
            lock (sync)
            {
                this.value = value;
                this.percent = percent;
                this.text = text;
                if (closeRequested || !IsHandleCreated)
                {
                    return;
                }
            }
            BeginInvoke(new MethodInvoker(Apply));
        }

        public new void Close()
        {
            lock (sync)
            {
                if (closeRequested)
                {
                    return;
                }
                closeRequested = true;
                if (!IsHandleCreated)
                {
                    return;
                }
            }
            BeginInvoke(new MethodInvoker(base.Close));
        }

        private void Apply()
        {
            lock (sync)
            {
                bar.Value = value;
                lblPercent.Text = percent;
                lblText.Text = text;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Apply();
            lock (sync)
            {
                if (closeRequested)
                {
                    BeginInvoke(new MethodInvoker(base.Close));
                }
            }
        }
    }
}
