namespace IXRONO.Synch
{
	partial class SynchForm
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
			System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer treeListViewItemCollectionComparer1 = new System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SynchForm));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.treeListView1 = new System.Windows.Forms.TreeListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.btnUpdate2 = new System.Windows.Forms.Button();
			this.btnUpdate3 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.treeListView1);
			this.groupBox1.Location = new System.Drawing.Point(13, 13);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(708, 332);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "编码结构树";
			// 
			// treeListView1
			// 
			this.treeListView1.CheckBoxes = System.Windows.Forms.CheckBoxesTypes.Recursive;
			this.treeListView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1,
			this.columnHeader2,
			this.columnHeader3,
			this.columnHeader4});
			treeListViewItemCollectionComparer1.Column = 0;
			treeListViewItemCollectionComparer1.SortOrder = System.Windows.Forms.SortOrder.Ascending;
			this.treeListView1.Comparer = treeListViewItemCollectionComparer1;
			this.treeListView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeListView1.GridLines = true;
			this.treeListView1.Location = new System.Drawing.Point(3, 17);
			this.treeListView1.Name = "treeListView1";
			this.treeListView1.Size = new System.Drawing.Size(702, 312);
			this.treeListView1.SmallImageList = this.imageList1;
			this.treeListView1.TabIndex = 0;
			this.treeListView1.UseCompatibleStateImageBehavior = false;
			this.treeListView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeListView1_KeyDown);
			this.treeListView1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeListView1_KeyUp);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "结构树";
			this.columnHeader1.Width = 180;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "编号";
			this.columnHeader2.Width = 66;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "唯一编号";
			this.columnHeader3.Width = 294;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "构件编码";
			this.columnHeader4.Width = 153;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "tubiao.png");
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.progressBar);
			this.groupBox2.Location = new System.Drawing.Point(13, 352);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(627, 49);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "进度状态";
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(7, 20);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(614, 23);
			this.progressBar.TabIndex = 0;
			// 
			// btnUpdate
			// 
			this.btnUpdate.Location = new System.Drawing.Point(646, 359);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(75, 41);
			this.btnUpdate.TabIndex = 2;
			this.btnUpdate.Text = "更新";
			this.btnUpdate.UseVisualStyleBackColor = true;
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
			// 
			// btnUpdate2
			// 
			this.btnUpdate2.Location = new System.Drawing.Point(770, 312);
			this.btnUpdate2.Name = "btnUpdate2";
			this.btnUpdate2.Size = new System.Drawing.Size(75, 41);
			this.btnUpdate2.TabIndex = 3;
			this.btnUpdate2.Text = "属性";
			this.btnUpdate2.UseVisualStyleBackColor = true;
			this.btnUpdate2.Click += new System.EventHandler(this.btnUpdate2_Click);
			// 
			// btnUpdate3
			// 
			this.btnUpdate3.Location = new System.Drawing.Point(770, 265);
			this.btnUpdate3.Name = "btnUpdate3";
			this.btnUpdate3.Size = new System.Drawing.Size(75, 41);
			this.btnUpdate3.TabIndex = 4;
			this.btnUpdate3.Text = "场景树";
			this.btnUpdate3.UseVisualStyleBackColor = true;
			this.btnUpdate3.Click += new System.EventHandler(this.btnUpdate3_Click);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(770, 359);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 41);
			this.button1.TabIndex = 5;
			this.button1.Text = "导出";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// SynchForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(734, 413);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.btnUpdate3);
			this.Controls.Add(this.btnUpdate2);
			this.Controls.Add(this.btnUpdate);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SynchForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "数据同步";
			this.Load += new System.EventHandler(this.SynchForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		private System.Windows.Forms.TreeListView treeListView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Button btnUpdate2;
		private System.Windows.Forms.Button btnUpdate3;
		private System.Windows.Forms.Button button1;
	}
}
