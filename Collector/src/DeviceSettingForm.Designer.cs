namespace Collector
{
    partial class DeviceSettingForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        private void InitializeComponent()
        {
            this.listBoxDevice = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelConnectMethod = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxComPort = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.checkBoxTrigger = new System.Windows.Forms.CheckBox();
            this.label16 = new System.Windows.Forms.Label();
            this.textBoxRSSI = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.textBoxPolling = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.comboBoxPower = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.comboBoxKeyEmulateAddCode = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBoxKeyEmulate = new System.Windows.Forms.CheckBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.label14 = new System.Windows.Forms.Label();
            this.checkBoxOutputFile = new System.Windows.Forms.CheckBox();
            this.checkBoxEachDay = new System.Windows.Forms.CheckBox();
            this.textBoxFileName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.buttonOutputDir = new System.Windows.Forms.Button();
            this.textBoxDir = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonDetail = new System.Windows.Forms.Button();
            this.listBox2 = new System.Windows.Forms.ListBox();
            this.checkBoxSQL = new System.Windows.Forms.CheckBox();
            this.buttonConnectString = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.textBoxConnectString = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.textBoxSQL = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.checkBoxProcess = new System.Windows.Forms.CheckBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.textBoxDomain = new System.Windows.Forms.TextBox();
            this.label22 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.textBoxProcess = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.checkBoxSound = new System.Windows.Forms.CheckBox();
            this.checkBoxEnabled = new System.Windows.Forms.CheckBox();
            this.checkBoxWebhook = new System.Windows.Forms.CheckBox();
            this.comboBoxHttp = new System.Windows.Forms.ComboBox();
            this.textBoxWebhook = new System.Windows.Forms.TextBox();
            this.buttonLicense = new System.Windows.Forms.Button();
            this.textBoxIPAddress = new rj2_cs.Forms.IPAddressTextBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBoxDevice
            // 
            this.listBoxDevice.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.listBoxDevice.FormattingEnabled = true;
            this.listBoxDevice.ItemHeight = 12;
            this.listBoxDevice.Location = new System.Drawing.Point(12, 36);
            this.listBoxDevice.Name = "listBoxDevice";
            this.listBoxDevice.Size = new System.Drawing.Size(177, 244);
            this.listBoxDevice.TabIndex = 0;
            this.listBoxDevice.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBoxDevice_DrawItem);
            this.listBoxDevice.SelectedIndexChanged += new System.EventHandler(this.listBoxDevice_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textBoxIPAddress);
            this.groupBox1.Controls.Add(this.labelConnectMethod);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.comboBoxComPort);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(195, 10);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(200, 118);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "接続方法";
            // 
            // labelConnectMethod
            // 
            this.labelConnectMethod.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelConnectMethod.Location = new System.Drawing.Point(9, 20);
            this.labelConnectMethod.Name = "labelConnectMethod";
            this.labelConnectMethod.Size = new System.Drawing.Size(185, 16);
            this.labelConnectMethod.TabIndex = 3;
            this.labelConnectMethod.Text = "label6";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 89);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(51, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "IPアドレス";
            // 
            // comboBoxComPort
            // 
            this.comboBoxComPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxComPort.FormattingEnabled = true;
            this.comboBoxComPort.Location = new System.Drawing.Point(97, 52);
            this.comboBoxComPort.Name = "comboBoxComPort";
            this.comboBoxComPort.Size = new System.Drawing.Size(85, 20);
            this.comboBoxComPort.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "COMポート";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.checkBoxTrigger);
            this.groupBox2.Controls.Add(this.label16);
            this.groupBox2.Controls.Add(this.textBoxRSSI);
            this.groupBox2.Controls.Add(this.label15);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label13);
            this.groupBox2.Controls.Add(this.textBoxPolling);
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.comboBoxPower);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Location = new System.Drawing.Point(195, 134);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(200, 146);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "デバイス設定";
            // 
            // checkBoxTrigger
            // 
            this.checkBoxTrigger.AutoSize = true;
            this.checkBoxTrigger.Location = new System.Drawing.Point(10, 109);
            this.checkBoxTrigger.Name = "checkBoxTrigger";
            this.checkBoxTrigger.Size = new System.Drawing.Size(140, 16);
            this.checkBoxTrigger.TabIndex = 9;
            this.checkBoxTrigger.Text = "リーダのトリガボタンを使う";
            this.checkBoxTrigger.UseVisualStyleBackColor = true;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(156, 83);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(28, 12);
            this.label16.TabIndex = 8;
            this.label16.Text = "dBm";
            // 
            // textBoxRSSI
            // 
            this.textBoxRSSI.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.textBoxRSSI.Location = new System.Drawing.Point(97, 80);
            this.textBoxRSSI.Name = "textBoxRSSI";
            this.textBoxRSSI.Size = new System.Drawing.Size(53, 19);
            this.textBoxRSSI.TabIndex = 7;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(9, 83);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(64, 12);
            this.label15.TabIndex = 6;
            this.label15.Text = "RSSIの閾値";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(110, 23);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(75, 12);
            this.label6.TabIndex = 5;
            this.label6.Text = "低\u30001～10\u3000高";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(156, 58);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(20, 12);
            this.label13.TabIndex = 4;
            this.label13.Text = "ms";
            // 
            // textBoxPolling
            // 
            this.textBoxPolling.Location = new System.Drawing.Point(97, 55);
            this.textBoxPolling.Name = "textBoxPolling";
            this.textBoxPolling.Size = new System.Drawing.Size(53, 19);
            this.textBoxPolling.TabIndex = 3;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(9, 58);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(74, 12);
            this.label12.TabIndex = 2;
            this.label12.Text = "ポーリング間隔";
            // 
            // comboBoxPower
            // 
            this.comboBoxPower.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPower.FormattingEnabled = true;
            this.comboBoxPower.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
            this.comboBoxPower.Location = new System.Drawing.Point(44, 20);
            this.comboBoxPower.Name = "comboBoxPower";
            this.comboBoxPower.Size = new System.Drawing.Size(60, 20);
            this.comboBoxPower.TabIndex = 1;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(9, 23);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(29, 12);
            this.label11.TabIndex = 0;
            this.label11.Text = "出力";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.comboBoxKeyEmulateAddCode);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.checkBoxKeyEmulate);
            this.groupBox3.Location = new System.Drawing.Point(401, 59);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(200, 70);
            this.groupBox3.TabIndex = 3;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "キーエミュレート";
            // 
            // comboBoxKeyEmulateAddCode
            // 
            this.comboBoxKeyEmulateAddCode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxKeyEmulateAddCode.FormattingEnabled = true;
            this.comboBoxKeyEmulateAddCode.Items.AddRange(new object[] {
            "なし",
            "Enter",
            "↓",
            "→",
            "Space",
            "Tab",
            ","});
            this.comboBoxKeyEmulateAddCode.Location = new System.Drawing.Point(82, 44);
            this.comboBoxKeyEmulateAddCode.Name = "comboBoxKeyEmulateAddCode";
            this.comboBoxKeyEmulateAddCode.Size = new System.Drawing.Size(103, 20);
            this.comboBoxKeyEmulateAddCode.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(19, 46);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 12);
            this.label3.TabIndex = 1;
            this.label3.Text = "付加コード";
            // 
            // checkBoxKeyEmulate
            // 
            this.checkBoxKeyEmulate.AutoSize = true;
            this.checkBoxKeyEmulate.Location = new System.Drawing.Point(15, 20);
            this.checkBoxKeyEmulate.Name = "checkBoxKeyEmulate";
            this.checkBoxKeyEmulate.Size = new System.Drawing.Size(123, 16);
            this.checkBoxKeyEmulate.TabIndex = 0;
            this.checkBoxKeyEmulate.Text = "キーエミュレートを行う";
            this.checkBoxKeyEmulate.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.label14);
            this.groupBox4.Controls.Add(this.checkBoxOutputFile);
            this.groupBox4.Controls.Add(this.checkBoxEachDay);
            this.groupBox4.Controls.Add(this.textBoxFileName);
            this.groupBox4.Controls.Add(this.label5);
            this.groupBox4.Controls.Add(this.buttonOutputDir);
            this.groupBox4.Controls.Add(this.textBoxDir);
            this.groupBox4.Controls.Add(this.label4);
            this.groupBox4.Location = new System.Drawing.Point(401, 137);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(200, 142);
            this.groupBox4.TabIndex = 4;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "ファイル出力";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(135, 99);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(25, 12);
            this.label14.TabIndex = 6;
            this.label14.Text = ".csv";
            // 
            // checkBoxOutputFile
            // 
            this.checkBoxOutputFile.AutoSize = true;
            this.checkBoxOutputFile.Location = new System.Drawing.Point(15, 18);
            this.checkBoxOutputFile.Name = "checkBoxOutputFile";
            this.checkBoxOutputFile.Size = new System.Drawing.Size(110, 16);
            this.checkBoxOutputFile.TabIndex = 3;
            this.checkBoxOutputFile.Text = "ファイル出力を行う";
            this.checkBoxOutputFile.UseVisualStyleBackColor = true;
            // 
            // checkBoxEachDay
            // 
            this.checkBoxEachDay.AutoSize = true;
            this.checkBoxEachDay.Location = new System.Drawing.Point(34, 118);
            this.checkBoxEachDay.Name = "checkBoxEachDay";
            this.checkBoxEachDay.Size = new System.Drawing.Size(100, 16);
            this.checkBoxEachDay.TabIndex = 5;
            this.checkBoxEachDay.Text = "日毎に作成する";
            this.checkBoxEachDay.UseVisualStyleBackColor = true;
            // 
            // textBoxFileName
            // 
            this.textBoxFileName.Location = new System.Drawing.Point(34, 93);
            this.textBoxFileName.Name = "textBoxFileName";
            this.textBoxFileName.Size = new System.Drawing.Size(100, 19);
            this.textBoxFileName.TabIndex = 4;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(26, 77);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(51, 12);
            this.label5.TabIndex = 3;
            this.label5.Text = "ファイル名";
            // 
            // buttonOutputDir
            // 
            this.buttonOutputDir.Location = new System.Drawing.Point(140, 53);
            this.buttonOutputDir.Name = "buttonOutputDir";
            this.buttonOutputDir.Size = new System.Drawing.Size(45, 23);
            this.buttonOutputDir.TabIndex = 2;
            this.buttonOutputDir.Text = "参照";
            this.buttonOutputDir.UseVisualStyleBackColor = true;
            this.buttonOutputDir.Click += new System.EventHandler(this.buttonOutputDir_Click);
            // 
            // textBoxDir
            // 
            this.textBoxDir.Location = new System.Drawing.Point(34, 55);
            this.textBoxDir.Name = "textBoxDir";
            this.textBoxDir.Size = new System.Drawing.Size(100, 19);
            this.textBoxDir.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(26, 40);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(78, 12);
            this.label4.TabIndex = 0;
            this.label4.Text = "出力ディレクトリ";
            // 
            // buttonDetail
            // 
            this.buttonDetail.Location = new System.Drawing.Point(12, 286);
            this.buttonDetail.Name = "buttonDetail";
            this.buttonDetail.Size = new System.Drawing.Size(92, 23);
            this.buttonDetail.TabIndex = 5;
            this.buttonDetail.Text = "高度な設定 >>";
            this.buttonDetail.UseVisualStyleBackColor = true;
            this.buttonDetail.Click += new System.EventHandler(this.buttonDetail_Click);
            // 
            // listBox2
            // 
            this.listBox2.FormattingEnabled = true;
            this.listBox2.ItemHeight = 12;
            this.listBox2.Items.AddRange(new object[] {
            "[タグID]",
            "[アンテナNO]",
            "[YYYYMMDD]",
            "[HHMM]",
            "[HHMMSS]"});
            this.listBox2.Location = new System.Drawing.Point(483, 352);
            this.listBox2.Name = "listBox2";
            this.listBox2.Size = new System.Drawing.Size(118, 244);
            this.listBox2.TabIndex = 6;
            this.listBox2.DoubleClick += new System.EventHandler(this.listBox2_DoubleClick);
            // 
            // checkBoxSQL
            // 
            this.checkBoxSQL.AutoSize = true;
            this.checkBoxSQL.Location = new System.Drawing.Point(12, 324);
            this.checkBoxSQL.Name = "checkBoxSQL";
            this.checkBoxSQL.Size = new System.Drawing.Size(97, 16);
            this.checkBoxSQL.TabIndex = 7;
            this.checkBoxSQL.Text = "SQLを発行する";
            this.checkBoxSQL.UseVisualStyleBackColor = true;
            // 
            // buttonConnectString
            // 
            this.buttonConnectString.Location = new System.Drawing.Point(400, 338);
            this.buttonConnectString.Name = "buttonConnectString";
            this.buttonConnectString.Size = new System.Drawing.Size(75, 23);
            this.buttonConnectString.TabIndex = 8;
            this.buttonConnectString.Text = "接続設定";
            this.buttonConnectString.UseVisualStyleBackColor = true;
            this.buttonConnectString.Click += new System.EventHandler(this.buttonConnectString_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(27, 343);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(65, 12);
            this.label7.TabIndex = 9;
            this.label7.Text = "接続文字列";
            // 
            // textBoxConnectString
            // 
            this.textBoxConnectString.Location = new System.Drawing.Point(98, 340);
            this.textBoxConnectString.Name = "textBoxConnectString";
            this.textBoxConnectString.Size = new System.Drawing.Size(297, 19);
            this.textBoxConnectString.TabIndex = 10;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(481, 334);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(74, 12);
            this.label8.TabIndex = 11;
            this.label8.Text = "埋め込み項目";
            // 
            // textBoxSQL
            // 
            this.textBoxSQL.Location = new System.Drawing.Point(29, 380);
            this.textBoxSQL.Multiline = true;
            this.textBoxSQL.Name = "textBoxSQL";
            this.textBoxSQL.Size = new System.Drawing.Size(447, 67);
            this.textBoxSQL.TabIndex = 12;
            this.textBoxSQL.Leave += new System.EventHandler(this.textBoxSQL_Leave);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(27, 365);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(26, 12);
            this.label9.TabIndex = 13;
            this.label9.Text = "SQL";
            // 
            // checkBoxProcess
            // 
            this.checkBoxProcess.AutoSize = true;
            this.checkBoxProcess.Location = new System.Drawing.Point(12, 464);
            this.checkBoxProcess.Name = "checkBoxProcess";
            this.checkBoxProcess.Size = new System.Drawing.Size(113, 16);
            this.checkBoxProcess.TabIndex = 14;
            this.checkBoxProcess.Text = "プロセスを起動する";
            this.checkBoxProcess.UseVisualStyleBackColor = true;
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(379, 489);
            this.textBoxPassword.MaxLength = 20;
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(96, 19);
            this.textBoxPassword.TabIndex = 73;
            this.textBoxPassword.Text = "textBox6";
            // 
            // textBoxUser
            // 
            this.textBoxUser.Location = new System.Drawing.Point(219, 489);
            this.textBoxUser.MaxLength = 20;
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(96, 19);
            this.textBoxUser.TabIndex = 72;
            this.textBoxUser.Text = "textBox5";
            // 
            // textBoxDomain
            // 
            this.textBoxDomain.Location = new System.Drawing.Point(69, 489);
            this.textBoxDomain.MaxLength = 20;
            this.textBoxDomain.Name = "textBoxDomain";
            this.textBoxDomain.Size = new System.Drawing.Size(96, 19);
            this.textBoxDomain.TabIndex = 71;
            this.textBoxDomain.Text = "textBox4";
            // 
            // label22
            // 
            this.label22.Location = new System.Drawing.Point(321, 492);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(56, 16);
            this.label22.TabIndex = 70;
            this.label22.Text = "パスワード";
            // 
            // label21
            // 
            this.label21.Location = new System.Drawing.Point(171, 492);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(48, 16);
            this.label21.TabIndex = 69;
            this.label21.Text = "ユーザー";
            // 
            // label20
            // 
            this.label20.Location = new System.Drawing.Point(23, 492);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(40, 16);
            this.label20.TabIndex = 68;
            this.label20.Text = "ドメイン";
            // 
            // textBoxProcess
            // 
            this.textBoxProcess.Location = new System.Drawing.Point(29, 528);
            this.textBoxProcess.Name = "textBoxProcess";
            this.textBoxProcess.Size = new System.Drawing.Size(446, 19);
            this.textBoxProcess.TabIndex = 74;
            this.textBoxProcess.Leave += new System.EventHandler(this.textBoxProcess_Leave);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(27, 512);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(66, 12);
            this.label10.TabIndex = 75;
            this.label10.Text = "起動プロセス";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(445, 285);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 76;
            this.buttonCancel.Text = "キャンセル";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(526, 285);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 77;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.checkBoxSound);
            this.groupBox5.Location = new System.Drawing.Point(401, 10);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(200, 43);
            this.groupBox5.TabIndex = 78;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "サウンド";
            // 
            // checkBoxSound
            // 
            this.checkBoxSound.AutoSize = true;
            this.checkBoxSound.Location = new System.Drawing.Point(15, 16);
            this.checkBoxSound.Name = "checkBoxSound";
            this.checkBoxSound.Size = new System.Drawing.Size(100, 16);
            this.checkBoxSound.TabIndex = 0;
            this.checkBoxSound.Text = "サウンドを鳴らす";
            this.checkBoxSound.UseVisualStyleBackColor = true;
            // 
            // checkBoxEnabled
            // 
            this.checkBoxEnabled.AutoSize = true;
            this.checkBoxEnabled.Location = new System.Drawing.Point(12, 12);
            this.checkBoxEnabled.Name = "checkBoxEnabled";
            this.checkBoxEnabled.Size = new System.Drawing.Size(123, 16);
            this.checkBoxEnabled.TabIndex = 79;
            this.checkBoxEnabled.Text = "デバイスを有効にする";
            this.checkBoxEnabled.UseVisualStyleBackColor = true;
            // 
            // checkBoxWebhook
            // 
            this.checkBoxWebhook.AutoSize = true;
            this.checkBoxWebhook.Location = new System.Drawing.Point(12, 559);
            this.checkBoxWebhook.Name = "checkBoxWebhook";
            this.checkBoxWebhook.Size = new System.Drawing.Size(116, 16);
            this.checkBoxWebhook.TabIndex = 80;
            this.checkBoxWebhook.Text = "Webサーバへ投げる";
            this.checkBoxWebhook.UseVisualStyleBackColor = true;
            // 
            // comboBoxHttp
            // 
            this.comboBoxHttp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxHttp.FormattingEnabled = true;
            this.comboBoxHttp.Items.AddRange(new object[] {
            "Http://",
            "Https://"});
            this.comboBoxHttp.Location = new System.Drawing.Point(29, 581);
            this.comboBoxHttp.Name = "comboBoxHttp";
            this.comboBoxHttp.Size = new System.Drawing.Size(63, 20);
            this.comboBoxHttp.TabIndex = 81;
            // 
            // textBoxWebhook
            // 
            this.textBoxWebhook.Location = new System.Drawing.Point(98, 581);
            this.textBoxWebhook.Name = "textBoxWebhook";
            this.textBoxWebhook.Size = new System.Drawing.Size(377, 19);
            this.textBoxWebhook.TabIndex = 82;
            this.textBoxWebhook.Leave += new System.EventHandler(this.textBoxWebhook_Leave);
            // 
            // buttonLicense
            // 
            this.buttonLicense.Location = new System.Drawing.Point(253, 285);
            this.buttonLicense.Name = "buttonLicense";
            this.buttonLicense.Size = new System.Drawing.Size(92, 23);
            this.buttonLicense.TabIndex = 83;
            this.buttonLicense.Text = "ライセンス認証";
            this.buttonLicense.UseVisualStyleBackColor = true;
            this.buttonLicense.Click += new System.EventHandler(this.buttonLicense_Click);
            // 
            // textBoxIPAddress
            // 
            this.textBoxIPAddress.Location = new System.Drawing.Point(97, 89);
            this.textBoxIPAddress.Name = "textBoxIPAddress";
            this.textBoxIPAddress.Size = new System.Drawing.Size(100, 19);
            this.textBoxIPAddress.TabIndex = 4;
            // 
            // DeviceSettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(614, 613);
            this.Controls.Add(this.buttonLicense);
            this.Controls.Add(this.textBoxWebhook);
            this.Controls.Add(this.comboBoxHttp);
            this.Controls.Add(this.checkBoxWebhook);
            this.Controls.Add(this.checkBoxEnabled);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.textBoxProcess);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.textBoxUser);
            this.Controls.Add(this.textBoxDomain);
            this.Controls.Add(this.label22);
            this.Controls.Add(this.label21);
            this.Controls.Add(this.label20);
            this.Controls.Add(this.checkBoxProcess);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.textBoxSQL);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.textBoxConnectString);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.buttonConnectString);
            this.Controls.Add(this.checkBoxSQL);
            this.Controls.Add(this.listBox2);
            this.Controls.Add(this.buttonDetail);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.listBoxDevice);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "DeviceSettingForm";
            this.Text = "デバイス設定";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox listBoxDevice;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxComPort;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ComboBox comboBoxKeyEmulateAddCode;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox checkBoxKeyEmulate;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button buttonOutputDir;
        private System.Windows.Forms.TextBox textBoxDir;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox checkBoxEachDay;
        private System.Windows.Forms.TextBox textBoxFileName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button buttonDetail;
        private System.Windows.Forms.Label labelConnectMethod;
        private System.Windows.Forms.CheckBox checkBoxOutputFile;
        private System.Windows.Forms.ListBox listBox2;
        private System.Windows.Forms.CheckBox checkBoxSQL;
        private System.Windows.Forms.Button buttonConnectString;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textBoxConnectString;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBoxSQL;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox checkBoxProcess;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.TextBox textBoxUser;
        private System.Windows.Forms.TextBox textBoxDomain;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.TextBox textBoxProcess;
        private System.Windows.Forms.Label label10;
        private rj2_cs.Forms.IPAddressTextBox textBoxIPAddress;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox textBoxPolling;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox comboBoxPower;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.CheckBox checkBoxSound;
        private System.Windows.Forms.CheckBox checkBoxEnabled;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.CheckBox checkBoxWebhook;
        private System.Windows.Forms.ComboBox comboBoxHttp;
        private System.Windows.Forms.TextBox textBoxWebhook;
        private System.Windows.Forms.CheckBox checkBoxTrigger;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TextBox textBoxRSSI;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Button buttonLicense;
    }
}
