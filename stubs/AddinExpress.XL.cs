// Stand-in for the add-in framework's AddinExpress.XL namespace: task panes docked in Excel's window.
using System;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.XL
{
    [Flags]
    public enum ADXExcelAllowedDropPositions
    {
        Left = 1,
        Right = 2
    }

    public enum ADXExcelTaskPanePosition
    {
        Left,
        Right
    }

    public enum ADXRegionBorderStyle
    {
        None
    }

    public enum ADXRegionState
    {
        Normal,
        Hidden,
        HiddenByUser
    }

    [Flags]
    public enum ADXKeyFilterAction
    {
        SendToControl = 1,
        ReleaseFocusToCaller = 4,
        OnByTable = 8
    }

    public class ADXAfterCellEditEventArgs : EventArgs { }

    public class ADXBeforeCellEditEventArgs : EventArgs { }

    public class ADXAfterTaskPaneShowEventArgs : EventArgs { }

    public class ADXCloseButtonClickEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class ADXKeyFilterEventArgs : EventArgs
    {
        internal ADXKeyFilterEventArgs(Keys keyData)
        {
            KeyCode = keyData & Keys.KeyCode;
            Control = (keyData & Keys.Control) != 0;
            Alt = (keyData & Keys.Alt) != 0;
        }

        public Keys KeyCode { get; private set; }
        public bool Control { get; private set; }
        public bool Alt { get; private set; }
        public ADXKeyFilterAction Action { get; set; } = ADXKeyFilterAction.SendToControl;
    }

    public class ADXPostMessageReceivedEventArgs : EventArgs
    {
        internal ADXPostMessageReceivedEventArgs(IntPtr wParam, IntPtr lParam)
        {
            WParam = wParam;
            LParam = lParam;
        }

        public IntPtr WParam { get; private set; }
        public IntPtr LParam { get; private set; }
    }

    /// <summary>A form that docks in the pane region of Excel's window, inside its container control.</summary>
    public class ADXExcelTaskPane : Form
    {
        public class ADXSplitterMoveEventArgs : EventArgs
        {
            internal ADXSplitterMoveEventArgs(Size newRegionSize)
            {
                NewRegionSize = newRegionSize;
            }

            public Size NewRegionSize { get; private set; }
            public bool Cancel { get; set; }
        }

        public event EventHandler<ADXAfterCellEditEventArgs> ADXAfterCellEdit;
        public event EventHandler<ADXBeforeCellEditEventArgs> ADXBeforeCellEdit;
        public event EventHandler<ADXAfterTaskPaneShowEventArgs> ADXAfterTaskPaneShow;
        public event EventHandler<ADXCloseButtonClickEventArgs> ADXCloseButtonClick;
        public event EventHandler<ADXSplitterMoveEventArgs> ADXSplitterMove;
        public event EventHandler<ADXKeyFilterEventArgs> ADXKeyFilter;
        public event EventHandler<ADXPostMessageReceivedEventArgs> ADXPostMessageReceived;

        /// <summary>The window that gets the focus back: Excel's grid.</summary>
        public IntPtr HostHandle { get; internal set; }
        public ADXRegionState RegionState { get; internal set; } = ADXRegionState.Hidden;
        public Control ContainerControl { get; internal set; }

        protected virtual Type GetContainerControlType()
        {
            return typeof(Panel);
        }

        internal Type ContainerType { get { return GetContainerControlType(); } }

        /// <summary>Raises ADXPostMessageReceived later, on the UI thread.</summary>
        public void ADXPostMessage(IntPtr wParam, IntPtr lParam)
        {
            BeginInvoke(new Action(() =>
            {
                if (ADXPostMessageReceived != null) ADXPostMessageReceived(this, new ADXPostMessageReceivedEventArgs(wParam, lParam));
            }));
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            OnActivated(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            ADXKeyFilterEventArgs args = new ADXKeyFilterEventArgs(keyData);
            if (ADXKeyFilter != null) ADXKeyFilter(this, args);
            if (args.Action == ADXKeyFilterAction.ReleaseFocusToCaller)
            {
                Control host = Control.FromHandle(HostHandle);
                if (host != null) host.Focus();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        internal void OnShown()
        {
            RegionState = ADXRegionState.Normal;
            Show();
            if (ADXAfterTaskPaneShow != null) ADXAfterTaskPaneShow(this, new ADXAfterTaskPaneShowEventArgs());
        }

        internal void OnCellEdit(bool before)
        {
            if (before && ADXBeforeCellEdit != null) ADXBeforeCellEdit(this, new ADXBeforeCellEditEventArgs());
            if (!before && ADXAfterCellEdit != null) ADXAfterCellEdit(this, new ADXAfterCellEditEventArgs());
        }

        /// <summary>The close button: hides the pane unless a handler cancels.</summary>
        internal bool OnCloseButtonClick()
        {
            ADXCloseButtonClickEventArgs args = new ADXCloseButtonClickEventArgs();
            if (ADXCloseButtonClick != null) ADXCloseButtonClick(this, args);
            if (!args.Cancel)
            {
                RegionState = ADXRegionState.HiddenByUser;
                Hide();
            }
            return !args.Cancel;
        }

        internal bool OnSplitterMove(Size newRegionSize)
        {
            ADXSplitterMoveEventArgs args = new ADXSplitterMoveEventArgs(newRegionSize);
            if (ADXSplitterMove != null) ADXSplitterMove(this, args);
            return !args.Cancel;
        }
    }

    /// <summary>One task pane type: creates its pane on first show and docks it in Excel's window.</summary>
    public class ADXExcelTaskPanesCollectionItem
    {
        private readonly ADXAddinModule module;
        private readonly Type taskPaneClass;

        public ADXExcelTaskPanesCollectionItem(ADXAddinModule module, Type taskPaneClass)
        {
            this.module = module;
            this.taskPaneClass = taskPaneClass;
        }

        public ADXExcelAllowedDropPositions AllowedDropPositions { get; set; }
        public bool IsDragDropAllowed { get; set; }
        public bool IsHiddenStateAllowed { get; set; }
        public ADXExcelTaskPanePosition Position { get; set; }
        public ADXRegionBorderStyle RegionBorder { get; set; }
        public bool RestoreFromMinimizedState { get; set; }
        public bool CloseButton { get; set; }
        public int SplitterSize { get; set; }
        public ADXExcelTaskPane TaskPaneInstance { get; private set; }

        public void ShowTaskPane()
        {
            Excel.ExcelWindow window = Excel.ExcelWindow.Of(module.HostApplication as Excel.Application);
            if (TaskPaneInstance == null || TaskPaneInstance.IsDisposed)
            {
                ADXExcelTaskPane pane = (ADXExcelTaskPane)Activator.CreateInstance(taskPaneClass);
                pane.TopLevel = false;
                pane.FormBorderStyle = FormBorderStyle.None;
                pane.Dock = DockStyle.Fill;
                Control container = (Control)Activator.CreateInstance(pane.ContainerType);
                container.Dock = DockStyle.Fill;
                container.Controls.Add(pane);
                pane.ContainerControl = container;
                TaskPaneInstance = pane;
                if (window != null)
                {
                    pane.HostHandle = window.DockPane(this, pane, container);
                }
            }
            if (window != null)
            {
                window.ShowPaneRegion();
            }
            TaskPaneInstance.OnShown();
        }

        public void Hide()
        {
            if (TaskPaneInstance != null) TaskPaneInstance.Hide();
        }
    }
}
