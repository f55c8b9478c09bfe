using System;
namespace DALVEDEX
{
    partial class FrmMain
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.panel_t = new System.Windows.Forms.Panel();
            this.panel_b = new System.Windows.Forms.Panel();
            this.labelTip = new System.Windows.Forms.Label();
            this.btn_up = new System.Windows.Forms.Button();
            this.panel_b.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel_t
            // 
            this.panel_t.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_t.Location = new System.Drawing.Point(0, 0);
            this.panel_t.Name = "panel_t";
            this.panel_t.Size = new System.Drawing.Size(1176, 701);
            this.panel_t.TabIndex = 0;
            // 
            // panel_b
            // 
            this.panel_b.Controls.Add(this.labelTip);
            this.panel_b.Controls.Add(this.btn_up);
            this.panel_b.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_b.Location = new System.Drawing.Point(0, 661);
            this.panel_b.Name = "panel_b";
            this.panel_b.Size = new System.Drawing.Size(1176, 40);
            this.panel_b.TabIndex = 1;
            // 
            // labelTip
            // 
            this.labelTip.AutoSize = true;
            this.labelTip.Font = new System.Drawing.Font("黑体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelTip.Location = new System.Drawing.Point(114, 15);
            this.labelTip.Name = "labelTip";
            this.labelTip.Size = new System.Drawing.Size(35, 14);
            this.labelTip.TabIndex = 5;
            this.labelTip.Text = "准备";
            // 
            // btn_up
            // 
            this.btn_up.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btn_up.Location = new System.Drawing.Point(12, 5);
            this.btn_up.Name = "btn_up";
            this.btn_up.Size = new System.Drawing.Size(85, 33);
            this.btn_up.TabIndex = 0;
            this.btn_up.Text = "提交签章";
            this.btn_up.UseVisualStyleBackColor = true;
            this.btn_up.Click += new System.EventHandler(this.btn_up_Click);
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1176, 701);
            this.Controls.Add(this.panel_b);
            this.Controls.Add(this.panel_t);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmMain_FormClosed);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.panel_b.ResumeLayout(false);
            this.panel_b.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel_t;
        private System.Windows.Forms.Panel panel_b;
        private System.Windows.Forms.Button btn_up;
        private System.Windows.Forms.Label labelTip;
    }
}
