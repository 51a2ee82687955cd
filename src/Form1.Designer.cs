namespace ReprogramFlash_CS
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.ComboBox_comport = new System.Windows.Forms.ComboBox();
            this.ButtonProgram = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.ComboBox_target = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ButtonLoad = new System.Windows.Forms.Button();
            this.textBox_fileselected = new System.Windows.Forms.TextBox();
            this.openBinaryFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.textBox_programend = new System.Windows.Forms.TextBox();
            this.textBox_programsum = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.logbox = new System.Windows.Forms.RichTextBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.buttonDetails = new System.Windows.Forms.Button();
            this.buttonForceBoot = new System.Windows.Forms.Button();
            this.buttonExitBoot = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ComboBox_comport
            // 
            this.ComboBox_comport.FormattingEnabled = true;
            this.ComboBox_comport.Location = new System.Drawing.Point(16, 91);
            this.ComboBox_comport.Name = "ComboBox_comport";
            this.ComboBox_comport.Size = new System.Drawing.Size(121, 21);
            this.ComboBox_comport.TabIndex = 0;
            this.ComboBox_comport.SelectedIndexChanged += new System.EventHandler(this.ComboBox_comport_SelectedIndexChanged);
            // 
            // ButtonProgram
            // 
            this.ButtonProgram.Location = new System.Drawing.Point(319, 117);
            this.ButtonProgram.Name = "ButtonProgram";
            this.ButtonProgram.Size = new System.Drawing.Size(151, 23);
            this.ButtonProgram.TabIndex = 1;
            this.ButtonProgram.Text = "Program Flash";
            this.ButtonProgram.UseVisualStyleBackColor = true;
            this.ButtonProgram.Click += new System.EventHandler(this.ButtonProgram_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 72);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "COM Port";
            // 
            // ComboBox_target
            // 
            this.ComboBox_target.FormattingEnabled = true;
            this.ComboBox_target.Location = new System.Drawing.Point(114, 12);
            this.ComboBox_target.Name = "ComboBox_target";
            this.ComboBox_target.Size = new System.Drawing.Size(356, 21);
            this.ComboBox_target.TabIndex = 3;
            this.ComboBox_target.SelectedIndexChanged += new System.EventHandler(this.ComboBox_target_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 15);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Target System";
            // 
            // ButtonLoad
            // 
            this.ButtonLoad.Location = new System.Drawing.Point(15, 37);
            this.ButtonLoad.Name = "ButtonLoad";
            this.ButtonLoad.Size = new System.Drawing.Size(93, 23);
            this.ButtonLoad.TabIndex = 5;
            this.ButtonLoad.Text = "Load Binary File";
            this.ButtonLoad.UseVisualStyleBackColor = true;
            this.ButtonLoad.Click += new System.EventHandler(this.ButtonLoad_Click);
            // 
            // textBox_fileselected
            // 
            this.textBox_fileselected.Location = new System.Drawing.Point(114, 39);
            this.textBox_fileselected.Name = "textBox_fileselected";
            this.textBox_fileselected.ReadOnly = true;
            this.textBox_fileselected.Size = new System.Drawing.Size(356, 20);
            this.textBox_fileselected.TabIndex = 6;
            // 
            // openBinaryFileDialog
            // 
            this.openBinaryFileDialog.DefaultExt = "rom";
            this.openBinaryFileDialog.FileName = "*.rom";
            this.openBinaryFileDialog.Filter = "ROM Files (*.rom)|*.rom|All Files(*.*)|*.*";
            this.openBinaryFileDialog.Title = "Open Binary Source File";
            // 
            // textBox_programend
            // 
            this.textBox_programend.Location = new System.Drawing.Point(319, 65);
            this.textBox_programend.Name = "textBox_programend";
            this.textBox_programend.ReadOnly = true;
            this.textBox_programend.Size = new System.Drawing.Size(151, 20);
            this.textBox_programend.TabIndex = 7;
            // 
            // textBox_programsum
            // 
            this.textBox_programsum.Location = new System.Drawing.Point(319, 91);
            this.textBox_programsum.Name = "textBox_programsum";
            this.textBox_programsum.ReadOnly = true;
            this.textBox_programsum.Size = new System.Drawing.Size(151, 20);
            this.textBox_programsum.TabIndex = 8;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(201, 68);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(112, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Program End Location";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(213, 94);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(99, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Program Checksum";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // logbox
            // 
            this.logbox.Location = new System.Drawing.Point(16, 175);
            this.logbox.Name = "logbox";
            this.logbox.Size = new System.Drawing.Size(454, 293);
            this.logbox.TabIndex = 11;
            this.logbox.Text = "";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(16, 117);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(273, 23);
            this.progressBar.TabIndex = 12;
            // 
            // buttonDetails
            // 
            this.buttonDetails.Location = new System.Drawing.Point(295, 117);
            this.buttonDetails.Name = "buttonDetails";
            this.buttonDetails.Size = new System.Drawing.Size(18, 23);
            this.buttonDetails.TabIndex = 13;
            this.buttonDetails.Text = "i";
            this.buttonDetails.UseVisualStyleBackColor = true;
            this.buttonDetails.Click += new System.EventHandler(this.buttonDetails_Click);
            // 
            // buttonForceBoot
            // 
            this.buttonForceBoot.Location = new System.Drawing.Point(16, 149);
            this.buttonForceBoot.Name = "buttonForceBoot";
            this.buttonForceBoot.Size = new System.Drawing.Size(121, 23);
            this.buttonForceBoot.TabIndex = 14;
            this.buttonForceBoot.Text = "Force Boot Mode";
            this.buttonForceBoot.UseVisualStyleBackColor = true;
            this.buttonForceBoot.Click += new System.EventHandler(this.buttonForceBoot_Click);
            // 
            // buttonExitBoot
            // 
            this.buttonExitBoot.Location = new System.Drawing.Point(138, 149);
            this.buttonExitBoot.Name = "buttonExitBoot";
            this.buttonExitBoot.Size = new System.Drawing.Size(123, 23);
            this.buttonExitBoot.TabIndex = 15;
            this.buttonExitBoot.Text = "Exit Boot Mode";
            this.buttonExitBoot.UseVisualStyleBackColor = true;
            this.buttonExitBoot.Click += new System.EventHandler(this.buttonExitBoot_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(482, 146);
            this.Controls.Add(this.buttonExitBoot);
            this.Controls.Add(this.buttonForceBoot);
            this.Controls.Add(this.buttonDetails);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.logbox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBox_programsum);
            this.Controls.Add(this.textBox_programend);
            this.Controls.Add(this.textBox_fileselected);
            this.Controls.Add(this.ButtonLoad);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ComboBox_target);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ButtonProgram);
            this.Controls.Add(this.ComboBox_comport);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "Reprogram Flash C# Edition Version 4";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox ComboBox_comport;
        private System.Windows.Forms.Button ButtonProgram;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox ComboBox_target;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button ButtonLoad;
        private System.Windows.Forms.TextBox textBox_fileselected;
        private System.Windows.Forms.OpenFileDialog openBinaryFileDialog;
        private System.Windows.Forms.TextBox textBox_programend;
        private System.Windows.Forms.TextBox textBox_programsum;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.RichTextBox logbox;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button buttonDetails;
        private System.Windows.Forms.Button buttonForceBoot;
        private System.Windows.Forms.Button buttonExitBoot;

    }
}
