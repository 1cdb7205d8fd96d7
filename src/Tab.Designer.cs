namespace Warp
{
    partial class Tab
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Tab));
            this.labelCaption = new System.Windows.Forms.Label();
            this.web = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.labelExit = new System.Windows.Forms.Label();
            this.labelRestore = new System.Windows.Forms.Label();
            this.faviconPicture = new System.Windows.Forms.PictureBox();
            this.labelBack = new System.Windows.Forms.Label();
            this.labelReload = new System.Windows.Forms.Label();
            this.labelForward = new System.Windows.Forms.Label();
            this.addressBox = new System.Windows.Forms.TextBox();
            this.labelMinimize = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.web)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.faviconPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // labelCaption
            // 
            this.labelCaption.AutoSize = true;
            this.labelCaption.BackColor = System.Drawing.Color.Black;
            this.labelCaption.ForeColor = System.Drawing.Color.White;
            this.labelCaption.Location = new System.Drawing.Point(30, 2);
            this.labelCaption.MaximumSize = new System.Drawing.Size(40, 23);
            this.labelCaption.Name = "labelCaption";
            this.labelCaption.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.labelCaption.Size = new System.Drawing.Size(35, 23);
            this.labelCaption.TabIndex = 0;
            this.labelCaption.Text = "Warp";
            this.labelCaption.Click += new System.EventHandler(this.labelCaption_Click);
            // 
            // web
            // 
            this.web.AllowExternalDrop = true;
            this.web.CreationProperties = null;
            this.web.DefaultBackgroundColor = System.Drawing.Color.White;
            this.web.Location = new System.Drawing.Point(2, 30);
            this.web.Margin = new System.Windows.Forms.Padding(0);
            this.web.Name = "web";
            this.web.Size = new System.Drawing.Size(788, 403);
            this.web.TabIndex = 1;
            this.web.ZoomFactor = 1D;
            // 
            // labelExit
            // 
            this.labelExit.AutoSize = true;
            this.labelExit.BackColor = System.Drawing.Color.Black;
            this.labelExit.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelExit.Dock = System.Windows.Forms.DockStyle.Right;
            this.labelExit.Font = new System.Drawing.Font("Marlett", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.labelExit.ForeColor = System.Drawing.Color.Silver;
            this.labelExit.Location = new System.Drawing.Point(620, 0);
            this.labelExit.Margin = new System.Windows.Forms.Padding(3);
            this.labelExit.Name = "labelExit";
            this.labelExit.Padding = new System.Windows.Forms.Padding(5, 12, 8, 5);
            this.labelExit.Size = new System.Drawing.Size(30, 29);
            this.labelExit.TabIndex = 2;
            this.labelExit.Text = "r";
            this.labelExit.Click += new System.EventHandler(this.LabelExit_Click);
            // 
            // labelRestore
            // 
            this.labelRestore.AutoSize = true;
            this.labelRestore.BackColor = System.Drawing.Color.Black;
            this.labelRestore.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelRestore.Dock = System.Windows.Forms.DockStyle.Right;
            this.labelRestore.Font = new System.Drawing.Font("Marlett", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.labelRestore.ForeColor = System.Drawing.Color.Silver;
            this.labelRestore.Location = new System.Drawing.Point(590, 0);
            this.labelRestore.Margin = new System.Windows.Forms.Padding(3);
            this.labelRestore.Name = "labelRestore";
            this.labelRestore.Padding = new System.Windows.Forms.Padding(5, 12, 8, 5);
            this.labelRestore.Size = new System.Drawing.Size(30, 29);
            this.labelRestore.TabIndex = 4;
            this.labelRestore.Text = "2";
            this.labelRestore.Click += new System.EventHandler(this.LabelRestore_Click);
            // 
            // faviconPicture
            // 
            this.faviconPicture.BackColor = System.Drawing.Color.Black;
            this.faviconPicture.Image = ((System.Drawing.Image)(resources.GetObject("faviconPicture.Image")));
            this.faviconPicture.Location = new System.Drawing.Point(6, 7);
            this.faviconPicture.Name = "faviconPicture";
            this.faviconPicture.Size = new System.Drawing.Size(20, 20);
            this.faviconPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.faviconPicture.TabIndex = 5;
            this.faviconPicture.TabStop = false;
            // 
            // labelBack
            // 
            this.labelBack.AutoSize = true;
            this.labelBack.BackColor = System.Drawing.Color.Black;
            this.labelBack.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelBack.Font = new System.Drawing.Font("Marlett", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelBack.ForeColor = System.Drawing.Color.Silver;
            this.labelBack.Location = new System.Drawing.Point(82, 6);
            this.labelBack.Name = "labelBack";
            this.labelBack.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.labelBack.Size = new System.Drawing.Size(18, 20);
            this.labelBack.TabIndex = 6;
            this.labelBack.Text = "3";
            this.labelBack.Click += new System.EventHandler(this.labelBack_Click);
            // 
            // labelReload
            // 
            this.labelReload.AutoSize = true;
            this.labelReload.BackColor = System.Drawing.Color.Black;
            this.labelReload.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelReload.Font = new System.Drawing.Font("Lucida Sans Unicode", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelReload.ForeColor = System.Drawing.Color.Silver;
            this.labelReload.Location = new System.Drawing.Point(106, 1);
            this.labelReload.Name = "labelReload";
            this.labelReload.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.labelReload.Size = new System.Drawing.Size(23, 26);
            this.labelReload.TabIndex = 7;
            this.labelReload.Text = "↻";
            this.labelReload.Click += new System.EventHandler(this.labelReload_Click);
            // 
            // labelForward
            // 
            this.labelForward.AutoSize = true;
            this.labelForward.BackColor = System.Drawing.Color.Black;
            this.labelForward.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelForward.Font = new System.Drawing.Font("Marlett", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelForward.ForeColor = System.Drawing.Color.Silver;
            this.labelForward.Location = new System.Drawing.Point(135, 7);
            this.labelForward.Name = "labelForward";
            this.labelForward.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.labelForward.Size = new System.Drawing.Size(18, 20);
            this.labelForward.TabIndex = 8;
            this.labelForward.Text = "4";
            this.labelForward.Click += new System.EventHandler(this.labelForward_Click);
            // 
            // addressBox
            // 
            this.addressBox.Location = new System.Drawing.Point(159, 7);
            this.addressBox.Name = "addressBox";
            this.addressBox.Size = new System.Drawing.Size(830, 23);
            this.addressBox.TabIndex = 9;
            this.addressBox.Text = "enter a valid URL or Google search query";
            this.addressBox.Visible = false;
            this.addressBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.addressBox_KeyPress);
            this.addressBox.Leave += new System.EventHandler(this.addressBox_Leave);
            // 
            // labelMinimize
            // 
            this.labelMinimize.AutoSize = true;
            this.labelMinimize.BackColor = System.Drawing.Color.Black;
            this.labelMinimize.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelMinimize.Dock = System.Windows.Forms.DockStyle.Right;
            this.labelMinimize.Font = new System.Drawing.Font("Marlett", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.labelMinimize.ForeColor = System.Drawing.Color.Silver;
            this.labelMinimize.Location = new System.Drawing.Point(560, 0);
            this.labelMinimize.Margin = new System.Windows.Forms.Padding(3);
            this.labelMinimize.Name = "labelMinimize";
            this.labelMinimize.Padding = new System.Windows.Forms.Padding(5, 12, 8, 5);
            this.labelMinimize.Size = new System.Drawing.Size(30, 29);
            this.labelMinimize.TabIndex = 10;
            this.labelMinimize.Text = "0";
            this.labelMinimize.Click += new System.EventHandler(this.labelMinimize_Click);
            // 
            // Tab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(33)))), ((int)(((byte)(36)))));
            this.ClientSize = new System.Drawing.Size(650, 742);
            this.Controls.Add(this.labelMinimize);
            this.Controls.Add(this.labelForward);
            this.Controls.Add(this.labelReload);
            this.Controls.Add(this.labelBack);
            this.Controls.Add(this.faviconPicture);
            this.Controls.Add(this.labelRestore);
            this.Controls.Add(this.labelCaption);
            this.Controls.Add(this.labelExit);
            this.Controls.Add(this.web);
            this.Controls.Add(this.addressBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Tab";
            this.Text = "Warp";
            this.TransparencyKey = System.Drawing.Color.SlateBlue;
            ((System.ComponentModel.ISupportInitialize)(this.web)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.faviconPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion



        private Label labelExit, labelCaption, labelRestore, labelBack, labelReload, labelForward;
        private Microsoft.Web.WebView2.WinForms.WebView2 web;
        private PictureBox faviconPicture;
        private TextBox addressBox;
        private Label labelMinimize;
    }
}
