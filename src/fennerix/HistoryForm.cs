/*
 * Shows the application's history entries, lets the user remove the selected entries or all of
 * them after a confirmation, and keeps the list current as a HistoryStore listener. Each store
 * callback either reloads or repaints the list view, then re-evaluates the buttons. The removal
 * handlers only pass IDs to the application and never touch the list view; the listener callbacks
 * do the refreshing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lib;

namespace fennerix {
  internal class HistoryForm : Form, HistoryStoreListener, HistoryListViewAccessor {
    private HistoryListView m_historyListView;

    private System.ComponentModel.IContainer components = null;
    private Panel historyPanel;
    private Panel buttonPanel;
    private Button removeAllButton;
    private Button removeButton;

    public HistoryForm() {
      InitializeComponent();
      m_historyListView = new HistoryListView(this);
      m_historyListView.Dock = DockStyle.Fill;
      m_historyListView.Parent = historyPanel;
      m_historyListView.Reload();
      m_historyListView.SelectedIndexChanged += (o, a) => UpdateControls();
      UpdateControls();
    }

    public void ApplyLanguage() {
      var strings = StringManager.Instance;
      Text = strings.Get(StringID.accountViewHistoryTitle);
      removeButton.Text = strings.Get(StringID.removeButtonTitle);
      removeAllButton.Text = strings.Get(StringID.removeAllButtonTitle);
      // Only repaints the list without reloading it.
      m_historyListView.Invalidate();
    }

    public bool Activate(string historyID) {
      return m_historyListView.Activate(historyID);
    }

    public void HistoryLoaded(HistoryStore sender) {
      m_historyListView.Reload();
      UpdateControls();
    }

    /// <summary>
    /// A new thumbnail leaves the set of entries unchanged, so a repaint is enough; appends and
    /// removals shift indices and need a Reload.
    /// </summary>
    public void HistoryThumbnailUpdated(HistoryStore sender, History history) {
      m_historyListView.Invalidate();
      UpdateControls();
    }

    public void HistoryAppended(HistoryStore sender, int[] indices) {
      m_historyListView.Reload();
      UpdateControls();
    }

    public void HistoryRemoved(HistoryStore sender, int[] indices) {
      m_historyListView.Reload();
      UpdateControls();
    }

    /// <summary>
    /// Fetched from the application on every access; removeButton_Click maps list-view indices into
    /// it, which holds while the view was loaded from the same list.
    /// </summary>
    public List<History> Histories {
      get {
        return Application.Instance.Histories();
      }
    }

    protected override void ProcessUpdateDpi(System.Drawing.SizeF oldDpi, System.Drawing.SizeF newDpi) {
      base.ProcessUpdateDpi(oldDpi, newDpi);
      // The list view is given the panel's client rectangle again before it handles the DPI change
      // itself.
      m_historyListView.Bounds = historyPanel.ClientRectangle;
      m_historyListView.ProcessUpdateDpi(oldDpi, newDpi);
    }

    /// <summary>
    /// Hidden instead of closed on the user's close, so the instance can be reused; an
    /// application exit or a shutdown closes it.
    /// </summary>
    private void HistoryForm_FormClosing(object sender, FormClosingEventArgs e) {
      if (e.CloseReason == CloseReason.UserClosing) {
        e.Cancel = true;
        Visible = false;
      }
    }

    private void removeButton_Click(object sender, EventArgs e) {
      var ids = new List<string>();
      // Selected indices are turned into IDs before the confirmation, so the callback removes by
      // ID rather than by an index that could be stale by then.
      foreach (int index in m_historyListView.SelectedIndices) {
        ids.Add(Histories[index].ID);
      }
      // One entry gets the singular message; more get the plural one.
      var message = (ids.Count == 1) ? StringID.confirmRemoveHistory : StringID.confirmRemoveHistories;
      Confirm(StringManager.Instance.Get(message), result => {
        if (result) {
          Application.Instance.RemoveHistories(ids);
        }
      });
    }

    private void removeAllButton_Click(object sender, EventArgs e) {
      Confirm(StringManager.Instance.Get(StringID.confirmRemoveAllHistoies), result => {
        if (result) {
          // All IDs are read inside the callback, so the removal covers the histories present when
          // the user confirms.
          Application.Instance.RemoveHistories(Histories.Select(item => item.ID).ToList());
        }
      });
    }

    private void UpdateControls() {
      // Remove needs a selection; Remove All needs at least one history.
      removeButton.Enabled = m_historyListView.SelectedIndices.Count != 0;
      removeAllButton.Enabled = Histories.Count != 0;
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      historyPanel = new Panel();
      buttonPanel = new Panel();
      removeButton = new Button();
      removeAllButton = new Button();
      buttonPanel.SuspendLayout();
      SuspendLayout();
      historyPanel.Dock = DockStyle.Top;
      historyPanel.Location = new System.Drawing.Point(0, 0);
      historyPanel.Margin = new Padding(6);
      historyPanel.Name = "historyPanel";
      historyPanel.Size = new System.Drawing.Size(800, 808);
      historyPanel.TabIndex = 0;
      buttonPanel.Controls.Add(removeButton);
      buttonPanel.Controls.Add(removeAllButton);
      buttonPanel.Dock = DockStyle.Bottom;
      buttonPanel.Location = new System.Drawing.Point(0, 808);
      buttonPanel.Margin = new Padding(6);
      buttonPanel.Name = "buttonPanel";
      buttonPanel.Size = new System.Drawing.Size(800, 96);
      buttonPanel.TabIndex = 1;
      removeButton.Location = new System.Drawing.Point(440, 24);
      removeButton.Margin = new Padding(6);
      removeButton.Name = "removeButton";
      removeButton.Size = new System.Drawing.Size(160, 48);
      removeButton.TabIndex = 0;
      removeButton.Text = "削除";
      removeButton.UseVisualStyleBackColor = true;
      removeButton.Click += new EventHandler(removeButton_Click);
      removeAllButton.Location = new System.Drawing.Point(616, 24);
      removeAllButton.Margin = new Padding(6);
      removeAllButton.Name = "removeAllButton";
      removeAllButton.Size = new System.Drawing.Size(160, 48);
      removeAllButton.TabIndex = 1;
      removeAllButton.Text = "全削除";
      removeAllButton.UseVisualStyleBackColor = true;
      removeAllButton.Click += new EventHandler(removeAllButton_Click);
      AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
      AutoScaleMode = AutoScaleMode.Dpi;
      ClientSize = new System.Drawing.Size(800, 904);
      Controls.Add(buttonPanel);
      Controls.Add(historyPanel);
      FormBorderStyle = FormBorderStyle.FixedSingle;
      Margin = new Padding(6);
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "HistoryForm";
      StartPosition = FormStartPosition.Manual;
      Text = "履歴";
      FormClosing += new FormClosingEventHandler(HistoryForm_FormClosing);
      buttonPanel.ResumeLayout(false);
      ResumeLayout(false);
    }
  }
}
