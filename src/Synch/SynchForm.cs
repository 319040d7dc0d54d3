/*
 * Shows a classification code tree in a dialog and pushes it to a remote service on a
 * BackgroundWorker. On load, the recursive node list in the synch data fills the tree list view,
 * and each model row shows the Id, UniqueId and Code of its entry in the model dictionary. The
 * update button starts worker mode 3, which walks the same node tree. It creates missing scene
 * nodes under the id returned for their parent, and registers models and their property data
 * through API. IsRun is the shared stop flag and n_check/n_count drive the progress bar;
 * completion resets the flag and the buttons, and F12 in the tree writes one Id,Code line per
 * model to a timestamped CSV file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

using IXRONO.Core.Utility;
using IXRONO.Core;


namespace IXRONO.Synch
{
	public partial class SynchForm : Form
	{
		/// <summary>
		/// Read by every method: _nodeData is the root node list, and _modeldt maps a node CodeId
		/// to its model record.
		/// </summary>
		SynchData m_synchData = null;

		private List<TreeViewData> liTreeViewData = null;
		List<NodeData> lsTNodeData = null;


		



		/// <summary>
		/// Set true before a run starts and false when it completes; the save and export loops
		/// check it and stop early once it is false.
		/// </summary>
		private bool IsRun = false;
		/// <summary>
		/// n_check counts models processed in the current run and n_count is the dictionary size;
		/// progress is n_check*100/n_count, so 3 of 7 gives 42 percent by integer division.
		/// </summary>
		private int n_check = 0;
		private int n_count = 0;

		/// <summary>
		/// Target folder of the CSV that ExportCodes writes; the F12 export uses its own local path.
		/// </summary>
		public string filePath = "";

		public SynchForm(SynchData synchData)
		{
			InitializeComponent();

			m_synchData = synchData;
			// Turns off the Windows Forms check that throws when a control is touched from a
			// thread other than the one that created it.
			Control.CheckForIllegalCrossThreadCalls = false;
			// Must be on before the save loops call ReportProgress, which throws
			// InvalidOperationException otherwise.
			backgroundWorker1.WorkerReportsProgress = true;
			backgroundWorker1.WorkerSupportsCancellation = true;
			IsRun = false;
			btnUpdate.Visible = true;
			btnUpdate2.Visible = true;
			btnUpdate3.Visible = true;
			button1.Visible = false;

		}

		private void SynchForm_Load(object sender, EventArgs e)
		{

			lsTNodeData = new List<NodeData>();
			AddTreeListViewData();
		}

		//treeListView1
		private void AddTreeListViewData()
		{
			// Clearing first means a repeated call rebuilds the tree rather than appending
			// duplicate roots.
			treeListView1.Items.Clear();

			//如果有码
			if (m_synchData._scedt._nodeData.Count > 0)
			{
				
				//添加根
				foreach (NodeData nd in m_synchData._scedt._nodeData)
				{
					// Root rows carry only the name; the Id, UniqueId and Code columns are filled
					// only for model rows below the root level.
					TreeListViewItem rootItem = new TreeListViewItem("", 0);
					rootItem.Name = nd.CodeId;
					rootItem.Text = nd.Name;
					this.treeListView1.Items.Add(rootItem);
					if (nd.lsNode != null)
					{
						AddTreeNode(rootItem, nd.lsNode);
					}
				}


			}

		}

		/// <summary>
		/// Adds each node as a child row, then recurses into its lsNode children, so the view
		/// mirrors the node tree depth for depth.
		/// </summary>
		private void AddTreeNode(TreeListViewItem treeNode, List<NodeData> nodeData)
		{
			if (nodeData.Count > 0)
			{
				foreach (NodeData nd in nodeData)
				{
					TreeListViewItem tn = new TreeListViewItem("", 0);
					tn.Name = nd.CodeId;
					tn.Text = nd.Name;

					if (nd.IsModel)
					{
						// A model node missing from the dictionary still appears, but with empty
						// detail columns.
						if (m_synchData._scedt._modeldt.ContainsKey(nd.CodeId))
						{
							var v = m_synchData._scedt._modeldt[nd.CodeId];
							// Subitem order matches the column headers after the tree column: Id,
							// UniqueId, Code.
							tn.SubItems.Add(v.Id);
							tn.SubItems.Add(v.UniqueId);
							tn.SubItems.Add(v.Code);
						}
					}

					
					treeNode.Items.Add(tn);
					if (nd.lsNode != null)
					{
						AddTreeNode(tn, nd.lsNode);
					}
				}
			}

		}




		/// <summary>
		/// Handles one level of the node tree under the remote parent pId, then recurses into each
		/// node's children with the id returned for that node. Returns false when IsRun is already
		/// false; otherwise the result of the last child recursion wins.
		/// </summary>
		private bool SaveSceneData(List<NodeData> nodeData, string pId)
		{
			bool bRun = true;
			//如果结束
			if (!IsRun) bRun = false;

			if (bRun)
			{
				

				if (nodeData.Count > 0)
				{
					bool nodeExists = false;
					string modelFlag = "0";
					string iData = "";
					string codeId = "";
					JsonSceneData j_scene = null;

					foreach (NodeData nd in nodeData)
					{
						nodeExists = false;
						iData = "";
						modelFlag = "0";
						j_scene = null;

						// Looks the node up first so an existing node is reused instead of added
						// again; an empty reply or failed parse counts as missing.
						iData = API.GetSceneNode(nd.CodeId, pId);
						if (iData != "")
						{
							j_scene = JsonHelper.DeserializeJsonToObject<JsonSceneData>(iData);
							if (j_scene != null)
							{
								nodeExists = true;
							}
						}

						//添加新的节点
						if (!nodeExists)
						{
							if (nd.IsModel)
							{
								// The fourth AddSceneNode argument flags model nodes with "1" and
								// other nodes with "0".
								modelFlag = "1";
							}
							else
							{
								modelFlag = "0";
							}

							iData = API.AddSceneNode(nd.CodeId, nd.Name, pId, modelFlag);
							if (iData != "")
							{
								j_scene = JsonHelper.DeserializeJsonToObject<JsonSceneData>(iData);

								if (j_scene != null)
								{
									nodeExists = true;
								}

								System.Diagnostics.Debug.WriteLine("AddSceneNode [" + nd.CodeId + "] : " + j_scene?.JDBH);
							}
						}

						//更新属性
						if (nd.IsModel)
						{
							//添加到树节点--先创建模型 AddModel
							codeId = nd.CodeId;

							//1.生成BM码
							if (nd.CodeId.Split('-').Length > 1)
							{
								// For a CodeId like "12-3", the prefix "12" is ensured as a model
								// of its own, added with "0" for Id and UniqueId when GetModel
								// returns nothing.
								codeId = nd.CodeId.Split('-')[0];
								iData = API.GetModel(codeId);
								if (iData == "")
								{
									iData = API.AddModel("", codeId, "0", "0");
									System.Diagnostics.Debug.WriteLine("Add Model [" + codeId + "] : " + iData);
								}

							}

							ModelData m_modelData= null;
							if (m_synchData._scedt._modeldt.ContainsKey(nd.CodeId))
							{
								
								string s_modelData = "";
								m_modelData = m_synchData._scedt._modeldt[nd.CodeId];
								// Registers the model under its own Code with the Id and UniqueId
								// from the dictionary entry.
								s_modelData = API.AddModel("", m_modelData.Code, m_modelData.Id, m_modelData.UniqueId);
								System.Diagnostics.Debug.WriteLine("Add Model [" + nd.CodeId + "] : " + s_modelData);
							}
							else
							{
								Debug.Print("Get ModelData Error : " + nd.CodeId);
							}
							

							//2.更新属性
							if (m_modelData != null)
							{
								// Reads the model back to get its BH, which UpdateModelBaseInfo
								// uses as the key for the property data.
								iData = API.GetModel(m_modelData.Code); //1-10006
								//JSON解析
								if (iData != "")
								{
									JsonModelData jd = JsonHelper.DeserializeJsonToObject<JsonModelData>(iData);
									if (jd != null)
									{
										if(m_modelData.Param!=null)
										{ 
											// Every ASCII '%' in the property text is replaced
											// with the full-width '％' before sending.
											string s = API.UpdateModelBaseInfo(jd.BH, m_modelData.Param.data.Replace('%', '％'));

											System.Diagnostics.Debug.WriteLine(m_modelData.Code  + " : " + jd.BH);
										}
										else
										{
											System.Diagnostics.Debug.WriteLine(m_modelData.Code + " : 没有属性数据");
										}
									}
								}
								else
								{
									System.Diagnostics.Debug.WriteLine(m_modelData.Code + " : 没有查询到数据");
								}
							}
							

							//状态进度
							SetReportProgress();
						}


						// Children are pushed only when this node exists remotely, since their
						// parent id is this node's JDBH.
						if (nodeExists && nd.lsNode!=null)
						{
							bRun = SaveSceneData(nd.lsNode, j_scene.JDBH);
						}
					}
				}
			}
			return bRun;
		}
		/// <summary>
		/// Walks the node tree like SaveSceneData but creates no scene nodes: it only ensures code
		/// prefixes and registers model records, counting each model node toward progress.
		/// </summary>
		private bool SaveTaskData(List<NodeData> nodeData, string pId)
		{
			bool bRun = true;
			//如果结束
			if (!IsRun) bRun = false;

			if (bRun)
			{
				

				if (nodeData.Count > 0)
				{
					bool nodeExists = false;
					string iData = "";
					string iBM = "";
					string codeId = "";

					string prefixCode = "";

					JsonTaskData j_scene = null;
					foreach (NodeData nd in nodeData)
					{
						j_scene = null;
						nodeExists = false;
						iData = "";
						iBM = "";

						codeId = prefixCode = nd.CodeId;

						//1.生成BM码
						if (nd.CodeId.Split('-').Length > 1)
						{
							prefixCode = nd.CodeId.Split('-')[0];
							iData = API.GetModel(prefixCode);
							if (iData == "")
							{
								iData = API.AddModel("", prefixCode, "0", "0");
								
								System.Diagnostics.Debug.WriteLine("AddModel [" + prefixCode + "] : " + iData);
							}

						}

						if (nd.IsModel)
						{
							if (m_synchData._scedt._modeldt.ContainsKey(codeId))
							{
								string s_modelData = "";
								ModelData m_modelData = m_synchData._scedt._modeldt[codeId];

								// iBM is always empty here, so the model is added with an empty
								// first argument.
								s_modelData = API.AddModel(iBM, m_modelData.Code, m_modelData.Id, m_modelData.UniqueId);
								System.Diagnostics.Debug.WriteLine("AddModel [" + codeId + "] : " + s_modelData);
							}
							else
							{
								Debug.Print("Get ModelData Error : " + codeId);
							}

							//状态进度
							SetReportProgress();
						}

						if (nd.lsNode != null)
						{
							bRun = SaveTaskData(nd.lsNode, pId);
						}
					}
				}
			}

			return bRun;
		}


		//状态
		private void SetReportProgress()
		{
			//状态进度
			n_check++;
			// Called once per model node, so the final n_check equals n_count only when every
			// dictionary key appears exactly once as a model node in the tree.
			backgroundWorker1.ReportProgress(n_check * 100 / n_count, n_check);
		}
		private bool SaveAllTaskData()
		{
			// Mode 1 resets the counters and runs SaveTaskData from the root list with parent id
			// "0".
			bool ret = true;
			n_check = 0;
			n_count = m_synchData._scedt._modeldt.Count;
			ret = SaveTaskData(m_synchData._scedt._nodeData, "0");
			return ret;
		}
		//进入查询属性
		private bool UpdateAllModelProperties()
		{
			// Mode 2 updates property data for every dictionary entry directly, without touching
			// scene nodes, and checks IsRun before each model.
			bool ret = true;
			n_check = 0;
			n_count = m_synchData._scedt._modeldt.Count;

			string response = "";
			foreach (ModelData data in m_synchData._scedt._modeldt.Values)
			{
				if (!IsRun)
				{
					//未完成
					ret = false;
					break;
				}
				response = API.GetModel(data.Code); //1-10006
				//JSON解析
				if (response != "")
				{
					JsonModelData jd = JsonHelper.DeserializeJsonToObject<JsonModelData>(response);
					if (jd != null)
					{
						if(data.Param!=null)
						{ 
							response = API.UpdateModelBaseInfo(jd.BH, data.Param.data.Replace('%', '％'));

							System.Diagnostics.Debug.WriteLine(data.Code + " : " + jd.BH);
						}
						else
						{
							System.Diagnostics.Debug.WriteLine(data.Code + " : 没有属性数据");
						}
					}
				}
				else
				{
					System.Diagnostics.Debug.WriteLine(data.Code + " : 没有查询到数据");
				}

				n_check++;
				backgroundWorker1.ReportProgress(n_check * 100 / n_count, n_check);
			}
			return ret;
		}

		private bool SaveAllSceneData()
		{
			// Mode 3, started by the update button, resets the counters and pushes the scene tree
			// from root parent "0".
			bool ret = true;
			n_check = 0;
			n_count = m_synchData._scedt._modeldt.Count;
			ret = SaveSceneData(m_synchData._scedt._nodeData, "0");
			return ret;
		}

		//code
		private bool ExportCodes()
		{
			// Mode 4 collects an "Id,Code" line per model, keeping what it has if IsRun clears,
			// then writes the lines to a timestamped CSV in filePath; nothing is written when no
			// line was collected.
			bool ret = true;
			n_check = 0;

			n_count = m_synchData._scedt._modeldt.Count;

			List< string > csvLines = new List<string>();
			foreach (ModelData data in m_synchData._scedt._modeldt.Values)
			{
				if (!IsRun)
				{
					//未完成
					ret = false;
					break;
				}

				System.Diagnostics.Debug.WriteLine(data.Code + " : " + data.Id);
				csvLines.Add(data.Id + "," + data.Code);

				n_check++;
				backgroundWorker1.ReportProgress(n_check * 100 / n_count, n_check);
			}

			if (csvLines.Count > 0)
			{
				StreamWriter sw = new StreamWriter(
					filePath + "/ixrono_code_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv");
				foreach (string s in csvLines)
				{
					sw.WriteLine(s);
				}

				sw.Close();
			}
			return ret;
		}


		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			// e.Argument carries the mode number passed to RunWorkerAsync; an unknown mode leaves
			// e.Result null.
			int mode = (int)e.Argument;
			if (!backgroundWorker1.CancellationPending)
			{
				switch (mode)
				{
					case 1:
						e.Result = SaveAllTaskData();
						break;

					case 2:
						e.Result = UpdateAllModelProperties();
						break;
					case 3:
						e.Result = SaveAllSceneData();
						break;
					case 4:
						e.Result = ExportCodes();
						break;
					

					default: break;
				}
			}

			// Sleep(0) only yields the rest of the thread's time slice.
			System.Threading.Thread.Sleep(0);
		}

		private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// BackgroundWorker raises ProgressChanged on the UI thread, so the bar is updated
			// there.
			this.progressBar.Value = e.ProgressPercentage;
		}

		/// <summary>
		/// Runs after success, cancellation or error alike, and returns the form to its idle state
		/// so another run can start.
		/// </summary>
		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			//正常执行
			if (!e.Cancelled && e.Error == null)
			{
				IsRun = false;
			}
			else if (e.Error != null)
			{
				MessageBox.Show("同步失败！" + e.Error.Message);
			}

			IsRun = false;
			btnUpdate.Enabled = true;
			btnUpdate2.Enabled = true;
			btnUpdate3.Enabled = true;
			this.progressBar.Value = 0;
			button1.Enabled = true;

		}

		private void btnUpdate_Click(object sender, EventArgs e)
		{
			// With no models nothing starts, which also keeps n_count above zero for the progress
			// division.
			if (this.m_synchData._scedt._modeldt.Count > 0)
			{
				MessageBoxButtons messButton = MessageBoxButtons.OKCancel;
				DialogResult dr = MessageBox.Show("确定执行更新操作，构件个数【" + m_synchData._scedt._modeldt.Count+"】", "更新", messButton);

				if (dr == DialogResult.OK)
				{
					IsRun = true;
					btnUpdate.Enabled = false;
					btnUpdate2.Enabled = false;
					btnUpdate3.Enabled = false;
					button1.Enabled = false;

					// The argument 3 selects SaveAllSceneData in DoWork; the buttons stay disabled until
					// RunWorkerCompleted, because starting the worker again while it is busy would
					// throw.
					backgroundWorker1.RunWorkerAsync(3);

				}
			}
		}

		private void btnUpdate2_Click(object sender, EventArgs e)
		{
		}

		private void btnUpdate3_Click(object sender, EventArgs e)
		{
		}

		private void button1_Click(object sender, EventArgs e)
		{
		}

		private void treeListView1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.F12)
			{

			}
		}

		private void treeListView1_KeyUp(object sender, KeyEventArgs e)
		{
			// F12 on key up exports without the worker: one "Id,Code" line per dictionary entry
			// into the folder returned by SysDialog.SelectFilePath.
			if (e.KeyData == Keys.F12)
			{
				int modelCount = this.m_synchData._scedt._modeldt.Count;
				// This local hides the public filePath field.
				string filePath = SysDialog.SelectFilePath();
				string s_data = "";
				if (filePath != "" && modelCount > 0)
				{

					StreamWriter sw = new StreamWriter(
						filePath + "/ixrono_code_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv");
					foreach (var v in m_synchData._scedt._modeldt)
					{
						sw.WriteLine( v.Value.Id + "," + v.Value.Code);
					}


					sw.Close();
				}
				// The completion message appears even when no path was chosen or there are no
				// models.
				MessageBox.Show("导出完成");
			}
		}
	}
}
