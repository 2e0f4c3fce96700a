/*
 * Shows a modal dialog for picking which plates to output and an output folder. The caller adds
 * names with AddPlateName before showing the form. Load then restores the saved folder and builds
 * one pre-checked row per name. OK gathers the checked names into OutNameList, checks that at
 * least one is chosen and that the folder exists, saves the folder, and only then lets the dialog
 * close with OK. Afterwards the caller reads the results through the GetOut* methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace PlateSepaOutCS
{
    public class MainForm : Form
    {
        private DataGridView dataGridViewPlate;
        private Label labelOutFolder;
        private TextBox textBoxOutFolder;
        private Button buttonOutFolderRef;
        private Button buttonOK;
        private Button buttonCancel;
        private DataGridViewCheckBoxColumn ColOutput;
        private DataGridViewTextBoxColumn ColPlateName;
        private PictureBox pictureBoxLogo;
        private MenuStrip menuStripPlateForm;
        private ToolStripMenuItem menuGroupSelect;
        private ToolStripMenuItem menuItemSelectAll;
        private ToolStripMenuItem menuItemDeselectAll;
        private FolderBrowserDialog outFolderBrowserDialog;
        /// <summary>
        /// Rows are built from this list only in Load, so names added after the form is shown never
        /// appear in the grid.
        /// </summary>
        private List<string> PlateNameList = new List<string>();
        /// <summary>
        /// Rebuilt on every OK press. It only holds the final choice after the dialog returns OK.
        /// </summary>
        private List<string> OutNameList = new List<string>();
        private IContainer components = null;

        public MainForm()
        {
            this.InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // When Read returns null, the text box keeps its empty designer value and the user
            // must supply a folder.
            MainFormSetting setting = MainFormSetting.Read();
            if (setting != null)
            {
                // 出力フォルダー
                this.textBoxOutFolder.Text = setting.OutFolder;
            }

            // テーブルの配置が見づらいので、手動で設定
            this.dataGridViewPlate.Rows.Clear();
            foreach (string szPlate in PlateNameList)
            {
                // Column 0 is the output checkbox and column 1 the read-only plate name. Each row
                // starts checked, so every plate is selected by default.
                int iRow = this.dataGridViewPlate.Rows.Add();
                this.dataGridViewPlate.Rows[iRow].Cells[0].Value = true;
                this.dataGridViewPlate.Rows[iRow].Cells[1].Value = szPlate;
            }
        }
        public void AddPlateName( string szPlate )
        {
            PlateNameList.Add(szPlate);
        }
        /// <summary>
        /// Hands back the live OutNameList reference rather than a copy.
        /// </summary>
        public void GetOutPlateList( out List<string> list )
        {
            list = OutNameList;
        }
        public int GetOutPlateCount()
        {
            return OutNameList.Count;
        }
        /// <summary>
        /// An index equal to or beyond the count yields null instead of an element.
        /// </summary>
        public string GetOutPlateName( int nPos )
        {
            string szName = null;
            if (nPos < OutNameList.Count)
            {
                szName = OutNameList[nPos];
            }
            return szName;
        }
        public string GetOutFolder()
        {
            return textBoxOutFolder.Text;
        }

        private void buttonOutFolderRef_Click(object sender, EventArgs e)
        {
            // 現在の出力フォルダーを初期位置にする
            this.outFolderBrowserDialog.SelectedPath = this.textBoxOutFolder.Text;

            // フォルダー選択を表示
            if (this.outFolderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                // 取得した選択フォルダーを入力ボックスに設定
                this.textBoxOutFolder.Text = this.outFolderBrowserDialog.SelectedPath;
            }
        }

        private void buttonOK_Click( object sender, EventArgs e )
        {
            // The designer gives buttonOK DialogResult.OK, which would close the form on click.
            // Resetting to None keeps the dialog open when a check below returns early.
            this.DialogResult = DialogResult.None;

            // どのプレートのファイルを出力するか
            OutNameList.Clear();
            foreach ( DataGridViewRow row in this.dataGridViewPlate.Rows )
            {
                // The cast holds because every row received a bool in Load or from the select
                // menus. AllowUserToAddRows is false, so there is no blank new-row whose null
                // value would fail here.
                if ((bool)row.Cells[0].Value)
                {
                    OutNameList.Add((string)row.Cells[1].Value);
                }
            }
            // Checks run in order: selection, empty folder, then folder existence. Each failure
            // moves focus to the control to correct.
            if (OutNameList.Count == 0)
            {
                UIUtils.ShowMsg(this, "［使用版］を指定して下さい。", MessageBoxIcon.Warning);
                this.dataGridViewPlate.Focus();
                return;
            }
            // 出力フォルダー
            if (this.textBoxOutFolder.Text.Length == 0)
            {
                UIUtils.ShowMsg(this, "［出力フォルダー］を入力して下さい。", MessageBoxIcon.Warning);
                this.textBoxOutFolder.Focus();
                return;
            }
            if (!Directory.Exists(this.textBoxOutFolder.Text))
            {
                UIUtils.ShowMsg(this, "［出力フォルダー］が見つかりません。", MessageBoxIcon.Warning);
                this.textBoxOutFolder.Focus();
                return;
            }

            // 入力値の保存
            MainFormSetting setting = MainFormSetting.Read();
            // If the settings can't be read, nothing is saved, but the dialog still closes with
            // OK.
            if (setting != null)
            {
                setting.OutFolder = this.textBoxOutFolder.Text;
                setting.Write();
            }
            this.DialogResult = DialogResult.OK;
        }

        private void textBoxOutFolder_DragEnter( object sender, DragEventArgs e )
        {
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if ( e.Data.GetDataPresent(DataFormats.FileDrop) )
            {
                // Only the first dropped path is examined. The loop breaks after it.
                foreach ( var f in files )
                {
                    if( !Directory.Exists(f) )
                    {
                        // Returning here leaves Effect at its default, so the cursor shows the
                        // drop as refused.
                        return;
                    }
                    break;
                }
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void textBoxOutFolder_DragDrop( object sender, DragEventArgs e )
        {
            var files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            // DragDrop follows only an accepted DragEnter, so files came from a FileDrop. Only the
            // first path is used.
            if ( files.Length <= 0 )
            {
                return;
            }
            TextBox tb = sender as TextBox;
            if ( tb == null )
            {
                return;
            }

            // パスをTextBoxに入れる
            tb.Text = "";
            tb.Text = files[0];
        }

        private void menuItemSelectAll_Click(object sender, EventArgs e)
        {
            // EndEdit commits a checkbox the user is still editing, so the loop's values aren't
            // overwritten by it. RefreshEdit then redraws the current cell.
            dataGridViewPlate.EndEdit();
            foreach (DataGridViewRow row in dataGridViewPlate.Rows)
            {
                row.Cells[0].Value = true;
            }
            dataGridViewPlate.RefreshEdit();
        }

        private void menuItemDeselectAll_Click(object sender, EventArgs e)
        {
            dataGridViewPlate.EndEdit();
            foreach (DataGridViewRow row in dataGridViewPlate.Rows)
            {
                row.Cells[0].Value = false;
            }
            dataGridViewPlate.RefreshEdit();
        }

        private void pictureBoxLogo_Click(object sender, EventArgs e)
        {
            // Opens the fixed web address with the system's default handler.
            Process.Start("https://www.vendor.example");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ColPlateName is read-only, leaving the checkbox column as the only editable cell.
        /// AcceptButton and CancelButton map Enter and Esc to OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.dataGridViewPlate = new System.Windows.Forms.DataGridView();
            this.ColOutput = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColPlateName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.labelOutFolder = new System.Windows.Forms.Label();
            this.textBoxOutFolder = new System.Windows.Forms.TextBox();
            this.buttonOutFolderRef = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
            this.menuStripPlateForm = new System.Windows.Forms.MenuStrip();
            this.menuGroupSelect = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSelectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDeselectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.outFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPlate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
            this.menuStripPlateForm.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridViewPlate
            // 
            this.dataGridViewPlate.AllowUserToAddRows = false;
            this.dataGridViewPlate.AllowUserToDeleteRows = false;
            this.dataGridViewPlate.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewPlate.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColOutput,
            this.ColPlateName});
            this.dataGridViewPlate.Location = new System.Drawing.Point(12, 27);
            this.dataGridViewPlate.Name = "dataGridViewPlate";
            this.dataGridViewPlate.RowHeadersVisible = false;
            this.dataGridViewPlate.RowTemplate.Height = 21;
            this.dataGridViewPlate.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewPlate.Size = new System.Drawing.Size(460, 150);
            this.dataGridViewPlate.TabIndex = 0;
            // 
            // ColOutput
            // 
            this.ColOutput.Frozen = true;
            this.ColOutput.HeaderText = "";
            this.ColOutput.Name = "ColOutput";
            this.ColOutput.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColOutput.Width = 20;
            // 
            // ColPlateName
            // 
            this.ColPlateName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColPlateName.HeaderText = "使用版";
            this.ColPlateName.Name = "ColPlateName";
            this.ColPlateName.ReadOnly = true;
            this.ColPlateName.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // labelOutFolder
            // 
            this.labelOutFolder.AutoSize = true;
            this.labelOutFolder.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labelOutFolder.Location = new System.Drawing.Point(12, 188);
            this.labelOutFolder.Name = "labelOutFolder";
            this.labelOutFolder.Size = new System.Drawing.Size(80, 12);
            this.labelOutFolder.TabIndex = 1;
            this.labelOutFolder.Text = "出力フォルダー：";
            // 
            // textBoxOutFolder
            // 
            this.textBoxOutFolder.AllowDrop = true;
            this.textBoxOutFolder.Location = new System.Drawing.Point(98, 185);
            this.textBoxOutFolder.Name = "textBoxOutFolder";
            this.textBoxOutFolder.Size = new System.Drawing.Size(293, 19);
            this.textBoxOutFolder.TabIndex = 2;
            this.textBoxOutFolder.DragDrop += new System.Windows.Forms.DragEventHandler(this.textBoxOutFolder_DragDrop);
            this.textBoxOutFolder.DragEnter += new System.Windows.Forms.DragEventHandler(this.textBoxOutFolder_DragEnter);
            // 
            // buttonOutFolderRef
            // 
            this.buttonOutFolderRef.Location = new System.Drawing.Point(397, 183);
            this.buttonOutFolderRef.Name = "buttonOutFolderRef";
            this.buttonOutFolderRef.Size = new System.Drawing.Size(75, 23);
            this.buttonOutFolderRef.TabIndex = 3;
            this.buttonOutFolderRef.Text = "参照...";
            this.buttonOutFolderRef.UseVisualStyleBackColor = true;
            this.buttonOutFolderRef.Click += new System.EventHandler(this.buttonOutFolderRef_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(316, 212);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(397, 212);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "キャンセル";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // pictureBoxLogo
            // 
            this.pictureBoxLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxLogo.Image")));
            this.pictureBoxLogo.Location = new System.Drawing.Point(14, 212);
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.Size = new System.Drawing.Size(100, 23);
            this.pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxLogo.TabIndex = 10;
            this.pictureBoxLogo.TabStop = false;
            this.pictureBoxLogo.Click += new System.EventHandler(this.pictureBoxLogo_Click);
            // 
            // menuStripPlateForm
            // 
            this.menuStripPlateForm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuGroupSelect});
            this.menuStripPlateForm.Location = new System.Drawing.Point(0, 0);
            this.menuStripPlateForm.Name = "menuStripPlateForm";
            this.menuStripPlateForm.Size = new System.Drawing.Size(484, 24);
            this.menuStripPlateForm.TabIndex = 11;
            this.menuStripPlateForm.Text = "menuStrip1";
            // 
            // menuGroupSelect
            // 
            this.menuGroupSelect.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemSelectAll,
            this.menuItemDeselectAll});
            this.menuGroupSelect.Name = "menuGroupSelect";
            this.menuGroupSelect.Size = new System.Drawing.Size(57, 20);
            this.menuGroupSelect.Text = "選択(&S)";
            // 
            // menuItemSelectAll
            // 
            this.menuItemSelectAll.Name = "menuItemSelectAll";
            this.menuItemSelectAll.Size = new System.Drawing.Size(167, 22);
            this.menuItemSelectAll.Text = "すべて選択(&A)";
            this.menuItemSelectAll.Click += new System.EventHandler(this.menuItemSelectAll_Click);
            // 
            // menuItemDeselectAll
            // 
            this.menuItemDeselectAll.Name = "menuItemDeselectAll";
            this.menuItemDeselectAll.Size = new System.Drawing.Size(167, 22);
            this.menuItemDeselectAll.Text = "すべて選択解除(&D)";
            this.menuItemDeselectAll.Click += new System.EventHandler(this.menuItemDeselectAll_Click);
            // 
            // outFolderBrowserDialog
            // 
            this.outFolderBrowserDialog.Description = "出力フォルダーを選択してください";
            // 
            // MainForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(484, 247);
            this.Controls.Add(this.menuStripPlateForm);
            this.Controls.Add(this.pictureBoxLogo);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonOutFolderRef);
            this.Controls.Add(this.textBoxOutFolder);
            this.Controls.Add(this.labelOutFolder);
            this.Controls.Add(this.dataGridViewPlate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "pSepaOut";
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPlate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
            this.menuStripPlateForm.ResumeLayout(false);
            this.menuStripPlateForm.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
