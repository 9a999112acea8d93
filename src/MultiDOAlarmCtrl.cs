/*
 * A WinForms panel that shows a module's digital outputs in a tree and lets the user toggle them,
 * clear latched analog-input alarms, and store power-on and safe output masks. The owner calls
 * UpdateAlarmMap with the high and low alarm settings per AI channel, then calls
 * UpdateMultiDOAlarmStatus on each refresh. The radio buttons pick whether a refresh shows live DO
 * states with their alarm children, the power-on mask or the safe mask. Output and alarm state
 * live in doAlarmMap, one entry per DO, filled from the module through AIProtocol calls. Node
 * texts double as data: the click handlers parse the DO or AI number and state back out of them,
 * so the text formats must stay in step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LANNOTRA
{
	public class MultiDOAlarmCtrl : UserControl
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TreeView doAlarmView;
		private System.Windows.Forms.RadioButton rdoSA;
		private System.Windows.Forms.RadioButton rdoPO;
		private System.Windows.Forms.RadioButton rdoDO;
		private System.Windows.Forms.Button btnSetSafeValue;
		private System.Windows.Forms.Button btnSetPowerOn;
		private System.Windows.Forms.ImageList imgList;
		private CIO gIO = null;
		public string assemName = string.Empty;
		public string assemVer = string.Empty;
		public string protoVer = string.Empty;
		/// <summary>
		/// The order matters. InitializeComponent creates the tree and buttons that InitDO uses,
		/// and gIO and OffLineFlag must be set before InitDO reads them. The arrays are sized from
		/// the module's channel counts, so every later loop over DOCh and AICh stays in range.
		/// </summary>
		public MultiDOAlarmCtrl(CIO io,bool ifOffline)
		{
			//Getting Assembly Version
			System.Reflection.Assembly AssemblyInfo = System.Reflection.Assembly.GetExecutingAssembly();
			System.Reflection.AssemblyName AssemName = AssemblyInfo.GetName();
			assemName = AssemName.Name;
			assemVer = AssemName.Version.ToString();
			protoVer = Protocol.GetVersion();

			InitializeComponent();
			
			gIO = io;
			loAlarmStruct = new AI_AlarmStruc[io.module.aiCh];
			hiAlarmStruct = new AI_AlarmStruc[io.module.aiCh];
			doAlarmMap = new DO_AlarmMap[io.module.doCh];

			for(int i=0;i<io.module.doCh;i++)
			{
				doAlarmMap[i].isAlarmDO = false;
				doAlarmMap[i].status = 0;
				doAlarmMap[i].hiAlarmAICh = new byte [io.module.aiCh];
				doAlarmMap[i].loAlarmAICh = new byte [io.module.aiCh];
				doAlarmMap[i].hiONAICh = new byte [io.module.aiCh];
				doAlarmMap[i].loONAICh = new byte [io.module.aiCh];

				for(int j=0;j<io.module.aiCh;j++)
				{
					doAlarmMap[i].hiAlarmAICh[j] = 0;
					doAlarmMap[i].loAlarmAICh[j] = 0;
					doAlarmMap[i].hiONAICh[j] = 0;
					doAlarmMap[i].loONAICh[j] = 0;
				}
			}

			powerOnBit = new byte[io.module.doCh];
			safeBit	= new byte [io.module.doCh];
			OffLineFlag = ifOffline;
			InitDO(this.DOCh);
			// Fills each DO's hiAlarmAICh and loAlarmAICh from the module; isAlarmDO stays false
			// until UpdateAlarmMap runs.
			getDOMapChannel();
            activated = false;
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.Windows.Forms.TreeNode treeNode15 = new System.Windows.Forms.TreeNode("DO/Alarm");
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiDOAlarmCtrl));
			this.doAlarmView = new System.Windows.Forms.TreeView();
			this.imgList = new System.Windows.Forms.ImageList();
			this.rdoSA = new System.Windows.Forms.RadioButton();
			this.rdoPO = new System.Windows.Forms.RadioButton();
			this.rdoDO = new System.Windows.Forms.RadioButton();
			this.btnSetSafeValue = new System.Windows.Forms.Button();
			this.btnSetPowerOn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// doAlarmView
			// 
			this.doAlarmView.ImageIndex = 0;
			this.doAlarmView.ImageList = this.imgList;
			this.doAlarmView.Location = new System.Drawing.Point(3, 4);
			this.doAlarmView.Name = "doAlarmView";
			treeNode15.Text = "DO/Alarm";
			this.doAlarmView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
																					treeNode15});
			this.doAlarmView.SelectedImageIndex = 0;
			this.doAlarmView.Size = new System.Drawing.Size(371, 205);
			this.doAlarmView.TabIndex = 74;
			this.doAlarmView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.doAlarmView_AfterSelect);
			// 
			// imgList
			// 
			this.imgList.Images.Clear();
			this.imgList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource"))));
			this.imgList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource1"))));
			this.imgList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource2"))));
			// 
			// rdoSA
			// 
			this.rdoSA.Location = new System.Drawing.Point(114, 250);
			this.rdoSA.Name = "rdoSA";
			this.rdoSA.Size = new System.Drawing.Size(165, 23);
			this.rdoSA.TabIndex = 73;
			this.rdoSA.Text = "Read Safe Value";
			// 
			// rdoPO
			// 
			this.rdoPO.Location = new System.Drawing.Point(116, 232);
			this.rdoPO.Name = "rdoPO";
			this.rdoPO.Size = new System.Drawing.Size(165, 19);
			this.rdoPO.TabIndex = 72;
			this.rdoPO.Text = "Read Power ON Value";
			// 
			// rdoDO
			// 
			this.rdoDO.Checked = true;
			this.rdoDO.Location = new System.Drawing.Point(116, 211);
			this.rdoDO.Name = "rdoDO";
			this.rdoDO.Size = new System.Drawing.Size(84, 20);
			this.rdoDO.TabIndex = 71;
			this.rdoDO.Text = "Read DO";
			// 
			// btnSetSafeValue
			// 
			this.btnSetSafeValue.Location = new System.Drawing.Point(6, 247);
			this.btnSetSafeValue.Name = "btnSetSafeValue";
			this.btnSetSafeValue.Size = new System.Drawing.Size(102, 26);
			this.btnSetSafeValue.TabIndex = 70;
			this.btnSetSafeValue.Text = "Set Safe Value";
			this.btnSetSafeValue.Click += new System.EventHandler(this.btnSetSafeValue_Click);
			// 
			// btnSetPowerOn
			// 
			this.btnSetPowerOn.Location = new System.Drawing.Point(5, 215);
			this.btnSetPowerOn.Name = "btnSetPowerOn";
			this.btnSetPowerOn.Size = new System.Drawing.Size(103, 26);
			this.btnSetPowerOn.TabIndex = 69;
			this.btnSetPowerOn.Text = "Set Power On";
			this.btnSetPowerOn.Click += new System.EventHandler(this.btnSetPowerOn_Click);
			// 
			// MultiDOAlarmCtrl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.doAlarmView);
			this.Controls.Add(this.rdoSA);
			this.Controls.Add(this.rdoPO);
			this.Controls.Add(this.rdoDO);
			this.Controls.Add(this.btnSetSafeValue);
			this.Controls.Add(this.btnSetPowerOn);
			this.Name = "MultiDOAlarmCtrl";
			this.Size = new System.Drawing.Size(480, 322);
			this.ResumeLayout(false);

		}
		#region MEMBER FIELDS
		/// <summary>
		/// Indexed by AI channel. UpdateAlarmMap replaces these with the caller's arrays, which
		/// must hold at least AICh entries.
		/// </summary>
		public AI_AlarmStruc[] loAlarmStruct;
		public AI_AlarmStruc[] hiAlarmStruct;
		/// <summary>
		/// One entry per DO channel. DO_AlarmMap is a struct, so every change is written through
		/// the array index rather than to a copy.
		/// </summary>
		public DO_AlarmMap[] doAlarmMap;
		private TreeNode rootNode;
		/// <summary>
		/// One 0/1 byte per DO, filled by DOReadBack and then copied into each doAlarmMap status.
		/// </summary>
		private byte[] doBit;
		private byte[] do_Only;
		private byte[] useChTypeCode;
		/// <summary>
		/// One byte per DO; element i becomes bit i of the mask that SetPowerOnSafeValue sends.
		/// </summary>
		public	byte[] powerOnBit;
		public	byte[] safeBit;
		/// <summary>
		/// The last power-on and safe masks read or written with status 0.
		/// </summary>
		private ushort	powerONValue;
		private ushort	safeValue;
		/// <summary>
		/// The DO output mask: the last value read online, or, when gIO.isOffline, the output kept
		/// here in place of the module so DOReadBack can show it back.
		/// </summary>
		private uint	doValue;
		private bool	activated;
		private bool    OffLineFlag;

		#endregion

		#region PROPERTY
		private int Firmware
		{
			get
			{
				return Utility.ToFirmware(gIO.module.Firmware);
			}
			
		}
		private string ID
		{
			get
			{
				return gIO.module.ID;
			}
		}
		private Int16 AICh
		{
			get
			{
				return gIO.module.aiCh;
				
			}
		}
		private Int16 DOCh
		{
			get
			{
				return gIO.module.doCh;
				
			}
		}

		#endregion

		#region ButtonEvent
		/// <summary>
		/// Adds one child per DO under the root node created in InitializeComponent. Child j stands
		/// for DO j, and every later loop indexes rootNode.Nodes by channel number. The set buttons
		/// are disabled for modules that are configured automatically and online.
		/// </summary>
		private void InitDO(int doCh)
		{
			doBit = new byte [DOCh];
			do_Only = new byte [DOCh];
			rootNode = doAlarmView.Nodes[0];
			for(int i=0; i<DOCh; i++)
			{
				rootNode.Nodes.Add("DO " + i.ToString());
			}
			if(gIO.module.autoConfig&&!OffLineFlag&&!gIO.isOffline)
			{
				btnSetPowerOn.Enabled = false;
				btnSetSafeValue.Enabled = false;
			}
		}
		/// <summary>
		/// Packs the bit arrays into masks, element i to bit i: with four DOs and powerOnBit
		/// {1,0,1,0}, power = 1 + 4 = 5. The cached fields change only when the write returns
		/// status 0, and that status is returned.
		/// </summary>
		private short SetPowerOnSafeValue()
		{
			short status = 0;
			CmdDebug cmd = new CmdDebug("SetPower_Safe_AI");
			ushort power = 0;
			ushort safe = 0;
			for(int i=0;i<DOCh;i++)
			{
				power += (ushort)(powerOnBit[i]<<i);
			}
			for(int j=0;j<DOCh;j++)
			{
				safe += (ushort)(safeBit[j]<<j);
			}
			status = AIProtocol.SetPower_Safe_AI(gIO,ref cmd,power,safe);
			if(status == 0)
			{
				powerONValue = power;
				safeValue = safe;
			}
			return status;
		}
		/// <summary>
		/// po and sa receive the module's power-on and safe masks; the return value is the protocol
		/// status.
		/// </summary>
		private short GetPowerOnSafeConfig(ref ushort po,ref ushort sa)
		{
			short status = 0;
			CmdDebug cmd = new CmdDebug("GetPower_Safe_AI");
			// The fields and bit arrays change only after a successful read.
			status = AIProtocol.GetPower_Safe_AI(gIO,ref cmd, ref po, ref sa);
			if(status == 0)
			{
				powerONValue = po;
				safeValue = sa;
				Protocol.toBinary(po,gIO.module.doCh,powerOnBit);
				Protocol.toBinary(sa, gIO.module.doCh,safeBit);
			}

			return status;
		}

		#endregion

		#region Multi-DO Alarm

		/// <summary>
		/// Refreshes the tree for whichever radio button is checked. In DO mode the set buttons are
		/// enabled only when the module is offline or not configured automatically.
		/// </summary>
		public void UpdateMultiDOAlarmStatus(byte[]ChTypeCode)
		{
			useChTypeCode = ChTypeCode;
			if (rdoDO.Checked == true)
			{
				if(gIO.module.autoConfig&&!OffLineFlag&&!gIO.isOffline)//if module is configurable
				{
					btnSetPowerOn.Enabled = false;
					btnSetSafeValue.Enabled = false;
				}
				else
				{
					btnSetPowerOn.Enabled = true;
					btnSetSafeValue.Enabled = true;
				}
				DOReadBack();
				// Image 1 marks an ON output and 0 an OFF one. Each property is written only when
				// it differs, so unchanged nodes are left alone on every refresh. The text is
				// parsed later: "Normal DO" lets doAlarmView_AfterSelect toggle the output, and
				// "Normal DO ON" feeds the set buttons.
				for(int j = 0;j < DOCh;j++)
				{
					if(doAlarmMap[j].status > 0)
					{
						if (doAlarmMap[j].isAlarmDO == true)
						{
							if (rootNode.Nodes[j].ImageIndex != 1)
							{
								rootNode.Nodes[j].ImageIndex = 1;
							}
							if (rootNode.Nodes[j].Text != "DO_" + j.ToString() + " Alarm DO ON")
							{
								rootNode.Nodes[j].Text = "DO_" + j.ToString() + " Alarm DO ON";
							}
						}
						else
						{
							if (rootNode.Nodes[j].ImageIndex != 1)
							{
								rootNode.Nodes[j].ImageIndex = 1;
							}
							if (rootNode.Nodes[j].Text != "DO_" + j.ToString() + " Normal DO ON")
							{
								rootNode.Nodes[j].Text = "DO_" + j.ToString() + " Normal DO ON";
							}
						}
					}
					else
					{
						if (doAlarmMap[j].isAlarmDO == true)
						{
							if (rootNode.Nodes[j].ImageIndex != 0)
							{
								rootNode.Nodes[j].ImageIndex = 0;
							}
							if (rootNode.Nodes[j].Text != "DO_" + j.ToString() + " Alarm DO OFF")
							{
								rootNode.Nodes[j].Text = "DO_" + j.ToString() + " Alarm DO OFF";
							}
						}
						else
						{
							if (rootNode.Nodes[j].ImageIndex != 0)
							{
								rootNode.Nodes[j].ImageIndex = 0;
							}
							if (rootNode.Nodes[j].Text != "DO_" + j.ToString() + " Normal DO OFF")
							{
								rootNode.Nodes[j].Text = "DO_" + j.ToString() + " Normal DO OFF";
							}
						}
					}

				}
				// ShowAlarmMap creates the AI child nodes and getDOAlarmON loads which alarms are
				// on; both must run before ShowAlarmONCh colours those children.
				ShowAlarmMap();
				getDOAlarmON();
				ShowAlarmONCh();
			}
			else if (rdoPO.Checked == true)
			{
				// The power-on and safe views replace the DO texts that the set buttons look for,
				// so the buttons are disabled in these modes.
				btnSetPowerOn.Enabled = false;
				btnSetSafeValue.Enabled = false;
				ReadPowerON();
			}
			else if (rdoSA.Checked == true)
			{
				btnSetPowerOn.Enabled = false;
				btnSetSafeValue.Enabled = false;
				ReadSafeValue();
			}
		}

		/// <summary>
		/// Keeps the caller's arrays by reference. A DO becomes an alarm DO when any AI high or low
		/// alarm in mode "M" or "L" names it as alarmDOCh; mode "D" does not. Each alarmDOCh must
		/// be below DOCh. Clearing the flags first lets a DO that is no longer named lose its alarm
		/// role.
		/// </summary>
		public void UpdateAlarmMap(AI_AlarmStruc[] hiAI,AI_AlarmStruc[] loAI)
		{
			hiAlarmStruct = hiAI;
			loAlarmStruct = loAI;

			for (int j = 0;j < DOCh;j++)
			{ 
				doAlarmMap[j].isAlarmDO = false;
			}

			for(int i = 0;i < AICh;i++)
			{
				if(hiAlarmStruct[i].alarmMode == "M" || hiAlarmStruct[i].alarmMode == "L")
				{
					doAlarmMap[hiAlarmStruct[i].alarmDOCh].isAlarmDO = true;
				}
				if(loAlarmStruct[i].alarmMode == "M" || loAlarmStruct[i].alarmMode == "L")
				{
					doAlarmMap[loAlarmStruct[i].alarmDOCh].isAlarmDO = true;
				}
			}
            // Reloads from the module which AI alarms are mapped to each DO.
            getDOMapChannel();

		}

		/// <summary>
		/// Keeps each alarm DO's children in line with the module's mapping. An AI alarm that
		/// targets DO j gets a child "AI_i_High_Alarm(mode)" or "AI_i_Low_Alarm(mode)" when
		/// hiAlarmAICh or loAlarmAICh marks it, and loses that child otherwise. Non-alarm DOs have
		/// all their children removed.
		/// </summary>
		private void ShowAlarmMap()
		{
			string almMode = string.Empty;
			for (int j = 0;j < DOCh;j++)
			{
				if(doAlarmMap[j].isAlarmDO)
				{
					for (int i = 0;i < AICh;i++)
					{
						if(hiAlarmStruct[i].alarmDOCh == j)
						{
							if(hiAlarmStruct[i].alarmMode == "D")
							{
								almMode = "Disable";
							}
							else if(hiAlarmStruct[i].alarmMode == "M")
							{
								almMode = "Momentary";
							}
							else if(hiAlarmStruct[i].alarmMode == "L")
							{
								almMode = "Latch";
							}
							// A node is found by its prefix and takes the current mode, so repeated
							// refreshes and mode changes add no duplicate nodes.
							if(doAlarmMap[j].hiAlarmAICh[i] == 1)
							{
								bool flag = false;
								for(int m = 0;m < rootNode.Nodes[j].Nodes.Count;m++)
								{
									// The underscore after the number keeps "AI_1_High_Alarm" from
									// matching the node for AI_11.
									if (rootNode.Nodes[j].Nodes[m].Text.IndexOf("AI_" + i.ToString() + "_High_Alarm") >= 0)
									{
										if (rootNode.Nodes[j].Nodes[m].Text != "AI_" + i.ToString() + "_High_Alarm(" + almMode + ")")
											rootNode.Nodes[j].Nodes[m].Text = "AI_" + i.ToString() + "_High_Alarm(" + almMode + ")";
										flag = true;
										break;
									}
								}
								if (flag == false)
								{
									rootNode.Nodes[j].Nodes.Add("AI_" + i.ToString() + "_High_Alarm(" + almMode + ")");
								}
							}
							else
							{
								bool flag = false;
								int index = -1;
								for(int m = 0;m < rootNode.Nodes[j].Nodes.Count;m++)
								{
									if(rootNode.Nodes[j].Nodes[m].Text.IndexOf("AI_" + i.ToString() + "_High_Alarm") >= 0)
									{
										flag = true;
										index = m;
										break;
									}
								}
								if (flag == true)
								{
									rootNode.Nodes[j].Nodes.RemoveAt(index);
								}
							}
						}
						if(loAlarmStruct[i].alarmDOCh == j)
						{
							if(loAlarmStruct[i].alarmMode == "D")
							{
								almMode = "Disable";
							}
							else if(loAlarmStruct[i].alarmMode == "M")
							{
								almMode = "Momentary";
							}
							else if(loAlarmStruct[i].alarmMode == "L")
							{
								almMode = "Latch";
							}
							if (doAlarmMap[j].loAlarmAICh[i] == 1)
							{
								bool flag = false;
								for(int m = 0;m < rootNode.Nodes[j].Nodes.Count;m++)
								{
									if (rootNode.Nodes[j].Nodes[m].Text.IndexOf("AI_" + i.ToString() + "_Low_Alarm") >= 0)
									{
										if (rootNode.Nodes[j].Nodes[m].Text != "AI_" + i.ToString() + "_Low_Alarm(" + almMode + ")")
											rootNode.Nodes[j].Nodes[m].Text = "AI_" + i.ToString() + "_Low_Alarm(" + almMode + ")";
										flag = true;
									}
								}
								if (flag == false)
								{
									rootNode.Nodes[j].Nodes.Add("AI_" + i.ToString() + "_Low_Alarm(" + almMode + ")");
								}
							}
							else
							{
								bool flag = false;
								int index = -1;
								for(int m = 0;m < rootNode.Nodes[j].Nodes.Count;m++)
								{
									if(rootNode.Nodes[j].Nodes[m].Text.IndexOf("AI_" + i.ToString() + "_Low_Alarm") >= 0)
									{
										flag = true;
										index = m;
										break;
									}
								}
								if (flag == true)
								{
									rootNode.Nodes[j].Nodes.RemoveAt(index);
								}
							}
						}
					}
				}
				else
				{
					rootNode.Nodes[j].Nodes.Clear();
				}
			}
		}

		/// <summary>
		/// Sets each alarm child's image to 1 when the module reports that alarm on, or to 0 when
		/// the alarm is only mapped. Children are found by the same prefix that ShowAlarmMap used.
		/// </summary>
		private void ShowAlarmONCh()
		{
			for (int j = 0;j < DOCh;j++)
			{
				if(doAlarmMap[j].isAlarmDO)
				{
					for (int i = 0;i < AICh;i++)
					{
						if(doAlarmMap[j].hiONAICh[i] == 1)
						{
							for(int m = 0;m < rootNode.Nodes[j].Nodes.Count;m++)
							{
								if (rootNode.Nodes[j].Nodes[m].Text.IndexOf("AI_" + i.ToString() + "_High_Alarm")>=0)
								{
									if (rootNode.Nodes[j].Nodes[m].ImageIndex != 1)
										rootNode.Nodes[j].Nodes[m].ImageIndex = 1;
								}
							}
						}
						else if(doAlarmMap[j].hiAlarmAICh[i] == 1)
						{
							for(int m = 0;m < rootNode.Nodes[j].Nodes.Count;m++)
							{
								if(rootNode.Nodes[j].Nodes[m].Text.IndexOf("AI_" + i.ToString() + "_High_Alarm") >= 0)
								{
									if (rootNode.Nodes[j].Nodes[m].ImageIndex !=0 )
										rootNode.Nodes[j].Nodes[m].ImageIndex = 0;
								}
							}
						}
						
						if(doAlarmMap[j].loONAICh[i] == 1)
						{
							for(int m = 0;m < rootNode.Nodes[j].Nodes.Count;m++)
							{
								if (rootNode.Nodes[j].Nodes[m].Text.IndexOf("AI_" + i.ToString() + "_Low_Alarm") >= 0)
								{
									if (rootNode.Nodes[j].Nodes[m].ImageIndex !=1 )
										rootNode.Nodes[j].Nodes[m].ImageIndex = 1;
								}
							}
						}
						else if(doAlarmMap[j].loAlarmAICh[i] == 1)
						{
							for(int m = 0;m < rootNode.Nodes[j].Nodes.Count;m++)
							{
								if(rootNode.Nodes[j].Nodes[m].Text.IndexOf("AI_" + i.ToString() + "_Low_Alarm") >= 0)
								{
									if (rootNode.Nodes[j].Nodes[m].ImageIndex !=0)
										rootNode.Nodes[j].Nodes[m].ImageIndex = 0;
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// The read status is not checked, so after a failed read powerOnBit keeps its earlier
		/// values. Image 2 marks a DO set in the mask; every other DO reads "_Not_Defined".
		/// </summary>
		private void ReadPowerON()
		{
			ushort po = 0;
			ushort sa = 0;
			GetPowerOnSafeConfig(ref po, ref sa);
			for (int i = 0;i < DOCh;i++)	
			{
				if(powerOnBit[i] == 1)
				{
					if (rootNode.Nodes[i].ImageIndex != 2)
					{
						rootNode.Nodes[i].ImageIndex = 2;
					}
					if (rootNode.Nodes[i].Text != "DO_" + i.ToString() + "_Power On Value")
					{
						rootNode.Nodes[i].Text = "DO_" + i.ToString() + "_Power On Value";
					}
				}
				else
				{
					if (rootNode.Nodes[i].Text != "DO_" + i.ToString() + "_Not_Defined")
					{
						rootNode.Nodes[i].Text = "DO_" + i.ToString() + "_Not_Defined";
					}
					if (rootNode.Nodes[i].ImageIndex != 0)
					{
						rootNode.Nodes[i].ImageIndex = 0;
					}
				}
			}
		}

		/// <summary>
		/// Works like ReadPowerON, but from safeBit.
		/// </summary>
		private void ReadSafeValue()
		{
			ushort po = 0;
			ushort sa = 0;
			GetPowerOnSafeConfig(ref po, ref sa);
			for (int i = 0;i < DOCh;i++)	
			{
				if(safeBit[i] == 1)
				{
					if (rootNode.Nodes[i].ImageIndex != 2)
					{
						rootNode.Nodes[i].ImageIndex = 2;
					}
					if (rootNode.Nodes[i].Text != "DO_" + i.ToString() + "_Safe Value")
					{
						rootNode.Nodes[i].Text = "DO_" + i.ToString() + "_Safe Value";
					}
				}
				else
				{
					if (rootNode.Nodes[i].Text != "DO_" + i.ToString() + "_Not_Defined")
					{
						rootNode.Nodes[i].Text = "DO_" + i.ToString() + "_Not_Defined";
					}
					if (rootNode.Nodes[i].ImageIndex != 0)
					{
						rootNode.Nodes[i].ImageIndex = 0;
					}
				}
			}
		}
		/// <summary>
		/// Asks the module, DO by DO, which AI high and low alarms drive it. A failed read leaves
		/// that DO's earlier entries in place. limitValue and stateValue are read but not kept.
		/// </summary>
		private void getDOMapChannel()
		{
			short i = 0;
			short j = 0;
			short limitValue = 0;
			short stateValue = 0;
			byte[] hiAlarmAICh = new byte [AICh];
			byte[] loAlarmAICh = new byte [AICh];
			short status = 0;
			CmdDebug cmd = new CmdDebug("GetAIAlarmDOCh_HiLo");

			for (j=0;j<DOCh;j++)
			{
				status = AIProtocol.GetAIAlarmDOCh_HiLo(gIO, ref cmd, j, ref limitValue, ref stateValue, hiAlarmAICh, loAlarmAICh);
				if(status == 0)
				{
					for (i=0;i<AICh;i++)
					{
						doAlarmMap[j].hiAlarmAICh[i] = hiAlarmAICh[i];
						doAlarmMap[j].loAlarmAICh[i] = loAlarmAICh[i];
					}
				}
			}
		}

		/// <summary>
		/// Uses the same query pattern as getDOMapChannel, but fills hiONAICh and loONAICh with
		/// which of the mapped alarms are currently on.
		/// </summary>
		private void getDOAlarmON()
		{
			short i = 0;
			short j = 0;
			short limitValue = 0;
			short stateValue = 0;
			byte[] hiAlarmAICh = new byte [AICh];
			byte[] loAlarmAICh = new byte [AICh];
			short status = 0;
			CmdDebug cmd = new CmdDebug("GetAIAlarmON_HiLo");

			for (j=0;j<DOCh;j++)
			{
				status = AIProtocol.GetAIAlarmON_HiLo(gIO, ref cmd, j, ref limitValue, ref stateValue, hiAlarmAICh, loAlarmAICh);
				if(status == 0)
				{
					for (i=0;i<AICh;i++)
					{
						doAlarmMap[j].hiONAICh[i] = hiAlarmAICh[i];
						doAlarmMap[j].loONAICh[i] = loAlarmAICh[i];
					}
				}
			}
		}
		/// <summary>
		/// hilo indexes hiloName, so it must be 0 (low) or 1 (high).
		/// </summary>
		private short ClearAlarmLatch(short chIndex,short hilo)
		{
			short status = 0;
			string[] hiloName = {"Low","High"};
			CmdDebug cmd = new CmdDebug("Clear" + hiloName[hilo] + "AlarmLatch");
			status = AIProtocol.ClearAI_AlarmLatch(gIO, ref cmd, hilo, chIndex);
			return status;
		}
		#endregion

		#region MODULE DO
		private void btnSetPowerOn_Click(object sender, System.EventArgs e)
		{
			int i = 0;
			ushort po = 0;
			ushort sa = 0;
			// The module's masks are read first, so the one this button does not set is written
			// back unchanged.
			GetPowerOnSafeConfig(ref po, ref sa);
			// Only DOs whose node reads "Normal DO ON" get bit 1; OFF outputs and alarm DOs get 0.
			// The live states shown in the tree thus become the power-on mask.
			for (i=0 ; i<DOCh ; i++)
			{
				if (rootNode.Nodes[i].Text.IndexOf("Normal DO ON") >=0)
					powerOnBit[i] = 1;
				else
					powerOnBit[i] = 0;
			}
			SetPowerOnSafeValue();

		}
		private void btnSetSafeValue_Click(object sender, System.EventArgs e)
		{
			int i = 0;
			ushort po = 0;
			ushort sa = 0;
			GetPowerOnSafeConfig(ref po, ref sa);
			// As in btnSetPowerOn_Click, the live states become the safe mask, and powerOnBit is
			// sent back as it was read.
			for (i=0 ; i<DOCh ; i++)
			{
				if (rootNode.Nodes[i].Text.IndexOf("Normal DO ON") >=0)
					safeBit[i] = 1;
				else
					safeBit[i] = 0;
			}
			SetPowerOnSafeValue();
		}

		/// <summary>
		/// Parses the number that follows the three-character prefix, up to the next space or
		/// underscore. "DO_12 Normal DO ON" gives idEnd 5, idLen 2 and "12";
		/// "AI_5_High_Alarm(Latch)" gives idEnd 4 and "5". When no separator follows, idLen falls
		/// back to 1.
		/// </summary>
		private void doAlarmView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			string s = e.Node.Text;
			int idEnd = s.IndexOfAny(new char[] {' ', '_'}, 3);
			int idLen = idEnd > 3 ? idEnd - 3 : 1;
			// Only non-alarm DO nodes toggle their status; alarm DOs keep theirs, though the
			// output is still written.
			if (s.IndexOf("Normal DO") >= 0)
			{
				int doId = System.Convert.ToInt16((s.Substring(3,idLen)));
				if (doAlarmMap[doId].isAlarmDO == false)
					doAlarmMap[doId].status = (short)(1 - doAlarmMap[doId].status);
				UpdateOutputDO(doId);
			}
			else if (s.IndexOf("Latch") >= 0)
			{
				// Only alarm children in Latch mode reach this branch. A text with "High" picks
				// hilo 1; any other text picks the low alarm.
				short aiId = System.Convert.ToInt16((s.Substring(3,idLen)));
				short hilo = 0;
				if (s.IndexOf("High") >= 0)
					hilo = 1;
				else
					hilo =0;
				MessageBox.Show("Clear " + e.Node.Text,"Information"); 
				ClearAlarmLatch(aiId,hilo);
			}
			doAlarmView.Nodes[0].Toggle();
			doAlarmView.ExpandAll();
		}

		/// <summary>
		/// Builds the full output mask from non-alarm DOs only, so alarm DOs are sent as 0:
		/// statuses {1, alarm, 1} give 1 + 4 = 5. With useProtocol 0 the mask goes out in one call
		/// with channel -1, or is stored in the doValue field when offline. Otherwise only the
		/// status of doIndex is written.
		/// </summary>
		private short UpdateOutputDO(int doIndex)
		{
			short status = 0;
			short doValue = 0;
			for (int j=0; j< DOCh ; j++)
			{
				if (doAlarmMap[j].isAlarmDO==false)
					doValue += (short) (doAlarmMap[j].status << j) ;
			}
			CmdDebug cmd = new CmdDebug("UpdateOutputDO");
			if(gIO.useProtocol == 0)
			{
				if(!gIO.isOffline)
					status = AIProtocol.SetAI_DOOutput(gIO, ref cmd, -1, doValue);
				else
					this.doValue = (ushort)doValue;
			}
			else
				status = AIProtocol.SetAI_DOOutput(gIO, ref cmd, (short)doIndex, doAlarmMap[doIndex].status);

			return status;
			
		}
		/// <summary>
		/// Online, reads the output states into doBit and caches the mask. Offline, rebuilds doBit
		/// from the cached doValue. doAlarmMap statuses are updated only when status is 0, so a
		/// failed read leaves the last known states.
		/// </summary>
		private short DOReadBack()
		{
			short i = 0;
			short status = 0;
			short doVal = 0;
			CmdDebug cmd = new CmdDebug("ReadDO");
			if(!gIO.isOffline)
			{
				status = AIProtocol.GetMulti_AI_DOStatus(gIO, ref cmd, ref doVal, doBit);
				if(status == 0)
					doValue = (ushort)doVal;
			}
			else
				Protocol.toBinary(doValue, DOCh, doBit);

		    for(i=0;i< DOCh;i++)
		    {
			    if(status == 0)
				    doAlarmMap[i].status = doBit[i];
		    }
			return status;
		}
		#endregion

	}
/// <summary>
/// Holds the state of one DO. The byte arrays hold one 0/1 entry per AI channel.
/// </summary>
public struct DO_AlarmMap
	{
		public bool isAlarmDO;
		/// <summary>
		/// hiAlarmAICh and loAlarmAICh mark the AI alarms the module maps to this DO; hiONAICh and
		/// loONAICh mark which of those are currently on.
		/// </summary>
		public byte [] hiAlarmAICh;
		public byte [] loAlarmAICh;
		public byte [] hiONAICh;
		public byte [] loONAICh;
		/// <summary>
		/// Holds 0 or 1: the output state, either read back from the module or toggled by the user.
		/// </summary>
		public short status;
	}
}
