namespace DALVEDEX
{
    partial class FrmCASSMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmCASSMain));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txt_signText = new System.Windows.Forms.TextBox();
            this.btn_up = new System.Windows.Forms.Button();
            this.labelTip = new System.Windows.Forms.Label();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txt_signText);
            this.groupBox1.Location = new System.Drawing.Point(13, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(559, 302);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "请确认以下内容，若同意则提交签名";
            // 
            // txt_signText
            // 
            this.txt_signText.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txt_signText.Location = new System.Drawing.Point(6, 20);
            this.txt_signText.Multiline = true;
            this.txt_signText.Name = "txt_signText";
            this.txt_signText.ReadOnly = true;
            this.txt_signText.Size = new System.Drawing.Size(547, 276);
            this.txt_signText.TabIndex = 0;
            // 
            // btn_up
            // 
            this.btn_up.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_up.Location = new System.Drawing.Point(407, 330);
            this.btn_up.Name = "btn_up";
            this.btn_up.Size = new System.Drawing.Size(75, 23);
            this.btn_up.TabIndex = 1;
            this.btn_up.Text = "提交签名";
            this.btn_up.UseVisualStyleBackColor = true;
            this.btn_up.Click += new System.EventHandler(this.btn_up_Click);
            // 
            // labelTip
            // 
            this.labelTip.AutoSize = true;
            this.labelTip.Location = new System.Drawing.Point(17, 335);
            this.labelTip.Name = "labelTip";
            this.labelTip.Size = new System.Drawing.Size(29, 12);
            this.labelTip.TabIndex = 2;
            this.labelTip.Text = "准备";
            // 
            // btn_cancel
            // 
            this.btn_cancel.Location = new System.Drawing.Point(491, 330);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_cancel.TabIndex = 3;
            this.btn_cancel.Text = "取消";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // FrmCASSMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 362);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.labelTip);
            this.Controls.Add(this.btn_up);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmCASSMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.FrmCASSMain_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btn_up;
        private System.Windows.Forms.Label labelTip;
        private System.Windows.Forms.TextBox txt_signText;
        private System.Windows.Forms.Button btn_cancel;
    }
}
