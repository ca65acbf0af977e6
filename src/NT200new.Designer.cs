namespace ELNOVO
{
    partial class NT200new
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
            this.textBoxFile = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.groupBoxModel = new System.Windows.Forms.GroupBox();
            this.radioButtonNT200 = new System.Windows.Forms.RadioButton();
            this.radioButtonNT300 = new System.Windows.Forms.RadioButton();
            this.groupBoxKind = new System.Windows.Forms.GroupBox();
            this.radioButtonDTC = new System.Windows.Forms.RadioButton();
            this.radioButtonProgram = new System.Windows.Forms.RadioButton();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelResult = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.groupBoxModel.SuspendLayout();
            this.groupBoxKind.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxFile
            // 
            this.textBoxFile.Location = new System.Drawing.Point(12, 14);
            this.textBoxFile.Name = "textBoxFile";
            this.textBoxFile.ReadOnly = true;
            this.textBoxFile.Size = new System.Drawing.Size(330, 20);
            this.textBoxFile.TabIndex = 0;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(350, 12);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(90, 23);
            this.buttonBrowse.TabIndex = 1;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // groupBoxModel
            // 
            this.groupBoxModel.Controls.Add(this.radioButtonNT200);
            this.groupBoxModel.Controls.Add(this.radioButtonNT300);
            this.groupBoxModel.Location = new System.Drawing.Point(12, 44);
            this.groupBoxModel.Name = "groupBoxModel";
            this.groupBoxModel.Size = new System.Drawing.Size(210, 50);
            this.groupBoxModel.TabIndex = 2;
            this.groupBoxModel.TabStop = false;
            this.groupBoxModel.Text = "Model";
            // 
            // radioButtonNT200
            // 
            this.radioButtonNT200.AutoSize = true;
            this.radioButtonNT200.Checked = true;
            this.radioButtonNT200.Location = new System.Drawing.Point(10, 20);
            this.radioButtonNT200.Name = "radioButtonNT200";
            this.radioButtonNT200.Size = new System.Drawing.Size(60, 17);
            this.radioButtonNT200.TabIndex = 0;
            this.radioButtonNT200.TabStop = true;
            this.radioButtonNT200.Text = "NT200";
            this.radioButtonNT200.UseVisualStyleBackColor = true;
            // 
            // radioButtonNT300
            // 
            this.radioButtonNT300.AutoSize = true;
            this.radioButtonNT300.Location = new System.Drawing.Point(110, 20);
            this.radioButtonNT300.Name = "radioButtonNT300";
            this.radioButtonNT300.Size = new System.Drawing.Size(60, 17);
            this.radioButtonNT300.TabIndex = 1;
            this.radioButtonNT300.Text = "NT300";
            this.radioButtonNT300.UseVisualStyleBackColor = true;
            // 
            // groupBoxKind
            // 
            this.groupBoxKind.Controls.Add(this.radioButtonDTC);
            this.groupBoxKind.Controls.Add(this.radioButtonProgram);
            this.groupBoxKind.Location = new System.Drawing.Point(230, 44);
            this.groupBoxKind.Name = "groupBoxKind";
            this.groupBoxKind.Size = new System.Drawing.Size(210, 50);
            this.groupBoxKind.TabIndex = 3;
            this.groupBoxKind.TabStop = false;
            this.groupBoxKind.Text = "File";
            // 
            // radioButtonDTC
            // 
            this.radioButtonDTC.AutoSize = true;
            this.radioButtonDTC.Checked = true;
            this.radioButtonDTC.Location = new System.Drawing.Point(10, 20);
            this.radioButtonDTC.Name = "radioButtonDTC";
            this.radioButtonDTC.Size = new System.Drawing.Size(90, 17);
            this.radioButtonDTC.TabIndex = 0;
            this.radioButtonDTC.TabStop = true;
            this.radioButtonDTC.Text = "Trouble codes";
            this.radioButtonDTC.UseVisualStyleBackColor = true;
            // 
            // radioButtonProgram
            // 
            this.radioButtonProgram.AutoSize = true;
            this.radioButtonProgram.Location = new System.Drawing.Point(110, 20);
            this.radioButtonProgram.Name = "radioButtonProgram";
            this.radioButtonProgram.Size = new System.Drawing.Size(70, 17);
            this.radioButtonProgram.TabIndex = 1;
            this.radioButtonProgram.Text = "Program";
            this.radioButtonProgram.UseVisualStyleBackColor = true;
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Location = new System.Drawing.Point(12, 104);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(428, 30);
            this.buttonUpdate.TabIndex = 4;
            this.buttonUpdate.Text = "Update";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 144);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(428, 23);
            this.progressBar1.TabIndex = 5;
            // 
            // labelResult
            // 
            this.labelResult.AutoSize = true;
            this.labelResult.Location = new System.Drawing.Point(12, 178);
            this.labelResult.Name = "labelResult";
            this.labelResult.Size = new System.Drawing.Size(0, 13);
            this.labelResult.TabIndex = 6;
            // 
            // timer1
            // 
            this.timer1.Interval = 200;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // NT200new
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(452, 204);
            this.Controls.Add(this.textBoxFile);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.groupBoxModel);
            this.Controls.Add(this.groupBoxKind);
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.labelResult);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "NT200new";
            this.Text = "ELNOVO update";
            this.groupBoxModel.ResumeLayout(false);
            this.groupBoxModel.PerformLayout();
            this.groupBoxKind.ResumeLayout(false);
            this.groupBoxKind.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBoxFile;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.GroupBox groupBoxModel;
        private System.Windows.Forms.RadioButton radioButtonNT200;
        private System.Windows.Forms.RadioButton radioButtonNT300;
        private System.Windows.Forms.GroupBox groupBoxKind;
        private System.Windows.Forms.RadioButton radioButtonDTC;
        private System.Windows.Forms.RadioButton radioButtonProgram;
        private System.Windows.Forms.Button buttonUpdate;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label labelResult;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
    }
}
