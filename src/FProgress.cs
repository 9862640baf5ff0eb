/*
 * Runs a borderless progress window that first splits every queued file into chunks and then
 * uploads them on a BackgroundWorker thread, while a timer on the UI thread shows how far the work
 * has come. Files are queued with AddFile or AddDir before the form is first shown, because Load
 * starts the worker that walks the list. The worker and the timer share _mode, _progress and each
 * file's Progress. The worker moves _mode from 1 (cutting) to 2 (uploading), and normal completion
 * sets it to -1, which makes the timer show a final message and close the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace WinApp
{
    public class FProgress : Form
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Timer timer1;

        /// <summary>
        /// Queues one file from a chosen folder. mainDirName is the chosen folder's own name, and
        /// subDirName is the file's folder relative to it, empty for files directly inside.
        /// </summary>
        public void AddDir(string mainDirName, string subDirName, string path)
        {
            FileUpload model = new FileUpload(path);
            model.MainDirName = mainDirName;
            // The relative folder is flattened into one name so each file's temp folder sits
            // directly under RootPath, e.g. "\a\b" (or "/a/b" under Mono) becomes "a☆b☆". The
            // trailing ☆ lets it be prefixed to the file name.
            model.SubDirName = subDirName.Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar.ToString(), "☆");
            if (model.SubDirName!= "") model.SubDirName += "☆";

            _list.Add(model);
        }

        /// <summary>
        /// Queues one file with no folder names, so its temp folder and list file sit directly
        /// under RootPath and no dir line is written.
        /// </summary>
        public void AddFile(string path)
        {
            FileUpload model = new FileUpload(path);

            _list.Add(model);
        }

        /// <summary>
        /// 切割檔案
        /// </summary>
        public void CutFile()
        {
            _progress = 0;

            for (int i = 0; i < _list.Count; i++)
            {
                _list[i].CutFile();

                // Counts only the files finished before this one, so with 4 files the value runs
                // 0, 25, 50 and 75, and reaches 100 only after the loop.
                _progress = i * 100 / _list.Count;
            }

            _progress = 100;
        }

        /// <summary>
        /// 上傳檔案
        /// </summary>
        public void Upload()
        {
            for (int i = 0; i < _list.Count; i++)
            {
                // Each file is uploaded and its temp data removed before the next one starts, so
                // an exception from either call ends the whole run.
                _list[i].Upload();
                _list[i].ClearFile();
            }
        }

        /// <summary>
        /// 取得總進度數值
        /// </summary>
        public int Progress()
        {
            int cutFileCount = 0;
            for (int i = 0; i < _list.Count; i++)
            {
                cutFileCount += _list[i].CutFileCount;
            }

            // Weights each file's percent by its chunk count. For example, file A with 10 chunks
            // at 50% and file B with 30 chunks at 0% give (500 + 0) / 40 = 12.
            int progress = 0;
            for (int i = 0; i < _list.Count; i++)
            {
                progress += _list[i].Progress * _list[i].CutFileCount;
            }

            // With no chunks at all, as when every queued file is empty, the division below would
            // fail, so 0 is returned.
            if (cutFileCount == 0) return 0;

            return progress / cutFileCount;
        }

        /// <summary>
        /// Phase read by timer1_Tick: 0 before the worker starts, 1 while cutting, 2 while
        /// uploading and -1 when finished.
        /// </summary>
        private int _mode = 0;
        /// <summary>
        /// Percent of files cut so far. The worker thread writes it and the timer only displays it.
        /// </summary>
        private int _progress = 0;
        private List<FileUpload> _list = new List<FileUpload>();
        private System.ComponentModel.IContainer components = null;

        public FProgress()
        {
            InitializeComponent();
        }

        private void FProgress_Load(object sender, EventArgs e)
        {
            backgroundWorker1.RunWorkerAsync();
            
            timer1.Enabled = true;
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                _mode = 1;
                CutFile();

                _mode = 2;
                Upload();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetBaseException().Message, "錯誤訊息",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                // The worker thread may not close the form itself.
                Invoke(new MethodInvoker(Close));
            }
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Tells the timer to show the closing message, unless the worker failed.
            if (e.Error != null)
                Close();
            else
                _mode = -1;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (_mode > 0)
            {
                if (_mode == 1)
                {
                    // A single file gives no steps between 0 and 100 in CutFile, so a busy text is
                    // shown instead of a percent.
                    if (_list.Count == 1)
                        label1.Text = "檔案處理中.....";
                    else
                        label1.Text = "檔案處理：" + _progress + "%";

                }
                else if (_mode == 2)
                    label1.Text = "檔案上傳：" + Progress() + "%"; 

                this.Text = label1.Text;
                this.Refresh();
            }
            else if (_mode == -1)
            {
                label1.Text = "檔案上傳：100%";
                this.Refresh();

                // The timer is stopped before the modal box because ticks still arrive while the
                // box is open, and each one would open another box.
                timer1.Enabled = false;

                // The product name for the title comes from the version info of the running
                // executable.
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string title = "謝謝使用" + info.ProductName;
                string memo = "資料上傳完成，\r\n請您聯絡「冠文影印」，為您做後續的服務，\r\n感謝您。\r\n" +
                    "                \r\n公司電話：02-0000-0000\r\n行動電話：0900-000000\r\n電子郵件：service@printshop.example\r\n" +
                    "                ";

                if (MessageBox.Show(memo, title) == DialogResult.OK)
                {
                    // Closing this form also closes the hosting form through the FormClosed
                    // handler set in UUploadUI.
                    Close();
                }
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FProgress));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Image = global::WinApp.Properties.Resources.printing;
            this.pictureBox1.Location = new System.Drawing.Point(3, 2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(242, 98);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Font = new System.Drawing.Font("微軟正黑體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label1.Location = new System.Drawing.Point(74, 76);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(27, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "0%";
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // timer1
            // 
            this.timer1.Interval = 1;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // FProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Red;
            this.ClientSize = new System.Drawing.Size(248, 102);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FProgress";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "0%";
            this.TransparencyKey = System.Drawing.Color.Red;
            this.Load += new System.EventHandler(this.FProgress_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
