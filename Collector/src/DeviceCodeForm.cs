using System;
using System.Drawing;
using System.Windows.Forms;

namespace Collector
{
    /// <summary>
    /// デバイスコード入力画面
    /// デバイスコードに合うデバイスを SelectDevice に、ライセンスコードも合えば LicenseMode を返す
    /// </summary>
    public class DeviceCodeForm : Form
    {
        private TextBox textBoxCode;
        private TextBox textBoxLicense;
        private Button buttonOK;
        private Button buttonCancel;

        /// <summary>
        /// 追加するデバイスの DeviceID (キャンセル時 -1)
        /// </summary>
        public int SelectDevice = -1;

        /// <summary>
        /// ライセンスコードも一致した場合 true
        /// </summary>
        public bool LicenseMode = false;

        public DeviceCodeForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OK has no DialogResult, so buttonOK_Click decides whether the dialog closes. Cancel
        /// closes it directly and leaves SelectDevice at -1.
        /// </summary>
        private void InitializeComponent()
        {
            Label labelCode = new Label();
            Label labelLicense = new Label();
            this.textBoxCode = new TextBox();
            this.textBoxLicense = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();

            labelCode.AutoSize = true;
            labelCode.Location = new Point(12, 15);
            labelCode.Text = "デバイスコード";
            this.textBoxCode.Location = new Point(120, 12);
            this.textBoxCode.Name = "textBoxCode";
            this.textBoxCode.Size = new Size(300, 19);
            labelLicense.AutoSize = true;
            labelLicense.Location = new Point(12, 45);
            labelLicense.Text = "ライセンスコード";
            this.textBoxLicense.Location = new Point(120, 42);
            this.textBoxLicense.Name = "textBoxLicense";
            this.textBoxLicense.Size = new Size(300, 19);
            this.buttonOK.Location = new Point(264, 75);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(345, 75);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "キャンセル";

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(432, 110);
            this.Controls.AddRange(new Control[] { labelCode, this.textBoxCode, labelLicense, this.textBoxLicense, this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "デバイス追加";
        }

        /// <summary>
        /// デバイスコードに合うデバイスの DeviceID、なければ -1
        /// </summary>
        public static int FindDevice(string code)
        {
            foreach (CollectorDataSet.DeviceRow deviceRow in Program.deviceDT)
            {
                // An empty code never matches. The comparison is ordinal and case-sensitive, and
                // the first matching device in table order wins.
                if (code.Length > 0 && code.Equals(Program.GetDeviceCode(deviceRow.DeviceName)))
                {
                    return deviceRow.DeviceID;
                }
            }
            return -1;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            int deviceID = FindDevice(this.textBoxCode.Text.Trim());
            if (deviceID == -1)
            {
                MessageBox.Show("デバイスコードが正しくありません。", "デバイス追加", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // DialogResult is not set here, so the dialog stays open for another try.
                return;
            }

            // This cannot return null, because deviceID was just taken from a row of deviceDT.
            CollectorDataSet.DeviceRow deviceRow = Program.deviceDT.FindByDeviceID(deviceID);
            this.SelectDevice = deviceID;
            // The trimmed licence text must match exactly. A wrong or empty licence still adds the
            // device, but with LicenseMode false.
            this.LicenseMode = this.textBoxLicense.Text.Trim().Equals(Program.GetLicenseCode(deviceRow.DeviceID, deviceRow.DeviceName));
            this.DialogResult = DialogResult.OK;
        }
    }
}
