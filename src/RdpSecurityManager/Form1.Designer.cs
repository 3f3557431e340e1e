namespace RdpSecurityManager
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
            this.labelWhitelist = new System.Windows.Forms.Label();
            this.dataGridViewWhitelist = new System.Windows.Forms.DataGridView();
            this.labelBlacklist = new System.Windows.Forms.Label();
            this.dataGridViewBlacklist = new System.Windows.Forms.DataGridView();
            this.labelAttacks = new System.Windows.Forms.Label();
            this.dataGridViewAttacks = new System.Windows.Forms.DataGridView();
            this.buttonSave = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewWhitelist)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewBlacklist)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewAttacks)).BeginInit();
            this.SuspendLayout();
            // 
            // labelWhitelist
            // 
            this.labelWhitelist.AutoSize = true;
            this.labelWhitelist.Location = new System.Drawing.Point(12, 9);
            this.labelWhitelist.Name = "labelWhitelist";
            this.labelWhitelist.Text = "Whitelist";
            // 
            // dataGridViewWhitelist
            // 
            this.dataGridViewWhitelist.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewWhitelist.Location = new System.Drawing.Point(12, 28);
            this.dataGridViewWhitelist.Name = "dataGridViewWhitelist";
            this.dataGridViewWhitelist.Size = new System.Drawing.Size(240, 300);
            this.dataGridViewWhitelist.TabIndex = 0;
            // 
            // labelBlacklist
            // 
            this.labelBlacklist.AutoSize = true;
            this.labelBlacklist.Location = new System.Drawing.Point(264, 9);
            this.labelBlacklist.Name = "labelBlacklist";
            this.labelBlacklist.Text = "Blacklist";
            // 
            // dataGridViewBlacklist
            // 
            this.dataGridViewBlacklist.AllowUserToAddRows = false;
            this.dataGridViewBlacklist.AllowUserToDeleteRows = false;
            this.dataGridViewBlacklist.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewBlacklist.Location = new System.Drawing.Point(264, 28);
            this.dataGridViewBlacklist.Name = "dataGridViewBlacklist";
            this.dataGridViewBlacklist.ReadOnly = true;
            this.dataGridViewBlacklist.Size = new System.Drawing.Size(240, 300);
            this.dataGridViewBlacklist.TabIndex = 1;
            // 
            // labelAttacks
            // 
            this.labelAttacks.AutoSize = true;
            this.labelAttacks.Location = new System.Drawing.Point(516, 9);
            this.labelAttacks.Name = "labelAttacks";
            this.labelAttacks.Text = "Attacks";
            // 
            // dataGridViewAttacks
            // 
            this.dataGridViewAttacks.AllowUserToAddRows = false;
            this.dataGridViewAttacks.AllowUserToDeleteRows = false;
            this.dataGridViewAttacks.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewAttacks.Location = new System.Drawing.Point(516, 28);
            this.dataGridViewAttacks.Name = "dataGridViewAttacks";
            this.dataGridViewAttacks.ReadOnly = true;
            this.dataGridViewAttacks.Size = new System.Drawing.Size(456, 300);
            this.dataGridViewAttacks.TabIndex = 2;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(12, 340);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(100, 25);
            this.buttonSave.TabIndex = 3;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 377);
            this.Controls.Add(this.labelWhitelist);
            this.Controls.Add(this.dataGridViewWhitelist);
            this.Controls.Add(this.labelBlacklist);
            this.Controls.Add(this.dataGridViewBlacklist);
            this.Controls.Add(this.labelAttacks);
            this.Controls.Add(this.dataGridViewAttacks);
            this.Controls.Add(this.buttonSave);
            this.Name = "Form1";
            this.Text = "Rdp Security Manager";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewWhitelist)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewBlacklist)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewAttacks)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelWhitelist;
        private System.Windows.Forms.DataGridView dataGridViewWhitelist;
        private System.Windows.Forms.Label labelBlacklist;
        private System.Windows.Forms.DataGridView dataGridViewBlacklist;
        private System.Windows.Forms.Label labelAttacks;
        private System.Windows.Forms.DataGridView dataGridViewAttacks;
        private System.Windows.Forms.Button buttonSave;
    }
}
