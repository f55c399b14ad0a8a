using System;
using System.Drawing;
using System.Windows.Forms;

namespace Collector
{
    /// <summary>
    /// ライセンス認証画面
    /// デバイスのアクティベーションコードを表示し、ライセンスコードを受け付ける
    /// </summary>
    public class LicenseForm : Form
    {
        private int _deviceID;
        private TextBox textBoxActivation;
        private TextBox textBoxLicense;
        private Button buttonOK;
        private Button buttonCancel;

        public LicenseForm(int deviceID)
        {
            _deviceID = deviceID;
            InitializeComponent();

            CollectorDataSet.DeviceRow deviceRow = Program.deviceDT.FindByDeviceID(_deviceID);
            // This box is read-only. The license code entered below must match what GetLicenseCode
            // derives from the same device ID and name.
            this.textBoxActivation.Text = Program.GetActivationCode(deviceRow.DeviceID, deviceRow.DeviceName);
        }

        private void InitializeComponent()
        {
            Label labelActivation = new Label();
            Label labelLicense = new Label();
            this.textBoxActivation = new TextBox();
            this.textBoxLicense = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();

            labelActivation.AutoSize = true;
            labelActivation.Location = new Point(12, 15);
            labelActivation.Text = "アクティベーションコード";
            this.textBoxActivation.Location = new Point(150, 12);
            this.textBoxActivation.Name = "textBoxActivation";
            this.textBoxActivation.ReadOnly = true;
            this.textBoxActivation.Size = new Size(420, 19);
            labelLicense.AutoSize = true;
            labelLicense.Location = new Point(12, 45);
            labelLicense.Text = "ライセンスコード";
            this.textBoxLicense.Location = new Point(150, 42);
            this.textBoxLicense.Name = "textBoxLicense";
            this.textBoxLicense.Size = new Size(420, 19);
            this.buttonOK.Location = new Point(414, 75);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(495, 75);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "キャンセル";

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(582, 110);
            this.Controls.AddRange(new Control[] { labelActivation, this.textBoxActivation, labelLicense, this.textBoxLicense, this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ライセンス認証";
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            CollectorDataSet.DeviceRow deviceRow = Program.deviceDT.FindByDeviceID(_deviceID);
            string licenseCode = this.textBoxLicense.Text.Trim();
            // On a mismatch DialogResult stays unset, so the dialog remains open for another try.
            if (!licenseCode.Equals(Program.GetLicenseCode(deviceRow.DeviceID, deviceRow.DeviceName)))
            {
                MessageBox.Show("ライセンスコードが正しくありません。", "ライセンス認証", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string code = Program.GetDeviceCode(deviceRow.DeviceName);
            foreach (CollectorDataSet.DeviceCodeRow item in Program.deviceCodeDT)
            {
                if (item.Code.Equals(code))
                {
                    item.LicenseCode = licenseCode;
                }
            }
            Program.SaveDeviceCode();
            // The licenseList entry is set only after the code has been saved.
            Program.licenseList[_deviceID] = -1;
            this.DialogResult = DialogResult.OK;
        }
    }
}
