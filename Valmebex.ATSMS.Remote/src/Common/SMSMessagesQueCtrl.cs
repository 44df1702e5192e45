/*
 * Lists SMS messages in a read-only grid bound to a BindingList, and that list is also the object
 * locked around changes to it. Worker threads feed messages in through ProcessAll and
 * ProcessIndividual, which queue grid-changing work to the UI thread with BeginInvoke; this relies
 * on the window handle the constructor forces into existence. Context-menu actions read the
 * selected rows, raise StatusChanged so the owner can act on them, and then update or remove the
 * items locally. A click on a column header raises ResortMessages, and the owner can show the
 * result with SetColumnHeaderSortGlyph. The status submenu has no entries until Init is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valmebex.ATSMS.Remote.SMS;

namespace Valmebex.ATSMS.Remote.Common
{
	public class SMSMessagesQueCtrl : UserControl
	{
		/// <summary>
		/// Used for both ShowProgress and AddDataSource when they are marshalled to the UI thread.
		/// </summary>
		public delegate void DataSourceDel();
		public delegate void CountChangedEventHandler(int count);
		public delegate void ReRequestPageHandler();
		public delegate void ReSortMessagesHandler(PageInfo.SortBy sort);
		/// <summary>
		/// Raised by ChangeStatus with the selected messages before they are changed or removed in
		/// the local list.
		/// </summary>
		public delegate void StatusChangedHandler(List<ATSMSMessage> messages, ATSMSMessage.MessageType type, ATSMSMessage.MessageStatus newStatus);
		private delegate void UpdateStatusMessageDel(int index, ATSMSMessage newMsg);
		public event StatusChangedHandler StatusChanged;
		/// <summary>
		/// Raised from the list's ListChanged handler, and explicitly again after deletions.
		/// </summary>
		public event CountChangedEventHandler CountChanged;
		/// <summary>
		/// Raised by ProcessIndividual when the single message could not be matched and queued, so
		/// the owner can reload the page.
		/// </summary>
		public event ReRequestPageHandler ReRequestPage;
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public bool IncludeLoggerType
		{
			get
			{
				// The column is found by its name; if no such column exists, the getter reports
				// false and the setter does nothing.
				if (this.m_dgvMessages.Columns["LoggerTypeColumn"] != null)
				{
					return this.m_dgvMessages.Columns["LoggerTypeColumn"].Visible;
				}

				return false;


			}
			set
			{
				if (value == true)
				{
					if (this.m_dgvMessages.Columns["LoggerTypeColumn"] != null)
					{
						this.m_dgvMessages.Columns["LoggerTypeColumn"].Visible = true;
					}
				}
				else
				{
					if (this.m_dgvMessages.Columns["LoggerTypeColumn"] != null)
					{
						this.m_dgvMessages.Columns["LoggerTypeColumn"].Visible = false;
					}
				}
			}

		}
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public string QueueName
		{
			get { return m_strQueueName; }
			set { m_strQueueName = value; }
		}

		public int Count
		{
			get
			{
				// Without a list the count is 0; otherwise it is read under the same lock used for
				// the list's updates.
				if (this.m_Messages != null)
				{
					lock (this.m_Messages)
					{
						return this.m_Messages.Count;
					}

				}

				return 0;
			}
		}

		#region Private Members

		/// <summary>
		/// Serves as the grid's data source and as the lock object for the code that reads or
		/// changes the message list.
		/// </summary>
		private BindingList<ATSMSMessage> m_Messages = new BindingList<ATSMSMessage>();
		/// <summary>
		/// Stays Unknown until Init is called, and is passed to StatusChanged listeners.
		/// </summary>
		private ATSMSMessage.MessageType m_MessageType = ATSMSMessage.MessageType.Unknown;
		private string m_strQueueName;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStripMenuItem m_mniDelete;
		private System.Windows.Forms.ToolStripMenuItem m_mniStatus;
		private System.Windows.Forms.ContextMenuStrip m_ContextMenu;
		private System.Windows.Forms.DataGridView m_dgvMessages;
		private System.Windows.Forms.ToolStripMenuItem m_mniCopy;
		private System.Windows.Forms.DataGridViewTextBoxColumn DateTimeColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn PhoneNumberColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn StatusColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn LoggerTypeColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn MessageColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn NotesColumn;
		private System.Windows.Forms.ProgressBar progressLoading;

		#endregion

		public SMSMessagesQueCtrl()
		{
			InitializeComponent();
			// Reading Handle creates the window handle now, so InvokeRequired and BeginInvoke work
			// for calls from worker threads that arrive before the control is shown.
			IntPtr handle = this.Handle;
			// Each column's Tag holds its SortBy value. Header clicks cast this Tag, and
			// SetColumnHeaderSortGlyph matches on it.
			DateTimeColumn.Tag = PageInfo.SortBy.DateTime;
			MessageColumn.Tag = PageInfo.SortBy.Message;
			PhoneNumberColumn.Tag = PageInfo.SortBy.PhoneNumber;
			StatusColumn.Tag = PageInfo.SortBy.Status;
			NotesColumn.Tag = PageInfo.SortBy.Notes;
			LoggerTypeColumn.Tag = PageInfo.SortBy.LoggerType;
			this.DateTimeColumn.DefaultCellStyle.Format = "dd/MM/yy HH:mm";
			this.m_dgvMessages.AutoGenerateColumns = false;
			this.m_dgvMessages.DataSource = m_Messages;
			this.m_dgvMessages.CellContentClick += new DataGridViewCellEventHandler(m_dgvMessages_CellContentClick);
			this.m_dgvMessages.AllowUserToAddRows = false;
			this.m_dgvMessages.AllowUserToDeleteRows = false;
			this.m_dgvMessages.RowHeadersVisible = false;
			this.m_dgvMessages.AllowUserToResizeRows = false;
			this.IncludeLoggerType = false;
			this.m_dgvMessages.CellPainting += new DataGridViewCellPaintingEventHandler(m_dgvMessages_CellPainting);
			this.m_dgvMessages.DataError += new DataGridViewDataErrorEventHandler(m_dgvMessages_DataError);
			// Every add, remove or item change in the list notifies CountChanged listeners with
			// the new count.
			m_Messages.ListChanged += new ListChangedEventHandler(m_Messages_ListChanged);

		}

		/// <summary>
		/// Returns true only when every given message matched an item by ID and had its replacement
		/// queued. For example, two messages with one match give 1 != 2, so the result is false. An
		/// empty list gives 0 == 0, so the result is true.
		/// </summary>
		public bool UpdateStatus(List<ATSMSMessage> msgs, ATSMSMessage.MessageStatus newStatus)
		{
			int intCount = 0;
			lock (m_Messages)
			{
				msgs.ForEach(delegate(ATSMSMessage newmsg)
				  {
					  foreach (ATSMSMessage msg in m_Messages)
					  {
						  // Only the first item with the same ID is handled, because of the break
						  // below.
						  if (newmsg.ID == msg.ID)
						  {
							  if (this.InvokeRequired)
							  {
								  int index = m_Messages.IndexOf(msg);
								  if (index < 0) return;
								  intCount++;
								  UpdateStatusMessageDel del = new UpdateStatusMessageDel(this.UpdateStatusMessage);
								  // BeginInvoke does not wait for the UI thread, which may itself be
								  // waiting for the lock on m_Messages held here.
								  this.BeginInvoke(del, index, newmsg);
							  }
							  break;
						  }
					  }

				  }
				);

			}
			return (msgs.Count == intCount);
		}

		private void UpdateStatusMessage(int index, ATSMSMessage newMsg)
		{
			lock (m_Messages)
			{
				// The list may have changed since UpdateStatus queued this call, so the item is
				// found again by its ID.
				index = m_Messages.IndexOf(newMsg);
				if (index < 0) return;
				m_Messages[index] = newMsg;
				m_dgvMessages.InvalidateRow(index);
			}

		}

		/// <summary>
		/// Runs on whichever thread changed the list, so listeners may be called off the UI thread.
		/// </summary>
		void m_Messages_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (CountChanged != null)
			{
				CountChanged(m_Messages.Count);
			}
		}

		void m_dgvMessages_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			// Grid formatting errors are suppressed instead of raising an exception dialog.
			e.ThrowException = false;
		}

		void m_dgvMessages_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{

			// Commits a pending cell edit so the bound item holds the value at once.
			if (m_dgvMessages.IsCurrentCellDirty)
			{
				m_dgvMessages.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}

		}

		void m_dgvMessages_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			try
			{

				// The header row has index -1 and keeps its default painting.
				if (e.RowIndex == -1)
				{
					return;
				}

				ATSMSMessage msg = null;
				DataGridViewRow row = this.m_dgvMessages.Rows[e.RowIndex];
				if (row == null) return;
				msg = (ATSMSMessage)row.DataBoundItem;
				if (msg == null) return;
				SolidBrush textBrush = new SolidBrush(Color.Black);

				// Sending and Processing are drawn dark blue, Error and Failed dark red, Sent and
				// Processed dark green, and any other status black.
				switch (msg.Status)
				{
					case ATSMSMessage.MessageStatus.Sending:
					case ATSMSMessage.MessageStatus.Processing:
						textBrush.Color = Color.DarkBlue;
						break;
					case ATSMSMessage.MessageStatus.Error:
						textBrush.Color = Color.DarkRed;
						break;
					case ATSMSMessage.MessageStatus.Failed:
						textBrush.Color = Color.DarkRed;
						break;
					case ATSMSMessage.MessageStatus.Sent:
					case ATSMSMessage.MessageStatus.Processed:
						textBrush.Color = Color.DarkGreen;
						break;
				}


				// Bool and empty cells keep the default painting. For other cells, the background,
				// border and content are drawn here with the status colour, and Handled stops the
				// grid painting them again.
				if (e.Value != null && !(e.Value is bool))
				{
					e.PaintBackground(e.CellBounds, true);
					e.Paint(e.CellBounds, DataGridViewPaintParts.Border);
					e.CellStyle.ForeColor = textBrush.Color;
					e.PaintContent(e.ClipBounds);

					e.Handled = true;
				}
			}
			catch (Exception ex)
			{
				Error(ex);
			}

		}

		private delegate void InitDelegate(ATSMSMessage.MessageType type);
		public void Init(ATSMSMessage.MessageType type)
		{
			// BeginInvoke does not wait, so a caller on a worker thread returns before the menu is
			// rebuilt.
			if (this.InvokeRequired)
			{
				InitDelegate del = new InitDelegate(Init);
				this.BeginInvoke(del, type);
				return;
			}
			// The submenu is rebuilt on each call, so a second Init replaces the earlier entries.
			// A type other than Send or Received leaves it empty.
			m_mniStatus.DropDownItems.Clear();
			m_MessageType = type;
			switch (m_MessageType)
			{
				case ATSMSMessage.MessageType.Send:
					m_mniStatus.DropDownItems.Add(Language.srSend, null, StatusSendHandler);
					m_mniStatus.DropDownItems.Add(Language.srSent, null, StatusSentHandler);
					break;
				case ATSMSMessage.MessageType.Received:
					m_mniStatus.DropDownItems.Add(Language.srReceived, null, StatusReceivedHandler);
					m_mniStatus.DropDownItems.Add(Language.srProcessed, null, StatusProcessedHandler);
					break;
			}


		}

		public void DeleteAll()
		{
			// Selecting every row makes ChangeStatus treat the whole grid as the selection.
			m_dgvMessages.SelectAll();
			ChangeStatus(ATSMSMessage.MessageStatus.Delete);
			if (CountChanged != null) CountChanged(m_Messages.Count);
		}

		public void ChangeStatus(ATSMSMessage.MessageStatus newStatus)
		{

			List<ATSMSMessage> msgs = new List<ATSMSMessage>();
			List<int> Rows = new List<int>();

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// Rows holds the grid indices of the selected rows, in the same order as msgs.
				msgs = GetSelectedMessages(out Rows);
				if (this.StatusChanged != null) StatusChanged(msgs, m_MessageType, newStatus);
				lock (m_Messages)
				{
					msgs.ForEach(msg =>
					{
						// The item is removed before its status is set. The object still receives
						// the Delete status, which listeners already holding it can see.
						if (newStatus == ATSMSMessage.MessageStatus.Delete) m_Messages.Remove(msg);
						msg.Status = newStatus;
					});

				}


			}
			catch (Exception ex)
			{
				Error(ex);
			}
			finally
			{


				// After deletions the grid is shorter, so indices past the new row count are
				// skipped instead of invalidated.
				foreach (int row in Rows)
				{
					if (row < m_dgvMessages.RowCount) m_dgvMessages.InvalidateRow(row);
				}



				Cursor.Current = Cursors.Default;
			}
		}

		void StatusSendHandler(object sender, EventArgs args)
		{
			ChangeStatus(ATSMSMessage.MessageStatus.Send);
		}

		void StatusSentHandler(object sender, EventArgs args)
		{
			ChangeStatus(ATSMSMessage.MessageStatus.Sent);
		}

		void StatusReceivedHandler(object sender, EventArgs args)
		{
			ChangeStatus(ATSMSMessage.MessageStatus.Received);
		}

		void StatusProcessedHandler(object sender, EventArgs args)
		{
			ChangeStatus(ATSMSMessage.MessageStatus.Processed);
		}

		/// <summary>
		/// The message's own status is passed on. If no listed message has its ID, the owner is
		/// asked for the page again.
		/// </summary>
		public void ProcessIndividual(ATSMSMessage msg, PageInfo sort, int intTotalPages)
		{
			if (!UpdateStatus(new List<ATSMSMessage> { msg }, msg.Status))
			{
				if (this.ReRequestPage != null) ReRequestPage();

			}
		}

		public void ProcessAll(List<ATSMSMessage> msgs)
		{
			try
			{
				List<ATSMSMessage> messagesToAdd = new List<ATSMSMessage>();
				if (m_Messages == null)
				{
					return;
				}
				// Each incoming message falls into one of three cases. A Delete status removes the
				// message if it is listed, a message not yet listed is collected for adding, and a
				// listed message has its status and note copied onto the item found by ID.
				lock (m_Messages)
				{
					foreach (ATSMSMessage msg in msgs)
					{
						if (msg.Status == ATSMSMessage.MessageStatus.Delete)
						{
							// Contains and Remove depend on ATSMSMessage equality, while updates
							// below look items up by ID. The removal is queued to the UI thread, as
							// the grid is bound to the list.
							if (m_Messages.Contains(msg))
							{
								this.BeginInvoke(new MethodInvoker(() => { lock (m_Messages) m_Messages.Remove(msg); }));
							}
						}
						else if (!m_Messages.Contains(msg))
						{
							messagesToAdd.Add(msg);
						}
						else
						{
							// GetMessage takes the same lock again on this thread, which is
							// allowed because Monitor locks are re-entrant.
							ATSMSMessage oldMsg = GetMessage(msg.ID);
							oldMsg.Status = msg.Status;
							oldMsg.Note = msg.Note;

						}

					}

					// Called even when the list to add is empty, so a queued AddDataSource still
					// hides the progress bar.
					Add(messagesToAdd);
				}
			}
			catch (Exception ex)
			{
				Error(ex);
			}
			finally
			{




			}

		}

		delegate void UpdateMessageDel(BindingList<ATSMSMessage> messages);
		/// <summary>
		/// Runs on the UI thread. Each Add raises ListChanged, so the grid and CountChanged
		/// listeners see every new row.
		/// </summary>
		private void UpdateMessage(BindingList<ATSMSMessage> messages)
		{
			this.m_dgvMessages.SuspendLayout();
			foreach (ATSMSMessage message in messages) this.m_Messages.Add(message);
			this.m_dgvMessages.ResumeLayout();
		}

		private void Add(List<ATSMSMessage> messages)
		{
			// The new messages are added to the bound list on the UI thread. BeginInvoke needs
			// the handle created in the constructor.
			BindingList<ATSMSMessage> msgs = new BindingList<ATSMSMessage>(messages);
			UpdateMessageDel del = new UpdateMessageDel(UpdateMessage);
			// The adding is queued before AddDataSource is. The UI thread runs queued calls in
			// order, so on a worker thread the new messages are listed before the progress bar
			// is hidden. Neither call waits, as ProcessAll holds the lock on m_Messages here.
			this.BeginInvoke(del, msgs);
			if (this.InvokeRequired)
			{
				DataSourceDel del2 = new DataSourceDel(this.AddDataSource);
				this.BeginInvoke(del2);
			}
		}

		public void ShowProgress()
		{

			if (this.InvokeRequired)
			{
				DataSourceDel del = new DataSourceDel(ShowProgress);
				// Invoke waits until the bar is visible before the caller goes on to load data.
				this.Invoke(del);
				return;
			}

			this.progressLoading.Value = 0;
			this.progressLoading.Visible = true;
			this.progressLoading.Value = 100;
		}

		private void RemoveDataSource()
		{
			// Unbinding the grid first means it does not react to the list being cleared.
			m_dgvMessages.DataSource = null;
			lock (this.m_Messages)
			{
				m_Messages.Clear();
			}

		}

		private void AddDataSource()
		{
			// Binds the grid again only if it had been unbound, then hides the loading bar.
			if (m_dgvMessages.DataSource == null) m_dgvMessages.DataSource = m_Messages;
			progressLoading.Visible = false;

		}

		#region Public Methods

		/// <summary>
		/// Returns the first item whose ID equals id, or null if none does.
		/// </summary>
		public ATSMSMessage GetMessage(string id)
		{
			ATSMSMessage msg = null;
			lock (m_Messages)
			{
				foreach (ATSMSMessage item in m_Messages)
				{
					if (item.ID == id)
					{
						msg = item;
						break;
					}
				}

			}


			return msg;
		}

		/// <summary>
		/// Returns a new list, so changing it does not affect the grid.
		/// </summary>
		public List<ATSMSMessage> GetMessages(ATSMSMessage.MessageStatus status)
		{
			List<ATSMSMessage> msgs = new List<ATSMSMessage>();
			lock (m_Messages)
			{
				foreach (ATSMSMessage msg in m_Messages)
				{
					if (msg.Status == status)
					{
						msgs.Add(msg);
					}
				}

			}

			return msgs;
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// The grid is read-only with FullRowSelect, so SelectedRows holds every row the user
		/// marked, which GetSelectedMessages and the menu handlers rely on.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SMSMessagesQueCtrl));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
			this.m_ContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.m_mniDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.m_mniStatus = new System.Windows.Forms.ToolStripMenuItem();
			this.m_mniCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.m_dgvMessages = new System.Windows.Forms.DataGridView();
			this.DateTimeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.PhoneNumberColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.StatusColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.LoggerTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.MessageColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.NotesColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.progressLoading = new System.Windows.Forms.ProgressBar();
			this.m_ContextMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_dgvMessages)).BeginInit();
			this.SuspendLayout();
			// 
			// m_ContextMenu
			// 
			this.m_ContextMenu.ImageScalingSize = new System.Drawing.Size(25, 25);
			this.m_ContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_mniDelete,
			this.m_mniStatus,
			this.m_mniCopy});
			this.m_ContextMenu.Name = "contextMenuStrip1";
			resources.ApplyResources(this.m_ContextMenu, "m_ContextMenu");
			// 
			// m_mniDelete
			// 
			this.m_mniDelete.Image = Images.DeleteOne;
			this.m_mniDelete.Name = "m_mniDelete";
			resources.ApplyResources(this.m_mniDelete, "m_mniDelete");
			this.m_mniDelete.Click += new System.EventHandler(this.m_mniDelete_Click);
			// 
			// m_mniStatus
			// 
			resources.ApplyResources(this.m_mniStatus, "m_mniStatus");
			this.m_mniStatus.Name = "m_mniStatus";
			// 
			// m_mniCopy
			// 
			this.m_mniCopy.Image = Images.CopyOne;
			this.m_mniCopy.Name = "m_mniCopy";
			resources.ApplyResources(this.m_mniCopy, "m_mniCopy");
			this.m_mniCopy.Click += new System.EventHandler(this.m_mniCopy_Click);
			// 
			// m_dgvMessages
			// 
			this.m_dgvMessages.AllowUserToAddRows = false;
			this.m_dgvMessages.AllowUserToDeleteRows = false;
			this.m_dgvMessages.AllowUserToOrderColumns = true;
			this.m_dgvMessages.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.BackColor = System.Drawing.Color.WhiteSmoke;
			this.m_dgvMessages.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this.m_dgvMessages.BackgroundColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.m_dgvMessages.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
			this.m_dgvMessages.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.DateTimeColumn,
			this.PhoneNumberColumn,
			this.StatusColumn,
			this.LoggerTypeColumn,
			this.MessageColumn,
			this.NotesColumn});
			this.m_dgvMessages.ContextMenuStrip = this.m_ContextMenu;
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.m_dgvMessages.DefaultCellStyle = dataGridViewCellStyle3;
			resources.ApplyResources(this.m_dgvMessages, "m_dgvMessages");
			this.m_dgvMessages.Name = "m_dgvMessages";
			this.m_dgvMessages.ReadOnly = true;
			dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.m_dgvMessages.RowHeadersDefaultCellStyle = dataGridViewCellStyle4;
			this.m_dgvMessages.RowHeadersVisible = false;
			this.m_dgvMessages.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.m_dgvMessages.RowsDefaultCellStyle = dataGridViewCellStyle5;
			this.m_dgvMessages.RowTemplate.ReadOnly = true;
			this.m_dgvMessages.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.m_dgvMessages.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.m_dgvMessages.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.m_dgvMessages_ColumnHeaderMouseClick);
			// 
			// DateTimeColumn
			// 
			this.DateTimeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.DateTimeColumn.DataPropertyName = "DateTime";
			dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			this.DateTimeColumn.DefaultCellStyle = dataGridViewCellStyle6;
			this.DateTimeColumn.DividerWidth = 1;
			resources.ApplyResources(this.DateTimeColumn, "DateTimeColumn");
			this.DateTimeColumn.Name = "DateTimeColumn";
			this.DateTimeColumn.ReadOnly = true;
			this.DateTimeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
			// 
			// PhoneNumberColumn
			// 
			this.PhoneNumberColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.PhoneNumberColumn.DataPropertyName = "PhoneNumber";
			dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			this.PhoneNumberColumn.DefaultCellStyle = dataGridViewCellStyle7;
			this.PhoneNumberColumn.DividerWidth = 1;
			resources.ApplyResources(this.PhoneNumberColumn, "PhoneNumberColumn");
			this.PhoneNumberColumn.Name = "PhoneNumberColumn";
			this.PhoneNumberColumn.ReadOnly = true;
			this.PhoneNumberColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
			// 
			// StatusColumn
			// 
			this.StatusColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.StatusColumn.DataPropertyName = "StatusMessage";
			this.StatusColumn.DividerWidth = 1;
			this.StatusColumn.FillWeight = 20F;
			resources.ApplyResources(this.StatusColumn, "StatusColumn");
			this.StatusColumn.Name = "StatusColumn";
			this.StatusColumn.ReadOnly = true;
			this.StatusColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
			// 
			// LoggerTypeColumn
			// 
			this.LoggerTypeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.LoggerTypeColumn.DataPropertyName = "LoggerType";
			this.LoggerTypeColumn.DividerWidth = 1;
			this.LoggerTypeColumn.FillWeight = 20F;
			resources.ApplyResources(this.LoggerTypeColumn, "LoggerTypeColumn");
			this.LoggerTypeColumn.Name = "LoggerTypeColumn";
			this.LoggerTypeColumn.ReadOnly = true;
			this.LoggerTypeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
			// 
			// MessageColumn
			// 
			this.MessageColumn.DataPropertyName = "Message";
			this.MessageColumn.DividerWidth = 1;
			resources.ApplyResources(this.MessageColumn, "MessageColumn");
			this.MessageColumn.Name = "MessageColumn";
			this.MessageColumn.ReadOnly = true;
			this.MessageColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
			// 
			// NotesColumn
			// 
			this.NotesColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.NotesColumn.DataPropertyName = "Note";
			this.NotesColumn.DividerWidth = 1;
			resources.ApplyResources(this.NotesColumn, "NotesColumn");
			this.NotesColumn.Name = "NotesColumn";
			this.NotesColumn.ReadOnly = true;
			this.NotesColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
			// 
			// progressLoading
			// 
			resources.ApplyResources(this.progressLoading, "progressLoading");
			this.progressLoading.MarqueeAnimationSpeed = 1;
			this.progressLoading.Name = "progressLoading";
			this.progressLoading.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.progressLoading.Value = 100;
			// 
			// SMSMessagesQueCtrl
			// 
			this.Controls.Add(this.progressLoading);
			this.Controls.Add(this.m_dgvMessages);
			this.DoubleBuffered = true;
			this.Name = "SMSMessagesQueCtrl";
			resources.ApplyResources(this, "$this");
			this.m_ContextMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_dgvMessages)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		private void m_mniDelete_Click(object sender, System.EventArgs e)
		{
			if (m_dgvMessages.SelectedRows.Count > 0)
			{
				// Builds the question from the selection count, using the plural word for more
				// than one row. For example, 3 selected rows give the question text, then 3, then
				// Language.srMessages.
				string msg = string.Format("{0} {1} {2}",
					Language.srAreYouSureDelete,
					m_dgvMessages.SelectedRows.Count.ToString(),
					m_dgvMessages.SelectedRows.Count > 1 ? Language.srMessages : Language.srMessage);
				if (MessageBox.Show(msg, Language.srAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					try
					{
						ChangeStatus(ATSMSMessage.MessageStatus.Delete);
						if (CountChanged != null) CountChanged(m_Messages.Count);
					}
					catch (Exception ex)
					{
						Error(ex);
					}

				}
			}
		}
		/// <summary>
		/// The two outputs are parallel: RowIndices[i] is the grid row of the returned msgs[i].
		/// </summary>
		private List<ATSMSMessage> GetSelectedMessages(out List<int> RowIndices)
		{
			RowIndices = new List<int>();
			if (this.m_dgvMessages.IsCurrentCellDirty)
			{
				m_dgvMessages.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}

			List<ATSMSMessage> msgs = new List<ATSMSMessage>();

			foreach (DataGridViewRow row in m_dgvMessages.SelectedRows)
			{
				RowIndices.Add(row.Index);
				ATSMSMessage msg = (ATSMSMessage)row.DataBoundItem;
				msgs.Add(msg);
			}

			return msgs;
		}



		/// <summary>
		/// Copies the items under the lock, so a caller can go through the result while the list
		/// changes.
		/// </summary>
		private List<ATSMSMessage> GetMessages()
		{
			List<ATSMSMessage> msgs = new List<ATSMSMessage>();
			lock (m_Messages)
			{
				foreach (ATSMSMessage msg in m_Messages)
				{
					msgs.Add(msg);
				}
			}


			return msgs;
		}

		private void Error(Exception ex)
		{
			// The stack trace is shown directly after the message text, with no separator.
			MessageBox.Show(ex.Message + ex.StackTrace);
		}

		private void m_mniCopy_Click(object sender, EventArgs e)
		{
			string copie = string.Empty;

			DataGridViewSelectedRowCollection rows = m_dgvMessages.SelectedRows;
			ATSMSMessage msg;
			lock (m_Messages)
			{
				foreach (DataGridViewRow row in rows)
				{
					msg = (ATSMSMessage)row.DataBoundItem;
					// Each selected row becomes one line of phone number, date and text, separated
					// by tabs and ending in CRLF. For example, two selected rows give two lines.
					copie += string.Format("{0}\t{1}\t{2}\r\n", msg.PhoneNumber, msg.DateTime, msg.Message);
				}

			}

			// Clipboard.SetText throws on an empty string, so the clipboard is changed only when
			// rows were selected.
			if (copie.Length > 0) Clipboard.SetText(copie);
		}

		public event ReSortMessagesHandler ResortMessages;

		private void m_dgvMessages_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			// The Tag set in the constructor turns the clicked column into the SortBy value that
			// the owner sorts by.
			if (this.ResortMessages != null) ResortMessages((PageInfo.SortBy)m_dgvMessages.Columns[e.ColumnIndex].Tag);
		}

		public void SetColumnHeaderSortGlyph(PageInfo.SortBy sort, System.Xml.XPath.XmlSortOrder order)
		{
			PageInfo.SortBy colsort;
			// Only the matching column shows a glyph, and every other tagged column is reset to
			// None. Any order other than Ascending is shown as Descending.
			foreach (DataGridViewColumn col in m_dgvMessages.Columns)
			{
				if (col.Tag is PageInfo.SortBy)
				{
					colsort = (PageInfo.SortBy)col.Tag;

					if (colsort == sort)
					{
						if (order == System.Xml.XPath.XmlSortOrder.Ascending) col.HeaderCell.SortGlyphDirection = System.Windows.Forms.SortOrder.Ascending;
						else col.HeaderCell.SortGlyphDirection = System.Windows.Forms.SortOrder.Descending;
					}
					else
						col.HeaderCell.SortGlyphDirection = System.Windows.Forms.SortOrder.None;
				}
			}
		}
	}
}
