namespace GADTUpdate
{
    using System.Drawing;
    using System.Windows.Forms;

    partial class FormMain
    {
        private System.ComponentModel.IContainer components = null;

        private ProgressBar progressBar;
        private Label lblStatus;
        private PictureBox pictureBoxLogo;
        private Label lblTitle;
        private Panel panel1;
        private Label lblVersion;
        private Label lblProgress;
        private Button btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            progressBar = new ProgressBar();
            lblStatus = new Label();
            pictureBoxLogo = new PictureBox();
            lblTitle = new Label();
            panel1 = new Panel();
            lblVersion = new Label();
            lblProgress = new Label();
            btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)pictureBoxLogo).BeginInit();
            SuspendLayout();
            // 
            // progressBar
            // 
            progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Location = new Point(32, 184);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(440, 23);
            progressBar.TabIndex = 0;
            // 
            // lblStatus
            // 
            lblStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblStatus.Font = new Font("Segoe UI", 9.75F);
            lblStatus.Location = new Point(32, 136);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(440, 23);
            lblStatus.TabIndex = 1;
            lblStatus.Text = "Đang khởi tạo cập nhật...";
            lblStatus.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // pictureBoxLogo
            // 
            pictureBoxLogo.Anchor = AnchorStyles.Top;
            pictureBoxLogo.Image = Properties.Resources.logo_gadt;
            pictureBoxLogo.Location = new Point(150, 20);
            pictureBoxLogo.Name = "pictureBoxLogo";
            pictureBoxLogo.Size = new Size(200, 80);
            pictureBoxLogo.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBoxLogo.TabIndex = 2;
            pictureBoxLogo.TabStop = false;
            // 
            // lblTitle
            // 
            lblTitle.Anchor = AnchorStyles.Top;
            lblTitle.Font = new Font("Segoe UI Semibold", 14.25F, FontStyle.Bold);
            lblTitle.Location = new Point(30, 106);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(440, 30);
            lblTitle.TabIndex = 3;
            lblTitle.Text = "ĐANG CẬP NHẬT PHẦN MỀM GIÁO ÁN ĐIỆN TỬ";
            lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BackColor = Color.Silver;
            panel1.Location = new Point(30, 210);
            panel1.Name = "panel1";
            panel1.Size = new Size(440, 1);
            panel1.TabIndex = 4;
            // 
            // lblVersion
            // 
            lblVersion.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lblVersion.Font = new Font("Segoe UI", 8F);
            lblVersion.Location = new Point(302, 214);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new Size(170, 20);
            lblVersion.TabIndex = 5;
            lblVersion.Text = "Version: 1.0.0";
            lblVersion.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblProgress
            // 
            lblProgress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblProgress.Font = new Font("Segoe UI", 8F);
            lblProgress.Location = new Point(32, 163);
            lblProgress.Name = "lblProgress";
            lblProgress.Size = new Size(440, 15);
            lblProgress.TabIndex = 6;
            lblProgress.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnCancel
            // 
            btnCancel.Location = new Point(32, 212);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 25);
            btnCancel.TabIndex = 7;
            btnCancel.Text = "Hủy";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // FormMain
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Color.White;
            ClientSize = new Size(500, 243);
            Controls.Add(btnCancel);
            Controls.Add(lblProgress);
            Controls.Add(lblVersion);
            Controls.Add(panel1);
            Controls.Add(lblTitle);
            Controls.Add(pictureBoxLogo);
            Controls.Add(lblStatus);
            Controls.Add(progressBar);
            Font = new Font("Segoe UI", 8.25F);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormMain";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Cập nhật phần mềm giáo án điện tử";
            ((System.ComponentModel.ISupportInitialize)pictureBoxLogo).EndInit();
            ResumeLayout(false);
        }
        #endregion
    }
}
