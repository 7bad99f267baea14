namespace WelvaTix
{
    partial class frmSettings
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblUrl = new System.Windows.Forms.Label();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.lblProxy = new System.Windows.Forms.Label();
            this.txtProxy = new System.Windows.Forms.TextBox();
            this.lblAgent = new System.Windows.Forms.Label();
            this.txtAgent = new System.Windows.Forms.TextBox();
            this.lblFirst = new System.Windows.Forms.Label();
            this.numFirst = new System.Windows.Forms.NumericUpDown();
            this.lblSecond = new System.Windows.Forms.Label();
            this.numSecond = new System.Windows.Forms.NumericUpDown();
            this.btnSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.lblUrl.Location = new System.Drawing.Point(12, 18);
            this.lblUrl.Name = "lblUrl";
            this.lblUrl.Text = "Adresse (URL):";
            this.txtUrl.Location = new System.Drawing.Point(115, 15);
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Size = new System.Drawing.Size(355, 20);
            this.lblProxy.Location = new System.Drawing.Point(12, 48);
            this.lblProxy.Name = "lblProxy";
            this.lblProxy.Text = "Proxy:";
            this.txtProxy.Location = new System.Drawing.Point(115, 45);
            this.txtProxy.Name = "txtProxy";
            this.txtProxy.Size = new System.Drawing.Size(355, 20);
            this.lblAgent.Location = new System.Drawing.Point(12, 78);
            this.lblAgent.Name = "lblAgent";
            this.lblAgent.Text = "Agent (Pfad):";
            this.txtAgent.Location = new System.Drawing.Point(115, 75);
            this.txtAgent.Name = "txtAgent";
            this.txtAgent.Size = new System.Drawing.Size(355, 20);
            this.lblFirst.Location = new System.Drawing.Point(12, 108);
            this.lblFirst.Name = "lblFirst";
            this.lblFirst.Text = "Monitor 1:";
            this.numFirst.Location = new System.Drawing.Point(115, 105);
            this.numFirst.Name = "numFirst";
            this.numFirst.Size = new System.Drawing.Size(60, 20);
            this.lblSecond.Location = new System.Drawing.Point(12, 138);
            this.lblSecond.Name = "lblSecond";
            this.lblSecond.Text = "Monitor 2:";
            this.numSecond.Location = new System.Drawing.Point(115, 135);
            this.numSecond.Name = "numSecond";
            this.numSecond.Size = new System.Drawing.Size(60, 20);
            this.btnSave.Location = new System.Drawing.Point(370, 165);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(100, 25);
            this.btnSave.Text = "Speichern";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 202);
            this.Controls.Add(this.lblUrl);
            this.Controls.Add(this.txtUrl);
            this.Controls.Add(this.lblProxy);
            this.Controls.Add(this.txtProxy);
            this.Controls.Add(this.lblAgent);
            this.Controls.Add(this.txtAgent);
            this.Controls.Add(this.lblFirst);
            this.Controls.Add(this.numFirst);
            this.Controls.Add(this.lblSecond);
            this.Controls.Add(this.numSecond);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Einstellungen";
            this.Load += new System.EventHandler(this.frmSettings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblUrl;
        private System.Windows.Forms.TextBox txtUrl;
        private System.Windows.Forms.Label lblProxy;
        private System.Windows.Forms.TextBox txtProxy;
        private System.Windows.Forms.Label lblAgent;
        private System.Windows.Forms.TextBox txtAgent;
        private System.Windows.Forms.Label lblFirst;
        private System.Windows.Forms.NumericUpDown numFirst;
        private System.Windows.Forms.Label lblSecond;
        private System.Windows.Forms.NumericUpDown numSecond;
        private System.Windows.Forms.Button btnSave;
    }
}
