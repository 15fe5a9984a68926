namespace USB_to_BR_system_tray_app
{
    partial class Forms_View_Devices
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Forms_View_Devices));
            this.master_button = new System.Windows.Forms.Button();
            this.send_to_system_tray = new System.Windows.Forms.Button();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.tray_menu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.set_to_master = new System.Windows.Forms.ToolStripMenuItem();
            this.set_to_slave = new System.Windows.Forms.ToolStripMenuItem();
            this.application_quit = new System.Windows.Forms.ToolStripMenuItem();
            this.slave_button = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.help = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tray_menu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // master_button
            // 
            this.master_button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.master_button.Location = new System.Drawing.Point(62, 107);
            this.master_button.Name = "master_button";
            this.master_button.Size = new System.Drawing.Size(167, 59);
            this.master_button.TabIndex = 1;
            this.master_button.Text = "Master";
            this.toolTip1.SetToolTip(this.master_button, "Used to configure the device to work as a Master");
            this.master_button.UseVisualStyleBackColor = true;
            this.master_button.Click += new System.EventHandler(this.master_button_Click);
            // 
            // send_to_system_tray
            // 
            this.send_to_system_tray.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.send_to_system_tray.Location = new System.Drawing.Point(184, 323);
            this.send_to_system_tray.Name = "send_to_system_tray";
            this.send_to_system_tray.Size = new System.Drawing.Size(117, 25);
            this.send_to_system_tray.TabIndex = 2;
            this.send_to_system_tray.Text = "Send to System Tray";
            this.send_to_system_tray.UseVisualStyleBackColor = true;
            this.send_to_system_tray.Click += new System.EventHandler(this.Hide_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.tray_menu;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
            // 
            // tray_menu
            // 
            this.tray_menu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.tray_menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.set_to_master,
            this.set_to_slave,
            this.application_quit});
            this.tray_menu.Name = "tray_menu";
            this.tray_menu.Size = new System.Drawing.Size(171, 82);
            // 
            // set_to_master
            // 
            this.set_to_master.Image = global::USB_to_BR_system_tray_app.Properties.Resources.ANDiPro;
            this.set_to_master.Name = "set_to_master";
            this.set_to_master.Size = new System.Drawing.Size(170, 26);
            this.set_to_master.Text = "Set to Master";
            this.set_to_master.Click += new System.EventHandler(this.set_to_master_Click);
            // 
            // set_to_slave
            // 
            this.set_to_slave.Image = global::USB_to_BR_system_tray_app.Properties.Resources.ANDiPro;
            this.set_to_slave.Name = "set_to_slave";
            this.set_to_slave.Size = new System.Drawing.Size(170, 26);
            this.set_to_slave.Text = "Set to Slave";
            this.set_to_slave.Click += new System.EventHandler(this.set_to_slave_Click);
            // 
            // application_quit
            // 
            this.application_quit.Image = global::USB_to_BR_system_tray_app.Properties.Resources.quit;
            this.application_quit.Name = "application_quit";
            this.application_quit.Size = new System.Drawing.Size(170, 26);
            this.application_quit.Text = "Quit";
            this.application_quit.Click += new System.EventHandler(this.quit_on_Click);
            // 
            // slave_button
            // 
            this.slave_button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.slave_button.Location = new System.Drawing.Point(62, 187);
            this.slave_button.Name = "slave_button";
            this.slave_button.Size = new System.Drawing.Size(167, 59);
            this.slave_button.TabIndex = 5;
            this.slave_button.Text = "Slave";
            this.toolTip1.SetToolTip(this.slave_button, "Used to configure the device to work as a Slave");
            this.slave_button.UseVisualStyleBackColor = true;
            this.slave_button.Click += new System.EventHandler(this.slave_button_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.Popup += new System.Windows.Forms.PopupEventHandler(this.toolTip1_Popup);
            // 
            // help
            // 
            this.help.Image = global::USB_to_BR_system_tray_app.Properties.Resources.help;
            this.help.Location = new System.Drawing.Point(12, 323);
            this.help.Name = "help";
            this.help.Size = new System.Drawing.Size(75, 22);
            this.help.TabIndex = 6;
            this.help.UseVisualStyleBackColor = true;
            this.help.Click += new System.EventHandler(this.help_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::USB_to_BR_system_tray_app.Properties.Resources.logo;
            this.pictureBox1.Location = new System.Drawing.Point(-5, -1);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(316, 93);
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            // 
            // Forms_View_Devices
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(33F, 65F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(312, 345);
            this.Controls.Add(this.help);
            this.Controls.Add(this.slave_button);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.send_to_system_tray);
            this.Controls.Add(this.master_button);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 34F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(13, 12, 13, 12);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(330, 392);
            this.Name = "Forms_View_Devices";
            this.Text = "USB to BR converter";
            this.Load += new System.EventHandler(this.Forms_View_Devices_Load);
            this.tray_menu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button master_button;
        private System.Windows.Forms.Button send_to_system_tray;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button slave_button;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ContextMenuStrip tray_menu;
        private System.Windows.Forms.ToolStripMenuItem set_to_master;
        private System.Windows.Forms.ToolStripMenuItem set_to_slave;
        private System.Windows.Forms.ToolStripMenuItem application_quit;
        private System.Windows.Forms.Button help;
    }
}
