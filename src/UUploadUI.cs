/*
 * Offers two buttons that pick either one file or a whole folder tree and queue the chosen files
 * into a single FProgress window created along with the control. After a pick, the control's
 * parent is hidden and the progress window is shown, which starts cutting and uploading. When that
 * window closes, the form holding this control is closed too.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace WinApp
{
    public class UUploadUI : UserControl
    {
        private System.Windows.Forms.Button btnDir;
        private System.Windows.Forms.Button btnFile;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;

        /// <summary>
        /// One progress window per control. Files must be queued before its first Show, because its
        /// Load event starts the work.
        /// </summary>
        private FProgress _frm = new FProgress();
        private System.ComponentModel.IContainer components = null;

        public UUploadUI()
        {
            InitializeComponent();
        }

        private void UUploadUI_Load(object sender, EventArgs e)
        {
            // The handler is attached here so that closing the progress window, whether it
            // finished or failed, also closes the hosting form.
            _frm.FormClosed += new FormClosedEventHandler(_frm_FormClosed);

        }

        private void _frm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.ParentForm.Close();
        }

        private void btnFile_Click(object sender, EventArgs e)
        {
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The parent stays hidden while the upload runs, and it is never shown again,
                // because the form that holds it closes with the progress window.
                this.Parent.Hide();

                _frm.AddFile(openFileDialog1.FileName);
 
                _frm.Show();                
            }
        }

        private void btnDir_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.ShowNewFolderButton = false;
            folderBrowserDialog1.SelectedPath = "";
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                // Includes files in every subfolder. An empty folder only warns, and one with a
                // subfolder that may not be read shows the error, and neither shows the progress
                // window.
                string[] allFiles;
                try
                {
                    allFiles = Directory.GetFiles(folderBrowserDialog1.SelectedPath, "*.*", SearchOption.AllDirectories);
                }
                catch (UnauthorizedAccessException ex)
                {
                    MessageBox.Show(ex.Message, "錯誤訊息", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                if (allFiles.Length != 0)
                {
                    this.Parent.Hide();

                    // Gives the chosen folder's own name, for example "docs" for C:\docs.
                    string mainDirName = Path.GetFileName(folderBrowserDialog1.SelectedPath);
                    for (int i=0; i < allFiles.Length; i++)
                    {
                        // Strips the chosen path from the file's folder. With C:\docs chosen,
                        // C:\docs\a\b\x.pdf leaves "\a\b", and a file directly inside leaves "".
                        string subDirName = Path.GetDirectoryName(allFiles[i]).Replace(folderBrowserDialog1.SelectedPath,"");

                        _frm.AddDir(mainDirName, subDirName, allFiles[i]);
                    }

                    _frm.Show();
                }
                else
                    MessageBox.Show("此資料夾無檔案資料" ,"提示訊息",MessageBoxButtons.OK,MessageBoxIcon.Warning);
            }
        }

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
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.btnDir = new System.Windows.Forms.Button();
            this.btnFile = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // btnDir
            // 
            this.btnDir.BackColor = System.Drawing.Color.Transparent;
            this.btnDir.BackgroundImage = global::WinApp.Properties.Resources.button;
            this.btnDir.ForeColor = System.Drawing.Color.White;
            this.btnDir.Location = new System.Drawing.Point(148, 4);
            this.btnDir.Name = "btnDir";
            this.btnDir.Size = new System.Drawing.Size(140, 27);
            this.btnDir.TabIndex = 1;
            this.btnDir.Text = "上傳資料夾";
            this.btnDir.UseVisualStyleBackColor = false;
            this.btnDir.Click += new System.EventHandler(this.btnDir_Click);
            // 
            // btnFile
            // 
            this.btnFile.BackColor = System.Drawing.Color.Transparent;
            this.btnFile.BackgroundImage = global::WinApp.Properties.Resources.button;
            this.btnFile.ForeColor = System.Drawing.Color.White;
            this.btnFile.Location = new System.Drawing.Point(4, 4);
            this.btnFile.Name = "btnFile";
            this.btnFile.Size = new System.Drawing.Size(140, 27);
            this.btnFile.TabIndex = 0;
            this.btnFile.Text = "上傳單一檔案";
            this.btnFile.UseVisualStyleBackColor = false;
            this.btnFile.Click += new System.EventHandler(this.btnFile_Click);
            // 
            // UUploadUI
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnDir);
            this.Controls.Add(this.btnFile);
            this.Font = new System.Drawing.Font("微軟正黑體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "UUploadUI";
            this.Size = new System.Drawing.Size(423, 40);
            this.Load += new System.EventHandler(this.UUploadUI_Load);
            this.ResumeLayout(false);
        }

    }
}
