namespace Torritix.UUE.SystrayPopupPlugin.Views
{
    partial class NoiseForm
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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(17F, 41F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1046, 576);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "NoiseForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "NoiseForm";
            this.Click += new System.EventHandler(this.NoiseForm_Click);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NoiseForm_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.NoiseForm_KeyPress);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.NoiseForm_MouseMove);
            this.ResumeLayout(false);
        }
    }
}
