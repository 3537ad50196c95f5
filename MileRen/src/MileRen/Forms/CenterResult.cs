/*
 * Debug-mode dialog for typing a center reply by hand. setTradeNo labels the trade number. OK (or
 * Enter) copies the text into returnData and closes with DialogResult.OK. Cancel (or Esc) closes
 * with Cancel and leaves returnData empty.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MileRen.Forms
{
    /// <summary>
    /// 调试模式：手工输入中心返回值。确定返回输入内容，取消则继续调用中心。
    /// </summary>
    public class CenterResult : Form
    {
        private readonly Label lblTradeNo = new Label { Name = "lblTradeNo", Dock = DockStyle.Top, Height = 24 };
        private readonly TextBox txtResult = new TextBox { Name = "txtResult", Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
        private readonly Button btnOK = new Button { Name = "btnOK", Text = "确定", DialogResult = DialogResult.OK };
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "取消(调用中心)", DialogResult = DialogResult.Cancel, Width = 120 };
        public string returnData = "";

        public CenterResult()
        {
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(btnCancel);
            // With right-to-left flow, the first button added sits rightmost, so Cancel ends up to
            // the right of OK.
            buttons.Controls.Add(btnOK);
            // The Fill box is added first, so it is docked last and takes only the space left by
            // the label and the button panel.
            Controls.Add(txtResult);
            Controls.Add(lblTradeNo);
            Controls.Add(buttons);
            Text = "中心返回值";
            ClientSize = new Size(600, 400);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            btnOK.Click += (sender, e) => returnData = txtResult.Text;
        }

        public void setTradeNo(string funNO)
        {
            lblTradeNo.Text = "交易号: " + funNO;
        }
    }
}
