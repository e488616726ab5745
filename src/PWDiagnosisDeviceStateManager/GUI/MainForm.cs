/*
 * Shows the device nodes of the current project in a tree grid and their protocols in a second
 * grid. The user ticks devices or protocols and starts one-shot or cyclic diagnosis reads through
 * the host's diagnosis interface. OnControlInitialise wires the diagnosis events and calls
 * RebuildNodesAndGrids, which replaces the Manager, fills both grids and restores the persisted
 * selection and sort. OnControlUnload cancels any update, unhooks the events and saves cycle time,
 * column layout, sort and window geometry to the registry. Manager and diagnosis events can arrive
 * off the UI thread, so each handler re-posts itself with BeginInvoke before touching controls.
 * Row styles, online icons and the hidden sort keys are all written by UpdateDsmNodeRowStyle,
 * which finds rows through the PWNode stored in Row.UserData.
 */
using C1.Win.C1FlexGrid;
using PWCommon;
using PWID;
using PWID.Classes;
using PWID.Enumerations;
using PWID.EventArgs;
using PWID.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using PWBaseAddin.BaseControls;
using PWDiagnosisDeviceStateManager.BusinessObjects;
using PWUtil5;


namespace PWDiagnosisDeviceStateManager.GUI
{
/// <summary>
/// The tree grid has a fixed row layout: row 0 holds the column titles, row 1 a zero-height dummy
/// root, and device rows start at row 2. Several members depend on this layout: SelectProjectNode,
/// UpdateDeviceStateSummary, Reset and Sort.
/// </summary>
public class MainForm : ctrlPWBaseAddinControl
{
    #region Enums

    /// <summary>
    /// Grid column indexes. SELECTED starts at 1 so (int)Columns.X can index cells directly. The
    /// names also serve as grid column names through Cols[Columns.X.ToString()], so the grid's
    /// columns must carry exactly these names. The three *_SORT columns hold numeric keys that
    /// replace STATUS, ONLINESTATE and ADDRESS when sorting.
    /// </summary>
    private enum Columns
    {
        SELECTED = 1,
        NAME,
        ADDRESS,
        ONLINESTATE,
        STATUS,
        TIMESTAMP,
        DEVICETYPE,
        ONLINESTATE_SORT,
        STATUS_SORT,
        ADDRESS_SORT
    }

    #endregion Enums


    #region Constants

    /// <summary>
    /// Offline rows use the same style name as normal rows, so a connected-offline device differs
    /// from an unconnected one only by its icon.
    /// </summary>
    private const string CSTYLE_OFFLINE          = "NORMAL";
    private const string CSTYLE_NORMAL           = "NORMAL";
    private const string CSTYLE_ONLINE           = "ONLINE";
    private const string CSTYLE_ONLINEHIGHLIGHT  = "ONLINEHIGHLIGHT";
    private const string CSTYLE_SCAN_HIGHLIGHT   = "SCANHIGHLIGHT";

    /// <summary>
    /// Indexes into mImageList, in the order set in InitializeComponent: 0 connected, 1 not
    /// connected, 2 unknown, 3 connected online, 4 the header icon. The values 3 and 1 are also
    /// written as ONLINESTATE_SORT keys.
    /// </summary>
    private const int mStateConnectedOffline = 0;
    private const int mStateNoConnection     = 1;
    private const int mStateUnknown          = 2;
    private const int mStateConnectedOnline  = 3;
    private const int mOnlineState           = 4;

    // row 1 contains dummy node
    private const int DUMMY_ROOT_NODE_ROW_INDEX = 1;
    // row 2 contains first real node
    private const int FIRST_NODE_ROW_INDEX = 2;
    // row with column titles
    private const int TITEL_BAR_ROW_INDEX = 0;

    /// <summary>
    /// Fallback column used by LoadSortSettings when the stored entry has an empty column name; if
    /// the grid has no such column, no sort is applied.
    /// </summary>
    private const string COL_SERIAL_NO_NAME = "Serial No";

    #endregion Constants


    #region Private fields

    private System.Windows.Forms.Panel panelButtons;
    private System.Windows.Forms.GroupBox groupBoxProtocols;
    private System.Windows.Forms.GroupBox groupBoxTreeDisplay;
    private C1.Win.C1FlexGrid.C1FlexGrid gridProtocols;
    private C1.Win.C1FlexGrid.C1FlexGrid gridTree;
    private System.Windows.Forms.GroupBox gbSelection;

    /// <summary>
    /// Set while a cyclic or one-shot update runs. A button click with its flag set requests
    /// cancellation instead of starting, and Diagnosis_DiagnosisUpdateEvent clears both flags.
    /// </summary>
    private bool mIsCyclicalScanActive = false;
    private bool mIsOneShotScanActive  = false;

    /// <summary>
    /// Image list to display online and scan state icon.
    /// </summary>
    private System.Windows.Forms.ImageList mImageList;
    private PWDiagnosisDeviceStateManager.BusinessObjects.PWNode mRootNode;
    private PWDiagnosisDeviceStateManager.BusinessObjects.Manager m_Manager;
    private bool[] m_UserFlags = new bool[5];
    /// <summary>
    /// True only while Manager_ReselectProtocol writes a protocol checkbox, so the resulting
    /// CellChanged refreshes the protocol list without calling SelectByProtocol again.
    /// </summary>
    private bool OnGoingReselection = false;

    private AddinBase m_Source = null;

    private System.Windows.Forms.ToolTip mToolTip;
    private System.Windows.Forms.Panel panelStatusBar;
    private System.Windows.Forms.StatusStrip statusStrip;

    /// <summary>
    /// Cycle statistics for the status strip, reset when a cyclic scan starts. Min starts at
    /// Double.MaxValue and Max at Double.MinValue so the first finished cycle replaces both.
    /// UpdateCycleTimeState shows 0.0 while they still hold these sentinels.
    /// </summary>
    private int m_CycleCount;
    private double m_CycleTimeRequired;
    private double m_CycleTimeRequiredMax = Double.MinValue;
    private double m_CycleTimeRequiredMin = Double.MaxValue;

    /// <summary>
    /// The time texts are format strings with {0} for seconds, while the count text is followed by
    /// the number. SetLanguage replaces all of them with localized versions.
    /// </summary>
    private string m_CycleCountText = "Count of completed cycles:";
    private string mCycleCountTooltip = "Total number of completed cycles";

    private string m_CycleTimeReallyRequiredText = "Last cycle time: {0} s";
    private string mCycleTimeReallyRequiredTooltip = "The time the last cycle consumed";

    private string m_CycleTimeMinText = "Shortest cycle time: {0} s";
    private string mCycleTimeMinTooltip = "The shortest time a cycle consumed";

    private string m_CycleTimeMaxText = "Longest cycle time: {0} s";
    private string mCycleTimeMaxTooltip = "The longest time a cycle consumed";

    /// <summary>
    /// Last sort column under its visible name (not the hidden *_SORT name), together with its
    /// order. Both are reapplied after each rebuild and saved on unload.
    /// </summary>
    private string mSortColumnName = String.Empty;
    private SortFlags mSortOrder = SortFlags.Ascending;

    /// <summary>
    /// Localized caption for the online-state column. It is kept in this field rather than on the
    /// column, whose header shows an icon, and the title bar context menu uses it as the item text.
    /// </summary>
    private string mOnlinStateColumnName = "Online state";

    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelCylceCount;
    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelLastCycleTime;
    private System.Windows.Forms.Panel panelMain;
    private System.Windows.Forms.Panel panelSubstructure;
    private System.Windows.Forms.Panel panelProtocolSection;
    private System.Windows.Forms.Panel panelGrids;
    private PWUtil5.ButtonLibrary.CommandButton bCloseShowStateView;
    private System.Windows.Forms.GroupBox groupBoxSummary;
    private System.Windows.Forms.PictureBox pictureBoxSummary;
    private System.Windows.Forms.Label labelSummary;
    private System.Windows.Forms.Panel panelBody;
    private PWUtil5.ButtonLibrary.CommandButton bSelectNone;
    private PWUtil5.ButtonLibrary.CommandButton bSelectAll;
    private List<PWDiagnosisDeviceStateManager.BusinessObjects.PWNode> mNodesToScanSorted = new List<PWDiagnosisDeviceStateManager.BusinessObjects.PWNode>();

    /// <summary>
    /// Lock taken by the style update and scan highlight methods. Monitor locks are reentrant, so
    /// the nested lock in UpdateDsmNodeRowStyle on the same thread does not block.
    /// </summary>
    private object mProtectUpdateOfConnectState = new object ();
    /// <summary>
    /// Grid row under the last mouse press, set by fgTree_MouseDown and read by the double-click
    /// handlers. It can be -1 or the title row when the press missed the node rows.
    /// </summary>
    private int mLastClickedRowIndex;

    /// <summary>
    /// Node of the last left-clicked device row. Scan highlighting deselects that row so the
    /// selection color does not cover the highlight, and SelectLastClickedNode restores the
    /// selection after a scan.
    /// </summary>
    private PWDiagnosisDeviceStateManager.BusinessObjects.PWNode mLastClickedNode;

    private string mLastClickedNodeStyleName = string.Empty;
    /// <summary>
    /// Set when UiTypInfo carries the menu-load marker. The Manager then gets null as its root
    /// node, and no select-all happens when no persisted selection exists.
    /// </summary>
    private bool m_IsStartedViaMenuView = false;
    private System.Windows.Forms.GroupBox gbAction;
    private PWUtil5.ButtonLibrary.CommandButton bReadDeviceState;
    private System.Windows.Forms.Label labelCycicalSeconds;
    private System.Windows.Forms.NumericUpDown numericUpDown;
    private PWUtil5.ButtonLibrary.CommandButton bReadDeviceStateCyclical;

    private IPACTwareKernel m_PWBO = null;
    private IPACTwareDiagnosis m_Diagnosis = null;
    private ToolStripStatusLabel toolStripStatusLabelMinCycleTime;
    private ToolStripStatusLabel toolStripStatusLabelMaxCycleTime;
    /// <summary>
    /// Design-time font scale of 6 x 13. UpdateAutoScrollMinSizeToCurrentFontScaling overwrites
    /// both fields with the ratio of the current scale to these values.
    /// </summary>
    private float mCurrentAutoScaleDimensionsFactorXAtDesignTime = 6.0F;
    private float mCurrentAutoScaleDimensionsFactorYAtDesignTime = 13.0F;
    private System.ComponentModel.IContainer components = null;


    #endregion Private fields


    #region Public methods

    /// <summary>
    /// Wires the grid events the designer does not set, derives the bold styles, and puts the
    /// online icon (image 4) into the ONLINESTATE header instead of text. Failures while setting
    /// styles or the header icon are swallowed so construction continues.
    /// </summary>
    public MainForm()
    {
        this.InitializeComponent();

        // Setting Font raises OnFontChanged, which rebuilds the bold styles from the new normal
        // font.
        this.Font = new System.Drawing.Font(SystemInformation.MenuFont, FontStyle.Regular);

        gridTree.BeforeDoubleClick   += new BeforeMouseDownEventHandler(this.gridTree_BeforeDoubleClick);
        gridTree.BeforeSort          += new SortColEventHandler(this.gridTree_BeforeSort);
        gridTree.AfterSort           += new SortColEventHandler(this.gridTree_AfterSort);

        try
        {
            gridTree.Enter += new EventHandler(this.gridTree_Enter);
            gridTree.Leave += new EventHandler(this.gridTree_Leave);

            this.SetOnlineStylesToFlexGrid();
            
            this.gridTree.SetCellImage(TITEL_BAR_ROW_INDEX, this.gridTree.Cols[Columns.ONLINESTATE.ToString()].Index, mImageList.Images[mOnlineState]);
        }
        catch(Exception)
        {
        }

        // Starts with the grey inactive highlight because the grid has no focus yet. This first
        // call also saves the untouched Highlight style as the original.
        this.ChangeHighlightStyle(false);

        // set descriptor
        this.SetPACTwareDescriptor("{98987B39-E17C-417e-9EEA-BFE64EF0798D}", "");

        // icon
        this.Icon = new System.Drawing.Icon(this.GetType(), "MONITOR.ICO");
    }

    #endregion Public methods


    #region Private methods

    /// <summary>
    /// Disposes the designer-owned components, such as the image list and tooltip, before the base
    /// control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-generated layout; most properties come from the resource file through
    /// ApplyResources. The numericUpDown range fixes the cycle time at 1 to 99999 seconds, and the
    /// image list key order fixes the mState* indexes.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
        this.panelButtons = new System.Windows.Forms.Panel();
        this.bCloseShowStateView = new PWUtil5.ButtonLibrary.CommandButton();
        this.gbSelection = new System.Windows.Forms.GroupBox();
        this.bSelectNone = new PWUtil5.ButtonLibrary.CommandButton();
        this.bSelectAll = new PWUtil5.ButtonLibrary.CommandButton();
        this.groupBoxSummary = new System.Windows.Forms.GroupBox();
        this.pictureBoxSummary = new System.Windows.Forms.PictureBox();
        this.labelSummary = new System.Windows.Forms.Label();
        this.gbAction = new System.Windows.Forms.GroupBox();
        this.bReadDeviceStateCyclical = new PWUtil5.ButtonLibrary.CommandButton();
        this.labelCycicalSeconds = new System.Windows.Forms.Label();
        this.numericUpDown = new System.Windows.Forms.NumericUpDown();
        this.bReadDeviceState = new PWUtil5.ButtonLibrary.CommandButton();
        this.groupBoxProtocols = new System.Windows.Forms.GroupBox();
        this.gridProtocols = new C1.Win.C1FlexGrid.C1FlexGrid();
        this.groupBoxTreeDisplay = new System.Windows.Forms.GroupBox();
        this.gridTree = new C1.Win.C1FlexGrid.C1FlexGrid();
        this.mImageList = new System.Windows.Forms.ImageList(this.components);
        this.mToolTip = new System.Windows.Forms.ToolTip(this.components);
        this.panelStatusBar = new System.Windows.Forms.Panel();
        this.statusStrip = new System.Windows.Forms.StatusStrip();
        this.toolStripStatusLabelCylceCount = new System.Windows.Forms.ToolStripStatusLabel();
        this.toolStripStatusLabelLastCycleTime = new System.Windows.Forms.ToolStripStatusLabel();
        this.toolStripStatusLabelMinCycleTime = new System.Windows.Forms.ToolStripStatusLabel();
        this.toolStripStatusLabelMaxCycleTime = new System.Windows.Forms.ToolStripStatusLabel();
        this.panelMain = new System.Windows.Forms.Panel();
        this.panelBody = new System.Windows.Forms.Panel();
        this.panelGrids = new System.Windows.Forms.Panel();
        this.panelSubstructure = new System.Windows.Forms.Panel();
        this.panelProtocolSection = new System.Windows.Forms.Panel();
        this.panelButtons.SuspendLayout();
        this.gbSelection.SuspendLayout();
        this.groupBoxSummary.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSummary)).BeginInit();
        this.gbAction.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).BeginInit();
        this.groupBoxProtocols.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.gridProtocols)).BeginInit();
        this.groupBoxTreeDisplay.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.gridTree)).BeginInit();
        this.panelStatusBar.SuspendLayout();
        this.statusStrip.SuspendLayout();
        this.panelMain.SuspendLayout();
        this.panelBody.SuspendLayout();
        this.panelGrids.SuspendLayout();
        this.panelSubstructure.SuspendLayout();
        this.panelProtocolSection.SuspendLayout();
        this.SuspendLayout();
        // 
        // panelButtons
        // 
        this.panelButtons.Controls.Add(this.bCloseShowStateView);
        this.panelButtons.Controls.Add(this.gbSelection);
        this.panelButtons.Controls.Add(this.groupBoxSummary);
        this.panelButtons.Controls.Add(this.gbAction);
        resources.ApplyResources(this.panelButtons, "panelButtons");
        this.panelButtons.Name = "panelButtons";
        // 
        // bCloseShowStateView
        // 
        resources.ApplyResources(this.bCloseShowStateView, "bCloseShowStateView");
        this.bCloseShowStateView.Name = "bCloseShowStateView";
        this.bCloseShowStateView.UseVisualStyleBackColor = true;
        this.bCloseShowStateView.Click += new System.EventHandler(this.bCloseShowStateView_Click);
        // 
        // gbSelection
        // 
        resources.ApplyResources(this.gbSelection, "gbSelection");
        this.gbSelection.Controls.Add(this.bSelectNone);
        this.gbSelection.Controls.Add(this.bSelectAll);
        this.gbSelection.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.gbSelection.Name = "gbSelection";
        this.gbSelection.TabStop = false;
        // 
        // bSelectNone
        // 
        resources.ApplyResources(this.bSelectNone, "bSelectNone");
        this.bSelectNone.Name = "bSelectNone";
        this.bSelectNone.Click += new System.EventHandler(this.bSelectNone_Click);
        // 
        // bSelectAll
        // 
        resources.ApplyResources(this.bSelectAll, "bSelectAll");
        this.bSelectAll.Name = "bSelectAll";
        this.bSelectAll.Click += new System.EventHandler(this.bSelectAll_Click);
        // 
        // groupBoxSummary
        // 
        resources.ApplyResources(this.groupBoxSummary, "groupBoxSummary");
        this.groupBoxSummary.Controls.Add(this.pictureBoxSummary);
        this.groupBoxSummary.Controls.Add(this.labelSummary);
        this.groupBoxSummary.Name = "groupBoxSummary";
        this.groupBoxSummary.TabStop = false;
        // 
        // pictureBoxSummary
        // 
        resources.ApplyResources(this.pictureBoxSummary, "pictureBoxSummary");
        this.pictureBoxSummary.Name = "pictureBoxSummary";
        this.pictureBoxSummary.TabStop = false;
        // 
        // labelSummary
        // 
        resources.ApplyResources(this.labelSummary, "labelSummary");
        this.labelSummary.Name = "labelSummary";
        // 
        // gbAction
        // 
        resources.ApplyResources(this.gbAction, "gbAction");
        this.gbAction.Controls.Add(this.bReadDeviceStateCyclical);
        this.gbAction.Controls.Add(this.labelCycicalSeconds);
        this.gbAction.Controls.Add(this.numericUpDown);
        this.gbAction.Controls.Add(this.bReadDeviceState);
        this.gbAction.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.gbAction.Name = "gbAction";
        this.gbAction.TabStop = false;
        // 
        // bReadDeviceStateCyclical
        // 
        resources.ApplyResources(this.bReadDeviceStateCyclical, "bReadDeviceStateCyclical");
        this.bReadDeviceStateCyclical.Name = "bReadDeviceStateCyclical";
        this.bReadDeviceStateCyclical.Click += new System.EventHandler(this.bReadDeviceStateCyclical_Click);
        // 
        // labelCycicalSeconds
        // 
        resources.ApplyResources(this.labelCycicalSeconds, "labelCycicalSeconds");
        this.labelCycicalSeconds.Name = "labelCycicalSeconds";
        // 
        // numericUpDown
        // 
        resources.ApplyResources(this.numericUpDown, "numericUpDown");
        this.numericUpDown.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
        this.numericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
        this.numericUpDown.Name = "numericUpDown";
        this.numericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
        // 
        // bReadDeviceState
        // 
        resources.ApplyResources(this.bReadDeviceState, "bReadDeviceState");
        this.bReadDeviceState.Name = "bReadDeviceState";
        this.bReadDeviceState.Click += new System.EventHandler(this.bReadDeviceState_Click);
        // 
        // groupBoxProtocols
        // 
        this.groupBoxProtocols.Controls.Add(this.gridProtocols);
        resources.ApplyResources(this.groupBoxProtocols, "groupBoxProtocols");
        this.groupBoxProtocols.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.groupBoxProtocols.Name = "groupBoxProtocols";
        this.groupBoxProtocols.TabStop = false;
        // 
        // gridProtocols
        // 
        resources.ApplyResources(this.gridProtocols, "gridProtocols");
        this.gridProtocols.ExtendLastCol = true;
        this.gridProtocols.HighLight = C1.Win.C1FlexGrid.HighLightEnum.WithFocus;
        this.gridProtocols.Name = "gridProtocols";
        this.gridProtocols.Rows.DefaultSize = 17;
        this.gridProtocols.CellChanged += new C1.Win.C1FlexGrid.RowColEventHandler(this.gridProtocols_CellChanged);
        // 
        // groupBoxTreeDisplay
        // 
        this.groupBoxTreeDisplay.Controls.Add(this.gridTree);
        resources.ApplyResources(this.groupBoxTreeDisplay, "groupBoxTreeDisplay");
        this.groupBoxTreeDisplay.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.groupBoxTreeDisplay.Name = "groupBoxTreeDisplay";
        this.groupBoxTreeDisplay.TabStop = false;
        // 
        // gridTree
        // 
        resources.ApplyResources(this.gridTree, "gridTree");
        this.gridTree.ExtendLastCol = true;
        this.gridTree.FocusRect = C1.Win.C1FlexGrid.FocusRectEnum.None;
        this.gridTree.Name = "gridTree";
        this.gridTree.Rows.DefaultSize = 17;
        this.gridTree.SelectionMode = C1.Win.C1FlexGrid.SelectionModeEnum.Row;
        this.gridTree.CellChanged += new C1.Win.C1FlexGrid.RowColEventHandler(this.fgTree_CellChanged);
        this.gridTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.fgTree_MouseDown);
        this.gridTree.MouseMove += new System.Windows.Forms.MouseEventHandler(this.fgTree_MouseMove);
        // 
        // mImageList
        // 
        this.mImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mImageList.ImageStream")));
        this.mImageList.TransparentColor = System.Drawing.Color.Transparent;
        this.mImageList.Images.SetKeyName(0, "Connected.bmp");
        this.mImageList.Images.SetKeyName(1, "NotConnected.bmp");
        this.mImageList.Images.SetKeyName(2, "Unkown.ico");
        this.mImageList.Images.SetKeyName(3, "ConnectedOnline.bmp");
        this.mImageList.Images.SetKeyName(4, "connect16.ico");
        // 
        // panelStatusBar
        // 
        this.panelStatusBar.Controls.Add(this.statusStrip);
        resources.ApplyResources(this.panelStatusBar, "panelStatusBar");
        this.panelStatusBar.Name = "panelStatusBar";
        // 
        // statusStrip
        // 
        this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelCylceCount,
            this.toolStripStatusLabelLastCycleTime,
            this.toolStripStatusLabelMinCycleTime,
            this.toolStripStatusLabelMaxCycleTime});
        resources.ApplyResources(this.statusStrip, "statusStrip");
        this.statusStrip.Name = "statusStrip";
        this.statusStrip.ShowItemToolTips = true;
        // 
        // toolStripStatusLabelCylceCount
        // 
        this.toolStripStatusLabelCylceCount.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
        this.toolStripStatusLabelCylceCount.Name = "toolStripStatusLabelCylceCount";
        resources.ApplyResources(this.toolStripStatusLabelCylceCount, "toolStripStatusLabelCylceCount");
        // 
        // toolStripStatusLabelLastCycleTime
        // 
        this.toolStripStatusLabelLastCycleTime.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
        this.toolStripStatusLabelLastCycleTime.Name = "toolStripStatusLabelLastCycleTime";
        resources.ApplyResources(this.toolStripStatusLabelLastCycleTime, "toolStripStatusLabelLastCycleTime");
        // 
        // toolStripStatusLabelMinCycleTime
        // 
        this.toolStripStatusLabelMinCycleTime.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
        this.toolStripStatusLabelMinCycleTime.Name = "toolStripStatusLabelMinCycleTime";
        resources.ApplyResources(this.toolStripStatusLabelMinCycleTime, "toolStripStatusLabelMinCycleTime");
        // 
        // toolStripStatusLabelMaxCycleTime
        // 
        this.toolStripStatusLabelMaxCycleTime.Name = "toolStripStatusLabelMaxCycleTime";
        resources.ApplyResources(this.toolStripStatusLabelMaxCycleTime, "toolStripStatusLabelMaxCycleTime");
        // 
        // panelMain
        // 
        resources.ApplyResources(this.panelMain, "panelMain");
        this.panelMain.Controls.Add(this.panelBody);
        this.panelMain.Controls.Add(this.panelStatusBar);
        this.panelMain.Name = "panelMain";
        // 
        // panelBody
        // 
        resources.ApplyResources(this.panelBody, "panelBody");
        this.panelBody.Controls.Add(this.panelGrids);
        this.panelBody.Controls.Add(this.panelButtons);
        this.panelBody.Name = "panelBody";
        // 
        // panelGrids
        // 
        this.panelGrids.Controls.Add(this.panelSubstructure);
        this.panelGrids.Controls.Add(this.panelProtocolSection);
        resources.ApplyResources(this.panelGrids, "panelGrids");
        this.panelGrids.Name = "panelGrids";
        // 
        // panelSubstructure
        // 
        this.panelSubstructure.Controls.Add(this.groupBoxTreeDisplay);
        resources.ApplyResources(this.panelSubstructure, "panelSubstructure");
        this.panelSubstructure.Name = "panelSubstructure";
        // 
        // panelProtocolSection
        // 
        this.panelProtocolSection.Controls.Add(this.groupBoxProtocols);
        resources.ApplyResources(this.panelProtocolSection, "panelProtocolSection");
        this.panelProtocolSection.Name = "panelProtocolSection";
        // 
        // MainForm
        // 
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.panelMain);
        this.Name = "MainForm";
        this.panelButtons.ResumeLayout(false);
        this.panelButtons.PerformLayout();
        this.gbSelection.ResumeLayout(false);
        this.groupBoxSummary.ResumeLayout(false);
        this.groupBoxSummary.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSummary)).EndInit();
        this.gbAction.ResumeLayout(false);
        this.gbAction.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).EndInit();
        this.groupBoxProtocols.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.gridProtocols)).EndInit();
        this.groupBoxTreeDisplay.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.gridTree)).EndInit();
        this.panelStatusBar.ResumeLayout(false);
        this.panelStatusBar.PerformLayout();
        this.statusStrip.ResumeLayout(false);
        this.statusStrip.PerformLayout();
        this.panelMain.ResumeLayout(false);
        this.panelBody.ResumeLayout(false);
        this.panelGrids.ResumeLayout(false);
        this.panelSubstructure.ResumeLayout(false);
        this.panelProtocolSection.ResumeLayout(false);
        this.ResumeLayout(false);

    }

    /// <summary>
    /// Writes the four status strip texts from the cycle fields, each formatted with one decimal.
    /// Example: after cycles of 1.2 s and 3.4 s the labels show count 2, last 3.4, shortest 1.2 and
    /// longest 3.4. Before any cycle has finished, the min and max sentinels are shown as 0.0.
    /// </summary>
    private void UpdateCycleTimeState()
    {
        double lMinMax = 0.0;

        toolStripStatusLabelLastCycleTime.Text  = String.Format(m_CycleTimeReallyRequiredText, m_CycleTimeRequired.ToString(@"F1"));
        toolStripStatusLabelCylceCount.Text = m_CycleCountText + " " + m_CycleCount.ToString();

        lMinMax = m_CycleTimeRequiredMin;
        if (lMinMax == Double.MaxValue)
        {
            lMinMax = 0.0;
        }
        toolStripStatusLabelMinCycleTime.Text = String.Format(m_CycleTimeMinText, lMinMax.ToString(@"F1"));

        lMinMax = m_CycleTimeRequiredMax;
        if (lMinMax == Double.MinValue)
        {
            lMinMax = 0.0;
        }
        toolStripStatusLabelMaxCycleTime.Text = String.Format(m_CycleTimeMaxText, lMinMax.ToString(@"F1"));
    }

    /// <summary>
    /// Reads the cycle time in seconds from the machine-wide add-in key, defaulting to 1.0 when the
    /// value is absent. Convert.ToDecimal turns a stored string such as "5" into 5.
    /// </summary>
    private decimal ReadCyleTimeFromRegistry()
    {
        decimal defaultCycleTime = 1.0m;

        return Convert.ToDecimal( clsRegistry.GetRegValue(Microsoft.Win32.Registry.LocalMachine, "Software\\PACTware\\PACTware 4.0\\", @"PWADDIN\{90466FF6-06FC-4594-A9F2-7031560E49A3}", "CycleTime", defaultCycleTime) );
    }

    /// <summary>
    /// Places the summary icon 2 pixels right of the label's end and 2 pixels above its top, in
    /// groupBoxSummary coordinates. Example: a label at (10, 20) with width 150 puts the icon at
    /// (162, 18). It is called after the summary text changes so the icon follows the label's
    /// current width.
    /// </summary>
    private void AdjustSummaryPictureBoxPosition()
    {
        int lLocationX = (labelSummary.Location.X + labelSummary.Width) + 2;
        int lLocationY = labelSummary.Location.Y - 2;
        // position relative to groupBoxSummary !
        pictureBoxSummary.Location = new Point(lLocationX, lLocationY);
    }

    /// <summary>
    /// Derives bold fonts for the online, online-highlight and scan-highlight styles from the
    /// current NORMAL font. OnFontChanged calls it again so these styles follow font changes.
    /// </summary>
    private void SetOnlineStylesToFlexGrid()
    {
        this.gridTree.Styles[CSTYLE_ONLINE].Font          = new Font(this.gridTree.Styles[CSTYLE_NORMAL].Font, System.Drawing.FontStyle.Bold);
        this.gridTree.Styles[CSTYLE_ONLINEHIGHLIGHT].Font = new Font(this.gridTree.Styles[CSTYLE_NORMAL].Font, System.Drawing.FontStyle.Bold);
        this.gridTree.Styles[CSTYLE_SCAN_HIGHLIGHT].Font  = new Font(this.gridTree.Styles[CSTYLE_NORMAL].Font, System.Drawing.FontStyle.Bold);
    }

    /// <summary>
    /// Swaps the grid's Highlight colors between two saved styles. _HighlightOriginal is copied
    /// once, on the first call, while Highlight is still unmodified. _HighlightInactive is a grey
    /// variant created once. Enter passes true and Leave passes false, so selected rows turn grey
    /// while the tree has no focus. Only colors and border are copied into Styles.Highlight; the
    /// two saved styles never change.
    /// </summary>
    private void ChangeHighlightStyle(bool activated)
    {
        try
        {
            if (!this.gridTree.Styles.Contains("_HighlightOriginal"))
            {
                this.gridTree.Styles.Add("_HighlightOriginal", this.gridTree.Styles.Highlight);
            }

            if (!this.gridTree.Styles.Contains("_HighlightInactive"))
            {
                CellStyle cs = this.gridTree.Styles.Add("_HighlightInactive", this.gridTree.Styles.Highlight);

                cs.BackColor        = SystemColors.Control;
                cs.ForeColor        = SystemColors.WindowText;
                cs.Border.Color     = SystemColors.ControlLightLight;
                cs.Border.Direction = BorderDirEnum.Vertical;
            }

            CellStyle style = activated ? this.gridTree.Styles["_HighlightOriginal"] : this.gridTree.Styles["_HighlightInactive"];

            this.gridTree.Styles.Highlight.BackColor          = style.BackColor;
            this.gridTree.Styles.Highlight.ForeColor          = style.ForeColor;
            this.gridTree.Styles.Highlight.Border.Color       = style.Border.Color;
            this.gridTree.Styles.Highlight.Border.Direction   = style.Border.Direction;
        }
        catch(Exception exc)
        {
            PWDebug.ShowException(exc);
        }
    }

    /// <summary>
    /// Lets gridTree_BeforeDoubleClick post EditNode with a row index through BeginInvoke.
    /// </summary>
    private delegate void EditNodeDelegate(int row);

    /// <summary>
    /// Opens the host's settings interface for the project node stored on the given row. Rows
    /// without a PWNode, such as the title and dummy root rows, do nothing.
    /// </summary>
    private void EditNode(int row)
    {
        PWNode n = this.gridTree.Rows[row].UserData as PWNode;
        if(n != null)
        {
            this.m_Source.UIKernel.Action.DoProjectNodeAction(clsGuid.GetGuid(), n.ProjectNode, PACTwareEnumUserinterfaceType.Settings, string.Empty);
        }
    }

    /// <summary>
    /// Sorts one parent at a time, because FlexGrid node sorting only reorders siblings. A parent's
    /// children are sorted only when the row right after it holds a Device PWNode. Example: three
    /// device children with ADDRESS_SORT keys 12, 3 and -1 are ordered -1, 3, 12 when ascending.
    /// </summary>
    private void Sort(string colName, SortFlags order, C1.Win.C1FlexGrid.C1FlexGrid flexGrid)
    {
        mSortColumnName = colName;
        mSortOrder      = order;

        // The mapping happens after the fields are stored, so mSortColumnName keeps the visible
        // name that the header glyph and the saved settings use.
        colName = this.GetSortColumnName(colName);

        int col = flexGrid.Cols[colName].Index;

        for(int i = DUMMY_ROOT_NODE_ROW_INDEX; i < flexGrid.Rows.Count; i++)
        {
            // flexgrid node sort can only sort within a same parent node.
            if (flexGrid.Rows[i].Node.Children > 0)
            {
                Row lRow = flexGrid.Rows[i+1];
                if (lRow != null)
                {
                    PWNode node = lRow.UserData as PWNode;
                    if (node != null && node.ProjectNode != null && node.ProjectNode.NodeTyp == PACTwareEnumProjectNodeTyp.Device)
                    {
                        flexGrid.Rows[i].Node.Sort(order, col, col);
                    }
                }
            }
        }

        // make sure that the current row is visible
        if (flexGrid.RowSel > 0)
        {
            flexGrid.Rows[flexGrid.RowSel].Node.EnsureVisible();
        }
    }

    /// <summary>
    /// Maps STATUS, ONLINESTATE and ADDRESS to hidden columns with numeric keys: diagnosis state,
    /// online sort key and numeric address. Any other name is returned unchanged.
    /// </summary>
    private string GetSortColumnName( string colName )
    {
        // use hidden sort columns
        if (colName == Columns.STATUS.ToString())
        {
            return Columns.STATUS_SORT.ToString();
        }
        if (colName == Columns.ONLINESTATE.ToString())
        {
            return Columns.ONLINESTATE_SORT.ToString();
        }
        if (colName == Columns.ADDRESS.ToString())
        {
            return Columns.ADDRESS_SORT.ToString();
        }
        return colName;
    }

    /// <summary>
    /// Discards the current Manager and rebuilds both grids from a new one. Off the UI thread it
    /// posts itself with BeginInvoke and returns at once, so the grids are not yet rebuilt when
    /// such a call returns. Order matters: the old Manager and the node event handlers are removed
    /// before the new Manager is subscribed. The tree is built before the persisted selection is
    /// loaded and sort indexes are taken from row positions. Sort and summary run last, on the
    /// finished rows.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Literale nicht als lokalisierte Parameter übergeben", Justification = "<Ausstehend>")]
    [SuppressMessage("Microsoft.Usage", "CA1806:Rückgabewerte überprüfen", MessageId = "System.Int32.TryParse(System.String,System.Int32@)", Justification = "<Ausstehend>")]
    public void RebuildNodesAndGrids()
    {
        PWDebug.TraceIn();

        if (this.InvokeRequired)
        {
            BeginInvoke((MethodInvoker)this.RebuildNodesAndGrids);
            // view will be recalled after returning presumably.

            return;
        }

        this.Cursor = Cursors.WaitCursor;

        try
        {
            this.SuspendLayout();

            this.RememberSelectedNodesAndUnregisterEvents();

            // When opened from the menu, the Manager receives null as its root node; otherwise it
            // receives the root node stored on the add-in source.
            this.m_Manager = new PWDiagnosisDeviceStateManager.BusinessObjects.Manager (this.m_Source, this.m_Source.PWBO
                                                                                       ,(this.m_IsStartedViaMenuView ? null : this.m_Source.RootNode));
            this.m_Manager.DoRefreshEvent               += new PWDiagnosisDeviceStateManager.BusinessObjects.Manager.RefreshNecessaryHandler                (this.Manager_DoRefreshEvent);
            this.m_Manager.ReselectProtocolEvent        += new PWDiagnosisDeviceStateManager.BusinessObjects.Manager.ReselectProtocolHandler               (this.Manager_ReselectProtocol);
            this.m_Manager.BeforeStartDiagnosisUpdateEvent += new PWDiagnosisDeviceStateManager.BusinessObjects.Manager.BeforeStartDiagnosisUpdateDelegate (this.Manager_BeforeStartDiagnosisUpdate);
            this.mRootNode = this.m_Manager.RootNode;

            // create Tree with PROTOCOL-information
            this.gridProtocols.Rows.Count = 1;
            // ListBox mode lets several rows be selected at the same time.
            this.gridProtocols.SelectionMode = SelectionModeEnum.ListBox;
            
            // create Tree with TOPOLOGY-information
            this.gridTree.Rows.Count = 1;
            this.gridTree.SelectionMode = SelectionModeEnum.ListBox;
            // The tree lines and expand buttons are drawn in the NAME column.
            this.gridTree.Tree.Column = (int)Columns.NAME;

            // CellChanged is detached while rows are added, so writing false into each new
            // SELECTED cell does not push protocol selections to the Manager.
            this.gridProtocols.CellChanged -= new C1.Win.C1FlexGrid.RowColEventHandler(this.gridProtocols_CellChanged);
            foreach (PACTwareProtocol lProtocol in this.m_Manager.CollectedProtocols)
            {
                int line = this.gridProtocols.Rows.Count;
                
                this.gridProtocols.Rows.Add().UserData = lProtocol;
                
                this.gridProtocols[line, (int) Columns.SELECTED] = false;
                this.gridProtocols[line, (int) Columns.NAME    ] = lProtocol.Name;
            }
            this.gridProtocols.CellChanged += new C1.Win.C1FlexGrid.RowColEventHandler(this.gridProtocols_CellChanged);

            // Starting at row 1 makes ShowTree insert the hidden dummy root first and then append
            // device rows after it.
            this.ShowTree(this.mRootNode, DUMMY_ROOT_NODE_ROW_INDEX, 0);

            this.LoadSelectedNodesAndRegisterManagerEvents();

            // Reapplies the last user sort, because the fresh rows are in tree order.
            if (!String.IsNullOrEmpty(this.mSortColumnName))
            {
                this.Sort(this.mSortColumnName, this.mSortOrder, this.gridTree);
            }

            this.UpdateDeviceStateSummary();
            
            this.gridProtocols.AutoSizeRows();
            this.gridTree.AutoSizeRows();

            this.ResumeLayout(false);
        }
        finally
        {
            this.Cursor = this.DefaultCursor;
        }


        PWDebug.TraceOut();
    }

    /// <summary>
    /// Rebuilds, then marks the node with the given id as selected. This happens only when the
    /// project still has a node with that id and the new Manager knows it. Off the UI thread it
    /// posts itself with the id and returns.
    /// </summary>
    public void RebuildNodesAndGrids(string nodeIdToSelect)
    {
        PWDebug.TraceIn();

        if (this.InvokeRequired)
        {
            this.BeginInvoke(new Action<string>(this.RebuildNodesAndGrids), new object[]{nodeIdToSelect});
            return;
        }

        this.Cursor = Cursors.WaitCursor;

        try
        {
            this.RebuildNodesAndGrids();

            if (this.m_Source.PWBO.Project.GetProjectNode(nodeIdToSelect) != null)
            {
                PWNode lNode = this.m_Manager.GetNode(nodeIdToSelect);
                if (lNode != null)
                {
                    lNode.Selected = true;
                }
            }
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// Lets the current Manager save its data. Does nothing before the first rebuild or after
    /// unload has released the Manager.
    /// </summary>
    public void SavePersistentData()
    {
        if(this.m_Manager != null)
        {
            this.m_Manager.SavePersistentData();
        }
    }

    public bool ShowStateViewAddin { get; private set; }

    /// <summary>
    /// Runs after OnControlInitialise has built the grids. It reloads the persisted node selection,
    /// then restores window geometry, the column layout of both grids and the tree's sort. Row
    /// heights and the summary are refreshed after that, and the scroll size is scaled to the
    /// current font.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad (e);

        this.SuspendLayout();

        this.LoadSelectedNodesAndRegisterManagerEvents();

        this.LoadDeviceStateManagerLayout();
        this.LoadGridLayout(this.gridProtocols, "{B5B44029-9F4A-432f-8D5A-92A09DB9520E}");
        this.LoadGridLayout(this.gridTree,      "{DA61887A-D21F-4312-94F9-051AC421EABE}");
        this.LoadSortSettings(this.gridTree,    "{DA61887A-D21F-4312-94F9-051AC421EABE}");
        
        this.gridProtocols.AutoSizeRows();
        this.gridTree.AutoSizeRows();

        this.UpdateDeviceStateSummary();

        this.UpdateAutoScrollMinSizeToCurrentFontScaling();

        this.ResumeLayout(false);
    }

    /// <summary>
    /// Exceptions from rebuilding the bold styles are swallowed, so a font change never fails here.
    /// </summary>
    protected override void OnFontChanged(System.EventArgs e)
    {
        base.OnFontChanged (e);

        try
        {
            this.SetOnlineStylesToFlexGrid();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Host entry point. It caches the add-in source, kernel and diagnosis objects, records the
    /// parent window id on the source and subscribes to both diagnosis events. It then builds the
    /// grids, applies localized texts, sets the role flags and loads the cycle time. Any exception
    /// is reported and the method returns false; steps already done, such as the event
    /// subscriptions, stay in place.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Literale nicht als lokalisierte Parameter übergeben", Justification = "<Ausstehend>")]
    protected override bool OnControlInitialise()
    {
        bool lSuccessfullyCompleted = false;

        try
        {
            PWDebug.TraceIn();

            this.m_Source = (AddinBase)this.SourceObject;
            this.m_PWBO = this.m_Source.PWBO;
            this.m_Diagnosis = this.m_PWBO.Diagnosis;

            // The source keeps this window's id; OnControlUnload clears it again.
            this.m_Source.DeviceStateManagerWndId = this.ControlParent.Id;
            if (this.UiTypInfo == "###PWDIAGNOSTICSCANPLUGINLOADVIAVIEMENU###")
            {
                this.m_IsStartedViaMenuView = true;
            }
            
            this.m_Diagnosis.DiagnosisUpdateEvent          += new EventHandler<PWID.EventArgs.PACTwareEventActionDiagnosisUpdateArgs>(this.Diagnosis_DiagnosisUpdateEvent);
            this.m_Diagnosis.DiagnosisUpdateCycleFinishedEvent += new EventHandler<PWID.EventArgs.PACTwareEventActionUpdateCyleFinishArgs>(this.Diagnosis_DiagnosisUpdateCycleFinishedEvent);
            // The state view button is enabled only if that add-in is loaded at this moment. The
            // click handler checks again and shows a message if the add-in is gone.
            this.bCloseShowStateView.Enabled = this.m_Source.UIKernel.GetAddin("{C8AC2041-0BCB-4268-84CE-E226F7734521}") != null;

            this.RebuildNodesAndGrids();

            this.SetLanguage();

            // The flags depend on the role enum's numeric order, so a higher role also sets every
            // lower flag. Example: a maintenance role sets flags 0 and 1 and leaves 2 to 4 false.
            this.m_UserFlags [0] = m_Source.PWBO.UserRole >= PACTwareEnumUserRole.RoleOperator;
            this.m_UserFlags [1] = m_Source.PWBO.UserRole >= PACTwareEnumUserRole.RoleMaintenance;
            this.m_UserFlags [2] = m_Source.PWBO.UserRole >= PACTwareEnumUserRole.RoleEngineer;
            this.m_UserFlags [3] = m_Source.PWBO.UserRole >= PACTwareEnumUserRole.RoleAdministrator;
            this.m_UserFlags [4] = m_Source.PWBO.UserRole >= PACTwareEnumUserRole.RoleSystemManager;

            // A registry value outside 1 to 99999 throws when assigned here. The catch reports it
            // and the method returns false, although the grids are already built.
            numericUpDown.Value = this.ReadCyleTimeFromRegistry();

            this.AdjustSummaryPictureBoxPosition();

            lSuccessfullyCompleted = true;

            PWDebug.TraceOut();
        }
        catch(Exception lException)
        {
            PWDebug.ShowException (lException);
        }

        return lSuccessfullyCompleted;
    }

    /// <summary>
    /// Cancels any running diagnosis update and removes the diagnosis handlers first. It then
    /// disposes the Manager, saves cycle time, layouts and sort, and clears the window id and root
    /// node on the source. The whole block is skipped when m_Source is null, so a second unload
    /// only calls the base.
    /// </summary>
    protected override bool OnControlUnload()
    {
        bool lSuccessfullyCompleted = false;

        try
        {
            PWDebug.TraceIn();

            if(this.m_Source != null)
            {
                this.m_Diagnosis.BeginCancelDiagnosisUpdate(clsGuid.GetGuid());
                this.m_Diagnosis.DiagnosisUpdateEvent -= new EventHandler<PWID.EventArgs.PACTwareEventActionDiagnosisUpdateArgs>(this.Diagnosis_DiagnosisUpdateEvent);
                this.m_Diagnosis.DiagnosisUpdateCycleFinishedEvent -= new EventHandler<PWID.EventArgs.PACTwareEventActionUpdateCyleFinishArgs>(this.Diagnosis_DiagnosisUpdateCycleFinishedEvent);

                this.RememberSelectedNodesAndUnregisterEvents();

                this.SaveCycleTimeToRegistry();
                this.SaveLayoutAndSortSettingsToRegistry();

                this.m_Source.DeviceStateManagerWndId = string.Empty;
                this.m_Source.RootNode = null;

                this.m_Source = null;
                this.m_Diagnosis = null;
                this.m_PWBO = null;
            }

            lSuccessfullyCompleted = base.OnControlUnload();

            PWDebug.TraceOut();
        }
        catch(Exception lException)
        {
            PWDebug.ShowException (lException);
        }

        return lSuccessfullyCompleted;
    }

    /// <summary>
    /// Reapplies localized texts after the host changes language; errors are reported, not thrown.
    /// </summary>
    protected override void OnLanguage()
    {
        base.OnLanguage();

        try
        {
            PWDebug.TraceIn();

            this.SetLanguage();

            PWDebug.TraceOut();
        }
        catch(Exception lException)
        {
            PWDebug.ShowException(lException);
        }
    }

    /// <summary>
    /// After a sort, writes each node's new row index into its SortIndex, starting at the dummy
    /// root row. Rows without a project node keep their previous index.
    /// </summary>
    private void gridTree_AfterSort(object sender, SortColEventArgs e)
    {
        for(int i = DUMMY_ROOT_NODE_ROW_INDEX; i < this.gridTree.Rows.Count; i++)
        {
            Row lRow = this.gridTree.Rows[i];
            if (lRow != null)
            {
                PWNode node = lRow.UserData as PWNode;

                if (node != null && node.ProjectNode != null)
                {
                    node.SortIndex = lRow.Index;
                }
            }
        }
    }

    /// <summary>
    /// Handles a header click. It removes the image from the previously sorted column's header and
    /// puts the online icon back if that column was ONLINESTATE. It then sorts by the clicked
    /// column through Sort, which also records it as the new sort column.
    /// </summary>
    private void gridTree_BeforeSort(object sender, SortColEventArgs e)
    {
        // uncheck actually sorted column
        if(!String.IsNullOrEmpty(mSortColumnName))
        {
            if (this.gridTree.GetCellImage(TITEL_BAR_ROW_INDEX, this.gridTree.Cols[this.mSortColumnName].Index) != null) 
                this.gridTree.SetCellImage(TITEL_BAR_ROW_INDEX, this.gridTree.Cols[this.mSortColumnName].Index, null);

            if (mSortColumnName == Columns.ONLINESTATE.ToString())
            {
                this.gridTree.SetCellImage(TITEL_BAR_ROW_INDEX, this.gridTree.Cols[Columns.ONLINESTATE.ToString()].Index, mImageList.Images[mOnlineState]);
            }
        }

        string lColumnName = this.gridTree.Cols[e.Col].Name;
        this.Sort(lColumnName, e.Order, this.gridTree);

    }

    /// <summary>
    /// Posts EditNode with the row recorded by the preceding MouseDown, so the settings window
    /// opens after this event handler returns. The title row is excluded. The dummy root passes the
    /// check but carries no PWNode, so EditNode ignores it.
    /// </summary>
    private void gridTree_BeforeDoubleClick(object sender, BeforeMouseDownEventArgs e)
    {
        // add a double click event to all tree entries (=project nodes): show project node action window
        if(e.Button == MouseButtons.Left)
        {
            if(this.mLastClickedRowIndex > TITEL_BAR_ROW_INDEX)
            {
                this.BeginInvoke(new EditNodeDelegate(this.EditNode),new object[]{this.mLastClickedRowIndex});
            }
        }
    }

    /// <summary>
    /// Same action as EditNode, but run directly for the last pressed row instead of being posted.
    /// </summary>
    private void gridTree_DoubleClick(object sender, EventArgs e)
    {
        // add a double click event to all tree entries (=project nodes): show project node action window

        if(this.mLastClickedRowIndex > TITEL_BAR_ROW_INDEX)
        {
            PWNode lNode = this.gridTree.Rows[this.mLastClickedRowIndex].UserData as PWNode;

            if(lNode != null)
            {
                this.m_Source.UIKernel.Action.DoProjectNodeAction(clsGuid.GetGuid(), lNode.ProjectNode, PACTwareEnumUserinterfaceType.Settings, string.Empty);
            }
        }
    }

    /// <summary>
    /// Restores the original highlight colors while the tree has focus; gridTree_Leave switches
    /// back to grey.
    /// </summary>
    private void gridTree_Enter(object sender, EventArgs e)
    {
        this.ChangeHighlightStyle(true);
    }

    private void gridTree_Leave(object sender, EventArgs e)
    {
        this.ChangeHighlightStyle(false);
    }

    /// <summary>
    /// Stores the cycle time as the decimal's string form, under the same machine-wide value that
    /// ReadCyleTimeFromRegistry reads.
    /// </summary>
    private void SaveCycleTimeToRegistry()
    {
        clsRegistry.SetRegValue(Microsoft.Win32.Registry.LocalMachine, "Software\\PACTware\\PACTware 4.0\\", @"PWADDIN\{90466FF6-06FC-4594-A9F2-7031560E49A3}", "CycleTime", numericUpDown.Value.ToString());
    }

    /// <summary>
    /// Scales AutoScrollMinSize by the ratio of the current font scale to the design scale of 6 x
    /// 13. Example: a current scale of 7.5 x 16.25 gives factors 1.25 and 1.25, so a minimum size
    /// of 400 x 300 becomes 500 x 375. Afterwards the two fields hold these ratios; the method is
    /// called only from OnLoad.
    /// </summary>
    private void UpdateAutoScrollMinSizeToCurrentFontScaling()
    {
        this.mCurrentAutoScaleDimensionsFactorXAtDesignTime = this.CurrentAutoScaleDimensions.Width / this.mCurrentAutoScaleDimensionsFactorXAtDesignTime;
        this.mCurrentAutoScaleDimensionsFactorYAtDesignTime = this.CurrentAutoScaleDimensions.Height / this.mCurrentAutoScaleDimensionsFactorYAtDesignTime;
        
        this.AutoScrollMinSize = new Size(Convert.ToInt32(this.AutoScrollMinSize.Width * this.mCurrentAutoScaleDimensionsFactorXAtDesignTime)
                                         ,Convert.ToInt32(this.AutoScrollMinSize.Height * this.mCurrentAutoScaleDimensionsFactorYAtDesignTime));
    }

    /// <summary>
    /// Restores the node selection saved by the Manager. When nothing was loaded and the view was
    /// not opened from the menu, every node is selected instead. Each node's SortIndex is then set
    /// from its current row.
    /// </summary>
    private void LoadSelectedNodesAndRegisterManagerEvents()
    {
        if(!this.m_Manager.LoadPersistentData())
        {
            if(!this.m_IsStartedViaMenuView)
            {
                this.SelectAllNodes();
            }
        }

        this.UpdateSortIndex();
    }

    private void SelectAllNodes()
    {
        this.m_Manager.SelectAllNodes();
    }

    /// <summary>
    /// Copies each row's index into its node's SortIndex so the nodes follow the displayed order.
    /// The scan buttons call it before taking the Manager's sorted selection.
    /// </summary>
    private void UpdateSortIndex()
    {
        foreach(Row lRow in this.gridTree.Rows)
        {
            PWNode lNode = lRow.UserData as PWNode;
            if(lNode != null)
            {
                lNode.SortIndex = lRow.Index;
            }
        }
    }

    /// <summary>
    /// Detaches the three Manager events, disposes the Manager and sets it to null. It then removes
    /// the tag name and address handlers from every project node. Removing a .NET event handler
    /// that was never added has no effect, so nodes without a row need no special case.
    /// </summary>
    private void RememberSelectedNodesAndUnregisterEvents()
    {
        if(this.m_Manager != null)
        {
            this.m_Manager.DoRefreshEvent -= new PWDiagnosisDeviceStateManager.BusinessObjects.Manager.RefreshNecessaryHandler (this.Manager_DoRefreshEvent);
            this.m_Manager.ReselectProtocolEvent -= new PWDiagnosisDeviceStateManager.BusinessObjects.Manager.ReselectProtocolHandler (this.Manager_ReselectProtocol);
            this.m_Manager.BeforeStartDiagnosisUpdateEvent -= new PWDiagnosisDeviceStateManager.BusinessObjects.Manager.BeforeStartDiagnosisUpdateDelegate (this.Manager_BeforeStartDiagnosisUpdate);

            this.m_Manager.Dispose();
            this.m_Manager = null;
        }

        if(this.m_PWBO != null)
        {
            foreach(IPACTwareProjectNode lProjectNode in this.m_Source.PWBO.Project.Collection)
            {
                lProjectNode.TagnameEvent -= this.ProjectNode_TagnameEvent;
                lProjectNode.AddressEvent -= this.ProjectNode_AddressEvent;
            }
        }
    }

    /// <summary>
    /// Saves each grid's column layout under its own subsection and the tree's sort under the
    /// tree's subsection, then saves the window geometry. The subsections match the ones
    /// LoadGridLayout and LoadSortSettings build from the same grid ids in OnLoad.
    /// </summary>
    private void SaveLayoutAndSortSettingsToRegistry()
    {
        string lSubSection = @"{90466FF6-06FC-4594-A9F2-7031560E49A3}\Controls\{B5B44029-9F4A-432f-8D5A-92A09DB9520E}";
        this.SaveGridLayoutToRegistry(this.gridProtocols, lSubSection);
        
        lSubSection = @"{90466FF6-06FC-4594-A9F2-7031560E49A3}\Controls\{DA61887A-D21F-4312-94F9-051AC421EABE}";
        this.SaveGridLayoutToRegistry(this.gridTree, lSubSection);

        this.SaveSortSettings(lSubSection, this.mSortColumnName, (int)this.mSortOrder);

        this.SaveDeviceStateManagerLayout();
    }

    /// <summary>
    /// Writes location and size to the current user's settings; LoadDeviceStateManagerLayout reads
    /// the same four values.
    /// </summary>
    private void SaveDeviceStateManagerLayout()
    {
        try
        {
            clsRegistry.SetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings", "{90466FF6-06FC-4594-A9F2-7031560E49A3}", "Position_X", this.Location.X);
            clsRegistry.SetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings", "{90466FF6-06FC-4594-A9F2-7031560E49A3}", "Position_Y", this.Location.Y);
            clsRegistry.SetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings", "{90466FF6-06FC-4594-A9F2-7031560E49A3}", "Width", this.Width);
            clsRegistry.SetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings", "{90466FF6-06FC-4594-A9F2-7031560E49A3}", "Height", this.Height);
        }
        catch (Exception lException)
        {
            string.Format ("Error occured in SaveDeviceStateManagerLayout of '{0}'", this.GetType().FullName);
            PWDebug.ShowException (lException);
        }
    }

    /// <summary>
    /// Builds one string of Name|Width|Visible| triples in column order, with 1 or 0 for
    /// visibility, starting at column index 0. Example: NAME 120 wide and shown, then ADDRESS 80
    /// wide and hidden, give "NAME|120|1|ADDRESS|80|0|".
    /// </summary>
    private void SaveGridLayoutToRegistry(C1.Win.C1FlexGrid.C1FlexGrid grid, string subSection)
    {
        try
        {
            if(grid != null)
            {
                string lLayout = "";

                for(int i = 0; i < grid.Cols.Count; i++)
                {
                    lLayout += grid.Cols[i].Name + "|" + grid.Cols[i].Width.ToString() + "|" + (grid.Cols[i].Visible? "1":"0") + "|";
                }

                clsRegistry.SetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings", subSection, "ColWidth", lLayout);
            }
        }
        catch(Exception exc)
        {
            string.Format ("Error occured in SaveGridLayoutToRegistry of '{0}'", this.GetType().FullName);
            PWDebug.ShowException(exc);
        }
    }

    /// <summary>
    /// Stores the sort as "column;order", with the SortFlags value as an integer. An empty column
    /// name gives ";n", which LoadSortSettings turns into a sort on the Serial No column.
    /// </summary>
    private void SaveSortSettings(string subSection, string sortColumnName, int sortOrder)
    {
        string lSort = sortColumnName + ";" + sortOrder.ToString();
        clsRegistry.SetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings", subSection, "ColSort", lSort);
    }

    /// <summary>
    /// Reads the "column;order" entry from the current user's settings, or else from the
    /// machine-wide add-in key. An existing named column becomes mSortColumnName, an empty name
    /// falls back to Serial No, and a column that cannot be found clears the sort. An unparsable
    /// order becomes Ascending. If a column remains, the tree is sorted and its header shows the
    /// matching ascending or descending glyph.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Literale nicht als lokalisierte Parameter übergeben", Justification = "<Ausstehend>")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose-Methoden aufrufen", Justification = "<Ausstehend>")]
    private void LoadSortSettings(C1.Win.C1FlexGrid.C1FlexGrid flexGrid, string flexGridUUID)
    {
        try
        {
            string lLayout = "";
            string lToken  = "";

            // 1 try application settings

            lLayout = (string)clsRegistry.GetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings",   @"{90466FF6-06FC-4594-A9F2-7031560E49A3}\Controls\" + flexGridUUID, "ColSort", "");

            // Empty means no per-user entry exists, so the machine-wide value is tried next.
            if (lLayout == "")
            {  // 2 try pwx-data

                lLayout = (string)clsRegistry.GetRegValue(Microsoft.Win32.Registry.LocalMachine, "Software\\PACTware\\PACTware 4.0\\PWADDIN", @"{90466FF6-06FC-4594-A9F2-7031560E49A3}\Controls\" + flexGridUUID, "ColSort", "");
            }

            if (lLayout != "")
            {
                string lSortColumnName = clsStringUtil.NextString(ref lLayout, ";", ref lToken);
                C1.Win.C1FlexGrid.Column lSortColumn = null;

                if (!string.IsNullOrEmpty(lSortColumnName))
                {
                    lSortColumn = flexGrid.Cols[lSortColumnName];
                }
                else
                {
                    lSortColumn = flexGrid.Cols[COL_SERIAL_NO_NAME];
                }

                if (lSortColumn != null)
                {
                    this.mSortColumnName = lSortColumn.Name;
                }
                else
                {
                    this.mSortColumnName = String.Empty;
                }

                try
                {
                    // The second token is the integer order. A missing or non-numeric token makes
                    // Convert.ToInt32 throw, and the order falls back to Ascending.
                    this.mSortOrder = (SortFlags)Convert.ToInt32(clsStringUtil.NextString(ref lLayout, ";", ref lToken), 10);
                }
                catch (Exception)
                {
                    this.mSortOrder = SortFlags.Ascending;
                }
            }
            else
            {
                this.mSortColumnName = String.Empty;
                this.mSortOrder      = SortFlags.Ascending;
            }

            if(!String.IsNullOrEmpty(this.mSortColumnName))
            {
                // Aligns fixed-cell images to the right so the glyph sits beside the header text.
                this.gridTree.Styles.Fixed.ImageAlign = ImageAlignEnum.RightCenter;
                this.Sort(this.mSortColumnName, this.mSortOrder, flexGrid);

                GlyphEnum lGlyph = GlyphEnum.Ascending;
                if(mSortOrder == SortFlags.Descending)
                    lGlyph = GlyphEnum.Descending;
                this.gridTree.SetCellImage(TITEL_BAR_ROW_INDEX, this.gridTree.Cols[this.mSortColumnName].Index, this.gridTree.Glyphs[lGlyph]);
            }
        }
        catch(Exception exc)
        {
            // Any failure resets the sort to none, ascending.
            PWDebug.ShowException(exc);

            // reset
            this.mSortColumnName = String.Empty;
            this.mSortOrder      = SortFlags.Ascending;
        }
    }

    /// <summary>
    /// Restores position and size, each value defaulting to its current one. Stored values are
    /// unboxed as int, so a value of another type throws, is reported, and leaves the later values
    /// unchanged.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Literale nicht als lokalisierte Parameter übergeben", Justification = "<Ausstehend>")]
    private void LoadDeviceStateManagerLayout()
    {
        try
        {
            int lPositionX = (int)clsRegistry.GetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings", "{90466FF6-06FC-4594-A9F2-7031560E49A3}", "Position_X", this.Location.X);
            int lPositionY = (int)clsRegistry.GetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings", "{90466FF6-06FC-4594-A9F2-7031560E49A3}", "Position_Y", this.Location.Y);

            this.Location = new Point(lPositionX, lPositionY);
            this.Width    = (int)clsRegistry.GetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings", "{90466FF6-06FC-4594-A9F2-7031560E49A3}", "Width", this.Width);
            this.Height   = (int)clsRegistry.GetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings", "{90466FF6-06FC-4594-A9F2-7031560E49A3}", "Height", this.Height);
        }
        catch (Exception lException)
        {
            string.Format ("Error occured in LoadDeviceStateManagerLayout of '{0}'", this.GetType().FullName);
            PWDebug.ShowException (lException);
        }
    }

    /// <summary>
    /// Reapplies the Name|Width|Visible| string written by SaveGridLayoutToRegistry, read from the
    /// user's settings or else the machine-wide key. The k-th valid triple moves its named column
    /// to position k and sets its width and visibility; the ONLINESTATE column keeps its width.
    /// Parsing stops at the first triple with a bad width, an unknown name or a visibility other
    /// than 1 or 0. It also stops once every position is filled. Example:
    /// "NAME|120|1|ADDRESS|80|0|" puts NAME at 0, 120 wide and shown, and ADDRESS at 1, 80 wide and
    /// hidden.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Literale nicht als lokalisierte Parameter übergeben", Justification = "<Ausstehend>")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose-Methoden aufrufen", Justification = "<Ausstehend>")]
    private void LoadGridLayout(C1.Win.C1FlexGrid.C1FlexGrid gridData, string flexGridUUID)
    {
        try
        {
            // order resort
            string lLayout = "";
            int    lCount  = 0;
            bool   lVisible = false;

            // 1 try application settings
            lLayout = (string)clsRegistry.GetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\PACTware\\PACTware 4.0\\Settings",   @"{90466FF6-06FC-4594-A9F2-7031560E49A3}\Controls\" + flexGridUUID, "ColWidth", "");

            if (lLayout == "")
            {  // 2 try pwx-data
                lLayout = (string)clsRegistry.GetRegValue(Microsoft.Win32.Registry.LocalMachine, "Software\\PACTware\\PACTware 4.0\\PWADDIN", @"{90466FF6-06FC-4594-A9F2-7031560E49A3}\Controls\" + flexGridUUID, "ColWidth", "");
            }
            
            string   lPositionToken = "";
            int      lIntWidthValue = 0;
            string   lStringWidthValue;
            string   lColumnName = "";
            string   lVisibleColumnValue = "";
            C1.Win.C1FlexGrid.Column lResortCol = null;

            lCount = 0;
            while (lLayout != "")
            {
                lResortCol = null;
                // Each NextString call takes the next token from lLayout, which shrinks as tokens
                // are read until the loop sees it empty.
                lColumnName = clsStringUtil.NextString(ref lLayout, "|", ref lPositionToken);
                lStringWidthValue = clsStringUtil.NextString(ref lLayout, "|", ref lPositionToken);
                lVisibleColumnValue = clsStringUtil.NextString(ref lLayout, "|", ref lPositionToken);

                if (lStringWidthValue != "")
                {
                    try
                    {
                        lIntWidthValue = Convert.ToInt32(lStringWidthValue, 10);   // number of that column
                    }
                    catch
                    {
                        lStringWidthValue = "";
                    }

                    if (lStringWidthValue != "")
                    {
                        // The width is first applied to whichever column currently sits at this
                        // position, before the name is checked. The named column receives the
                        // width again after it has been moved.
                        if (gridData.Cols[lCount].Name != Columns.ONLINESTATE.ToString())
                        {
                            gridData.Cols[lCount].Width = lIntWidthValue;
                        }
                    }
                }
                // if this col name does not exist , do not resort this column
                if (lStringWidthValue != "")
                {
                    if (gridData.Cols.IndexOf(lColumnName) < 0)
                    {
                        lStringWidthValue = "";
                    }
                    else
                    {
                        lResortCol = gridData.Cols[lColumnName];
                    }
                }
                if (lVisibleColumnValue == "1")
                {
                    lVisible = true;
                }
                else if (lVisibleColumnValue == "0")
                {
                    lVisible = false;
                }
                else
                {
                    lVisibleColumnValue = "";
                }

                if ((lStringWidthValue != "") && (lResortCol != null) && (lVisibleColumnValue != ""))
                {
                    // After Move, Cols[lCount] is the moved column itself, so the ONLINESTATE test
                    // on the next line checks that column.
                    lResortCol.Move(lCount);
                    // add width to grid column
                    lResortCol.Width = gridData.Cols[lCount].Name != Columns.ONLINESTATE.ToString() ? lIntWidthValue : lResortCol.Width;
                    lResortCol.Visible = lVisible;
                    lCount = lCount + 1;
                    if (lCount >= gridData.Cols.Count)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            } // while
        }
        catch (Exception lException)
        {
            string.Format("Error occured in LoadGridLayout of '{0}'", this.GetType().FullName);
            PWDebug.ShowException(lException);
        }
    }

    /// <summary>
    /// Mirrors a change of a SELECTED checkbox into the row's PWNode; other columns and rows
    /// without a node are ignored. Checked selects the node, Unchecked and None deselect it, and
    /// any other check state leaves it unchanged.
    /// </summary>
    private void fgTree_CellChanged(object sender, RowColEventArgs e)
    {
        int lRow = e.Row;
        int lCol = e.Col;

        if(lCol != (int)Columns.SELECTED)
        {
            return;
        }

        PWNode lNode = this.gridTree.Rows[lRow].UserData as PWNode;

        if (lNode != null)
        {
            switch (this.gridTree.GetCellCheck(lRow, lCol))
            {
                case CheckEnum.Checked:
                    lNode.Selected = true;
                    break;

                case CheckEnum.None:
                    // fall through ...
                case CheckEnum.Unchecked:
                    lNode.Selected = false;
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Marks every node shown in the tree as selected. Title and dummy root rows carry no PWNode
    /// and are skipped; the checkbox cells are not written here.
    /// </summary>
    private void bSelectAll_Click(object sender, EventArgs e)
    {
        foreach (Row row in this.gridTree.Rows)
        {
            PWNode node = row.UserData as PWNode;
            if (null != node)
            {
                node.Selected = true;
            }
        }
    }

    /// <summary>
    /// Counterpart of bSelectAll_Click that deselects every node shown in the tree.
    /// </summary>
    private void bSelectNone_Click(object sender, EventArgs e)
    {
        foreach(Row row in this.gridTree.Rows)
        {
            PWNode node = row.UserData as PWNode;
            if(null != node)
            {
                node.Selected = false;
            }
        }
    }

    /// <summary>
    /// Linear search for the first row whose UserData is the same object reference. Returns null
    /// when nothing matches or when the search throws.
    /// </summary>
    private C1.Win.C1FlexGrid.Row GetRowForUserData(C1.Win.C1FlexGrid.C1FlexGrid fg, object o)
    {
        C1.Win.C1FlexGrid.Row residentRow = null;

        try
        {
            foreach(Row row in fg.Rows)
            {
                if (row.UserData == o)
                {
                    residentRow = row;
                    break;
                }
            }
        }
        catch (Exception lException)
        {
            PWDebug.ShowException(lException);
        }

        return residentRow;
    }

    /// <summary>
    /// Collects the UserData of every protocol row whose SELECTED cell is checked, in row order. A
    /// checked row without a PACTwareProtocol adds a null entry.
    /// </summary>
    private ArrayList GetSelectedProtocols()
    {
        // fill list with prot objects assigned to selected checkboxen
        ArrayList protList = new ArrayList();
        PACTwareProtocol lProtocol;
        foreach (Row row in this.gridProtocols.Rows)
        {
            if(this.gridProtocols.GetCellCheck(row.Index,(int)Columns.SELECTED) == C1.Win.C1FlexGrid.CheckEnum.Checked)
            {
                lProtocol = row.UserData as PACTwareProtocol;
                protList.Add(lProtocol);
            }
        }

        return protList;
    }

    /// <summary>
    /// Returns true at the first non-title row with a checked SELECTED cell.
    /// </summary>
    private bool NodesSelected()
    {
        // search at least one node of grid
        bool foundSelected = false;
        foreach (Row row in this.gridTree.Rows)
        {
            if(row.Index != TITEL_BAR_ROW_INDEX)
            {
                if(this.gridTree.GetCellCheck(row.Index,(int)Columns.SELECTED) == C1.Win.C1FlexGrid.CheckEnum.Checked)
                {
                    foundSelected = true;
                    break;
                }
            }
        }

        return foundSelected;
    }

    /// <summary>
    /// Looks up each text under this type's name in the language table, passing the English text as
    /// fallback. It applies the results to the caption, buttons, column headers, group boxes and
    /// tooltips. The cycle format strings are replaced before UpdateCycleTimeState runs, so the
    /// status strip is redrawn in the new language. The online-state caption is stored for the
    /// context menu rather than assigned to its column.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Literale nicht als lokalisierte Parameter übergeben", Justification = "<Ausstehend>")]
    private void SetLanguage()
    {
        string lGroup   = this.GetType().Name;
        string lItem    = "";
        string lMessage = "";

        // Set ControlName
        lItem    = "mainFormTitle";
        lMessage = "Device State Manager";
        this.ControlParent.BeginSetCaption(clsGuid.GetGuid(), this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage), null, null);

        // Button - bReadDeviceState
        lItem    = "bReadDeviceState";
        lMessage = "Read device state(s) from device(s)";
        this.bReadDeviceState.Text = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);
        // Button - bReadDeviceStateCyclical
        lItem    = "bReadDeviceStateCyclical";
        lMessage = "Read device state(s) from device(s) cyclical";
        this.bReadDeviceStateCyclical.Text = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Button - bClose
        lItem    = "bCloseShowStateView";
        lMessage = "Show state view";
        this.bCloseShowStateView.Text = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Column - Name
        lItem    = "NameColumn";
        lMessage = "Name";
        this.gridTree.Cols[Columns.NAME.ToString()].Caption = this.m_Source.MainLanguage.GetString (lGroup, lItem, lMessage);

        // Column - Address
        lItem    = "AddressColumn";
        lMessage = "Address";
        this.gridTree.Cols[Columns.ADDRESS.ToString()].Caption = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Column - Online State
        lItem    = "OnlineStateColumn";
        lMessage = "Online state";
        this.mOnlinStateColumnName = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Column - Status
        lItem    = "StatusColumn";
        lMessage = "Status";
        this.gridTree.Cols[Columns.STATUS.ToString()].Caption = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Column - Timestamp
        lItem    = "TimestampColumn";
        lMessage = "Timestamp";
        this.gridTree.Cols[Columns.TIMESTAMP.ToString()].Caption = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Column - ProtocolName
        lItem    = "ProtocolNameColumn";
        lMessage = "Name";
        this.gridProtocols.Cols[Columns.NAME.ToString()].Caption = this.m_Source.MainLanguage.GetString (lGroup, lItem, lMessage);

        // Column - DeviceType
        lItem    = "DeviceTypeColumn";
        lMessage = "Device type (DTM)";
        this.gridTree.Cols[Columns.DEVICETYPE.ToString()].Caption = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Group box - Structure
        lItem    = "groupBoxTreeDisplay";
        lMessage = "Structure";
        this.groupBoxTreeDisplay.Text = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Group box - Protocol Selection
        lItem    = "groupBoxProtocols";
        lMessage = "Protocol selection";
        this.groupBoxProtocols.Text = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Group box - Summary
        lItem    = "groupBoxSummary";
        lMessage = "Device state summary";
        this.groupBoxSummary.Text = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Group box - Action
        lItem    = "gbAction";
        lMessage = "Action";
        this.gbAction.Text = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Group box - Selection
        lItem    = "gbSelection";
        lMessage = "Selection";
        this.gbSelection.Text = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // Select all
        lItem    = "bSelectAll";
        lMessage = "all";
        this.bSelectAll.Text = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);
        // Select none
        lItem    = "bSelectNone";
        lMessage = "none";
        this.bSelectNone.Text = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);

        // numericUpDown
        lItem    = "numericUpDownToolTip";
        lMessage = "Cycle time in seconds";
        this.mToolTip.SetToolTip(this.numericUpDown, m_Source.MainLanguage.GetString(lGroup, lItem, lMessage));

        // cycle count
        lItem    = "cycleCount";
        lMessage = "Count of completed cycles:";
        m_CycleCountText = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);
        // cycle require
        lItem    = "cycleTimeRequired";
        lMessage = "Last cycle time: {0} s";
        m_CycleTimeReallyRequiredText = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);
        // cycle time min
        lItem    = "cycleTimeMin";
        lMessage = "Shortest cycle time: {0} s";
        m_CycleTimeMinText = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);
        // cycle time max
        lItem    = "cycleTimeMax";
        lMessage = "Longest cycle time: {0} s";
        m_CycleTimeMaxText = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);
        
        this.UpdateCycleTimeState();

        // cycle status tooltips
        lItem    = "cycleTimeMaxTooltip";
        lMessage = "The longest time a cycle consumed";
        mCycleTimeMaxTooltip = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);
        this.toolStripStatusLabelMaxCycleTime.ToolTipText = mCycleTimeMaxTooltip;
        lItem    = "cycleTimeMinTooltip";
        lMessage = "The shortest time a cycle consumed";
        mCycleTimeMinTooltip = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);
        this.toolStripStatusLabelMinCycleTime.ToolTipText = mCycleTimeMinTooltip;
        lItem    = "cycleTimeRequiredTooltip";
        lMessage = "The time the last cycle consumed";
        mCycleTimeReallyRequiredTooltip = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);
        this.toolStripStatusLabelLastCycleTime.ToolTipText = mCycleTimeReallyRequiredTooltip;
        lItem    = "cycleCountTooltip";
        lMessage = "Total number of completed cycles";
        mCycleCountTooltip = this.m_Source.MainLanguage.GetString(lGroup, lItem, lMessage);
        this.toolStripStatusLabelCylceCount.ToolTipText = mCycleCountTooltip;
    }

    /// <summary>
    /// build a first level tree under top level
    /// </summary>
    /// <param name="t"> start node </param>
    private void ShowTree(PWNode t, int rownr, int level)
    {
        // Walks the PWNode tree depth-first and appends a grid row at the end for each Device
        // node. Non-device nodes get no row, and their children stay at the caller's level;
        // children of a device go one level deeper. Example: a non-device root with device A under
        // it and device B under A gives A at level 0 in row 2 and B at level 1 in row 3.
        PWNode lNode = t;
        // The first call, for row 1, inserts the hidden dummy root at level -1 with zero height,
        // so real nodes start at row 2.
        if (rownr == DUMMY_ROOT_NODE_ROW_INDEX)
        {
            this.gridTree.Rows.InsertNode(rownr, -1).Row.Height = 0;
        }

        // full node information
        if (lNode != null && lNode.Type == PACTwareEnumProjectNodeTyp.Device)
        {
            // add node to tree (actual gridrownr = index of new node)
            C1.Win.C1FlexGrid.Node lGridNode = InsertNode(t, this.gridTree.Rows.Count, level);

            // create info in the columns of fgrid
            this.FillColumns(lGridNode.Row, t);
        }

        // call recursive child -> deepness
        if(t.Children != null && t.Children.Count > 0)
        {
            for(int i=0; i < t.Children.Count; i++)
            {
                if (lNode != null && lNode.Type == PACTwareEnumProjectNodeTyp.Device)
                {
                    ShowTree(t.Children[i], this.gridTree.Rows.Count, level+1);
                }
                else
                {
                    ShowTree(t.Children[i], this.gridTree.Rows.Count, level);
                }
            }
        }
    }

    /// <summary>
    /// Inserts a grid tree node for the given node.
    /// </summary>
    /// <param name="t"> node to build up </param>
    private C1.Win.C1FlexGrid.Node InsertNode(PWNode t, int rownr, int level)
    {
        // Inserts a node row at the given position and level, stores the PWNode in UserData and
        // applies the normal style. UserData must be set before UpdateDsmNodeRowStyle runs,
        // because that method finds the row by searching UserData. SortIndex starts as the
        // insertion row index.
        PWDebug.TraceIn();
        C1.Win.C1FlexGrid.Node retNode = this.gridTree.Rows.InsertNode(rownr, level);
        retNode.Row.Height = 18;

        // node in row
        retNode.Row.UserData = t;

        retNode.Row.Style = this.gridTree.Styles[CSTYLE_NORMAL];

        PWNode lNode = t;
        if(lNode != null)
        {
            // Initial setting of style is necessary because actual online state may be the same as previous!
            this.UpdateDsmNodeRowStyle(lNode.ProjectNode);

            // Unsubscribes first, so a node inserted again is not subscribed twice.
            lNode.ProjectNode.TagnameEvent -= this.ProjectNode_TagnameEvent;
            lNode.ProjectNode.AddressEvent -= this.ProjectNode_AddressEvent;
            lNode.ProjectNode.TagnameEvent += this.ProjectNode_TagnameEvent;
            lNode.ProjectNode.AddressEvent += this.ProjectNode_AddressEvent;

            lNode.SortIndex = retNode.Row.Index;
        }


        PWDebug.TraceOut();

        return retNode;
    }

    /// <summary>
    /// Fills the columns of a grid row with the node data.
    /// </summary>
    /// <param name="r">The grid row.</param>
    /// <param name="t">The node.</param>
    private void FillColumns(C1.Win.C1FlexGrid.Row r, PWNode t)
    {
        // Writes checkbox, name, address and device type for the node and refreshes its row style.
        // Status icon, status sort key and timestamp are written only for device DTM nodes, and
        // the node icon is scaled to 16 x 16. Manager_DoRefreshEvent calls this again after each
        // change; exceptions are reported and may leave the row partly filled.
        PWNode lNode = t;

        try
        {
            PWDebug.TraceIn();

            if(lNode != null)
            {
                this.SetCheckbox(r, lNode.Selected);

                this.SetName(r, lNode.Name);
                this.SetAddress(r, lNode.Address);

                this.UpdateDsmNodeRowStyle(lNode.ProjectNode);

                if(lNode.IsNodeDeviceDTM)
                {
                    this.SetDiagnosisScanState(r, lNode.DiagnosisStateIcon, lNode.DiagnosisState);
                    this.SetDiagnosisTimeStamp(r, lNode.DiagnosisTimeStap);
                }

                this.SetDeviceType(r, lNode.DeviceType);

                // node icon
                if(lNode.NodeIcon != null)
                {
                    r.Node.Image = new Bitmap(lNode.NodeIcon.ToBitmap(), 16, 16);
                }
            }

            PWDebug.TraceOut();
        }
        catch(Exception lException)
        {
            PWDebug.ShowException(lException);
        }
    }

    private void SetDeviceType(C1.Win.C1FlexGrid.Row r, string device)
    {
        r[Columns.DEVICETYPE.ToString()] = device;
    }

    private void SetDiagnosisTimeStamp(C1.Win.C1FlexGrid.Row r, DateTime timeStamp)
    {
        // DateTime.MinValue means no diagnosis time, so the cell is cleared rather than showing
        // that date.
        if(timeStamp != DateTime.MinValue)
        {
            r[Columns.TIMESTAMP.ToString()] = timeStamp;
        }
        else
        {
            r[Columns.TIMESTAMP.ToString()] = null;
        }
    }

    /// <summary>
    /// Clears the previous scan highlight and scrolls the node's row into view. If that row is the
    /// last clicked node's, it is deselected so the selection color does not hide the highlight.
    /// The node is then marked as scanned so UpdateDsmNodeRowStyle picks the scan style, which it
    /// applies only to connected online or offline nodes.
    /// </summary>
    private void HighLightCurrentlyScannedNode(PWNode nodeToHighLight)
    {
        lock (this.mProtectUpdateOfConnectState)
        {
            PWDebug.TraceIn();

            this.RemoveScanHighLightFromRows(false);

            if (null != nodeToHighLight)
            {
                Row nodeToHighLightRow = GetRowByProjectNode(nodeToHighLight.ProjectNode);
                nodeToHighLightRow.Node.EnsureVisible();
                if (this.mLastClickedNode != null && this.mLastClickedNode == nodeToHighLight)
                {
                    nodeToHighLightRow.Selected = false;
                }

                // required by 'UpdateDsmNodeRowStyle'
                nodeToHighLight.IsCurrentlyScanned = true;

                this.UpdateDsmNodeRowStyle(nodeToHighLight.ProjectNode);
            }

            PWDebug.TraceOut();
        }
    }

    /// <summary>
    /// Restyles one node's row from its current state; the IsCurrentlyScanned flag is not changed
    /// here.
    /// </summary>
    private void RemoveScanHighLightFromRow(PWNode node)
    {
        if(null != node)
        {
            this.UpdateDsmNodeRowStyle(node.ProjectNode);
        }
    }

    /// <summary>
    /// Starts with the node in the first device row and compares every pair of later rows. A later
    /// node replaces the candidate when its priority exceeds both the earlier row's node and the
    /// current candidate. Example: priorities 1, 3 and 2 in rows 2 to 4 make row 3 the candidate,
    /// and row 4 never beats it. With no device rows, the old summary stays.
    /// </summary>
    private void UpdateDeviceStateSummary()
    {
        PWNode highestPriorityDeviceState = null;

        if (this.gridTree.Rows.Count > FIRST_NODE_ROW_INDEX && this.gridTree.Rows[FIRST_NODE_ROW_INDEX] != null)
        {
            highestPriorityDeviceState = this.gridTree.Rows[FIRST_NODE_ROW_INDEX].UserData as PWNode;

            if (null != highestPriorityDeviceState)
            {
                for (int outerRow=FIRST_NODE_ROW_INDEX; outerRow < this.gridTree.Rows.Count; ++outerRow)
                {
                    PWNode outerNode = this.gridTree.Rows[outerRow].UserData as PWNode;

                    if(null != outerNode)
                    {
                        for (int innerRow=outerRow+1; innerRow < this.gridTree.Rows.Count; ++innerRow)
                        {
                            PWNode innerNode = this.gridTree.Rows[innerRow].UserData as PWNode;

                            if(null != innerNode)
                            {
                                if((PWDiagnosisDeviceStateManager.BusinessObjects.Manager.GetDiagnosisStatePriority(innerNode.DiagnosisState) > outerNode.DiagnosisStatePriority) &&
                                    innerNode.DiagnosisStatePriority > PWDiagnosisDeviceStateManager.BusinessObjects.Manager.GetDiagnosisStatePriority(highestPriorityDeviceState.DiagnosisState))
                                {
                                    highestPriorityDeviceState = innerNode;
                                }
                            }
                        }
                    }
                }
            }
        }

        if(null != highestPriorityDeviceState)
        {
            string highestPriorityDeviceStateText = highestPriorityDeviceState.DiagnosisStateText;
            string lDefaultText = String.Format("One or more devices are in state '{0}'", highestPriorityDeviceState.DiagnosisStateText);

            // The localized text is used as a format string with the state text as {0}; the
            // English fallback already has the state inserted.
            labelSummary.Text = String.Format(this.m_Source.MainLanguage.GetString(this.GetType().Name, "labelSummary", lDefaultText), highestPriorityDeviceStateText);
            pictureBoxSummary.Image = highestPriorityDeviceState.DiagnosisStateIcon.ToBitmap();

            this.AdjustSummaryPictureBoxPosition();
        }
    }

    /// <summary>
    /// True only when the node's diagnosis state is Failure.
    /// </summary>
    private bool CheckFailureAvailable(PWNode node)
    {
        bool lFailureStatusAvail = false;

        // failure status available ?
        if(node.DiagnosisState == PACTwareEnumProjectNodeDiagnosisState.Failure)
        {
            lFailureStatusAvail = true;
        }

        return lFailureStatusAvail;
    }

    /// <summary>
    /// mit dem Parameter "r" wird die Zeile im Grid angegeben, in der das Selektionskästchen markiert werden soll
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Casting is already in place.")]
    private void SetCheckbox(C1.Win.C1FlexGrid.Row r, bool check)
    {
        r[Columns.SELECTED.ToString()] = check;
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Casting is already in place.")]
    private void SetName(C1.Win.C1FlexGrid.Row r, string name)
    {
        if (name != null)
        {
            r[Columns.NAME.ToString()] = name;
        }
    }

    /// <summary>
    /// Stores the address text and a numeric key in ADDRESS_SORT: an all-digit address becomes its
    /// integer value, anything else -1. Examples: "12" gives 12 and "0x1A" gives -1. "99999999999"
    /// matches the pattern but overflows Int32, so it also gives -1. Null or empty addresses get
    /// -1, so they sort before numeric ones in ascending order.
    /// </summary>
    private void SetAddress(C1.Win.C1FlexGrid.Row r, string address)
    {
        r[Columns.ADDRESS.ToString()] = address;
        
        // numeric address for sorting
        if (address != null && address != "")
        {
            Regex lRegEx = new Regex(@"^[0-9]+$");
            if (lRegEx.IsMatch(address)) 
            {
                try
                {
                    r[Columns.ADDRESS_SORT.ToString()] = Convert.ToInt32(address);
                }
                catch (ArgumentException) // addresse(n) contain(s) non-digit characters?
                {
                    r[Columns.ADDRESS_SORT.ToString()] = -1;
                }
                catch (System.FormatException)
                {
                    r[Columns.ADDRESS_SORT.ToString()] = -1;
                }
                catch (OverflowException) // address is out of range of int32
                {
                    r[Columns.ADDRESS_SORT.ToString()] = -1;
                }
            }
            else
            {
                r[Columns.ADDRESS_SORT.ToString()] = -1;
                return;
            }
        }
        else
        {
            r[Columns.ADDRESS_SORT.ToString()] = -1;
        }
    }

    private void SetProtocol(C1.Win.C1FlexGrid.Row r, string prot)
    {
    }

    /// <summary>
    /// Puts the image for the given online state into the row's ONLINESTATE cell; states not listed
    /// keep their previous image.
    /// </summary>
    private void SetOnlineState(C1.Win.C1FlexGrid.Row r, PACTwareEnumNodeOnlineState onlineState)
    {
        switch(onlineState)
        {
            case PACTwareEnumNodeOnlineState.ConnectedOffline:
                {
                    this.gridTree.SetCellImage(r.Index, this.gridTree.Cols[Columns.ONLINESTATE.ToString()].Index, mImageList.Images[mStateConnectedOffline]);
                    break;
                }

            case PACTwareEnumNodeOnlineState.ConnectedOnline:
                {
                    this.gridTree.SetCellImage(r.Index, this.gridTree.Cols[Columns.ONLINESTATE.ToString()].Index, mImageList.Images[mStateConnectedOnline]);
                    break;
                }
            case PACTwareEnumNodeOnlineState.NoConnection:
                {
                    this.gridTree.SetCellImage(r.Index, this.gridTree.Cols[Columns.ONLINESTATE.ToString()].Index, mImageList.Images[mStateNoConnection]);
                    break;
                }

            case PACTwareEnumNodeOnlineState.Unknown:
                {
                    this.gridTree.SetCellImage(r.Index, this.gridTree.Cols[Columns.ONLINESTATE.ToString()].Index, mImageList.Images[mStateUnknown]);
                    break;
                }

            default:
                break;
        }
    }

    /// <summary>
    /// Shows the state icon when one exists and always writes the state's enum value into
    /// STATUS_SORT, which Sort uses instead of the icon column.
    /// </summary>
    private void SetDiagnosisScanState(C1.Win.C1FlexGrid.Row r, Icon diagnosisStateIcon, PACTwareEnumProjectNodeDiagnosisState diagnosisState)
    {
        if(diagnosisStateIcon != null)
        {
            this.gridTree.SetCellImage(r.Index, this.gridTree.Cols[Columns.STATUS.ToString()].Index, diagnosisStateIcon.ToBitmap());
        }

        this.gridTree[r.Index, this.gridTree.Cols[Columns.STATUS_SORT.ToString()].Index] = (int)diagnosisState;
    }

    /// <summary>
    /// Switches the one-shot button between its start and stop texts.
    /// </summary>
    private void SetOneShotButtonText(bool isOneShotScanActive)
    {
        string lGroup = this.GetType().Name;

        if(isOneShotScanActive)
        {
            this.bReadDeviceState.Text = this.m_Source.MainLanguage.GetString(lGroup, "bReadDeviceStateStop", "Stop reading device state(s)");
        }
        else
        {
            this.bReadDeviceState.Text = this.m_Source.MainLanguage.GetString(lGroup, "bReadDeviceState", "Read device state(s) from device(s)");
        }
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose-Methoden aufrufen", Justification = "<Ausstehend>")]
    private void ShowMessagePreviousScanStillActive()
    {
        string lGroup   = this.GetType().Name;

        string lText    = this.m_Source.MainLanguage.GetString(lGroup, "MessageBoxTextPreviousUpdateStillActive", "Previous diagnosis scan is still active.\n\nPlease try again later.");
        string lTitle   = this.m_Source.MainLanguage.GetString(lGroup, "MessageBoxTitlePreviousUpdateStillActive", "Diagnosis scan still acitve");

        System.Windows.Forms.MessageBox.Show (lText, lTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Returns the project nodes of the Manager's selected device nodes, in the order of
    /// CurrentlySelectedDeviceNodesSorted. An empty list makes the scan buttons show the no-device
    /// message.
    /// </summary>
    private List<IPACTwareProjectNode> GetCurrentlySelectedDeviceNodes()
    {
        List<IPACTwareProjectNode> lSelectedDeviceDTMProjectNodes = new List<IPACTwareProjectNode>();

        foreach(PWNode lPWDSMNode in this.m_Manager.CurrentlySelectedDeviceNodesSorted)
        {
            lSelectedDeviceDTMProjectNodes.Add(lPWDSMNode.ProjectNode);
        }

        return lSelectedDeviceDTMProjectNodes;
    }

    /// <summary>
    /// Starts or cancels a cyclic diagnosis update. On start it refreshes sort indexes, resets the
    /// cycle statistics, and locks the selection controls and the one-shot button. The cycle time
    /// is passed in milliseconds: 5 seconds in numericUpDown gives 5000. A null async result means
    /// the update did not start, and the UI is restored. While an update runs, a click only
    /// requests cancellation; the controls come back when the diagnosis update event arrives.
    /// </summary>
    private void bReadDeviceStateCyclical_Click(object sender, EventArgs e)
    {
        try
        {
            if(!this.mIsCyclicalScanActive)
            {
                this.UpdateSortIndex();

                List<IPACTwareProjectNode> lSelectedDeviceDTMProjectNodes = this.GetCurrentlySelectedDeviceNodes();

                if(lSelectedDeviceDTMProjectNodes.Count > 0)
                {
                    this.mIsCyclicalScanActive = true;

                    this.m_CycleCount = 0;
                    this.m_CycleTimeRequired = 0.0;
                    this.m_CycleTimeRequiredMin = Double.MaxValue;
                    this.m_CycleTimeRequiredMax = Double.MinValue;
                    this.UpdateCycleTimeState();

                    this.EnableDisableControlsForCyclicScan(false);
                    this.SetReadCyclicalButtonText(this.mIsCyclicalScanActive);

                    int lCycleTime = Convert.ToInt32(this.numericUpDown.Value) * 1000;
                    IPACTwareAsyncResult lResult = this.m_PWBO.Diagnosis.BeginDiagnosisUpdate(clsGuid.GetGuid(), lSelectedDeviceDTMProjectNodes.AsReadOnly(), true, lCycleTime);

                    if(lResult == null)
                    {
                        this.EnableDisableControlsForCyclicScan(true);

                        this.mIsCyclicalScanActive = false;
                        this.SetReadCyclicalButtonText(this.mIsCyclicalScanActive);

                        this.RemoveScanHighLightFromRows(true);
                    }
                }
                else
                {
                    this.ShowMessageNoNodeSelected();
                }
            }
            else
            {
                this.m_Diagnosis.BeginCancelDiagnosisUpdate(clsGuid.GetGuid());
            }
        }
        catch (Exception exc)
        {
            // On any error the exception text is shown and cancellation of the update is
            // requested.
            PWDebug.ShowData(this, (int)PWID.Enumerations.PACTwareEnumMessageTypes.MESSAGE, exc.ToString());
            this.m_Diagnosis.BeginCancelDiagnosisUpdate(clsGuid.GetGuid());
        }
    }

    /// <summary>
    /// Clears IsCurrentlyScanned on every node through the Manager, then restyles each node row
    /// from its online state. With true, the last clicked node is selected again, since
    /// highlighting may have deselected it.
    /// </summary>
    private void RemoveScanHighLightFromRows(bool doSelectLastClickedNode)
    {
        // This concurrent access protection does not protect access to grid, but to project node object!! (O/Event)
        lock (this.mProtectUpdateOfConnectState)
        {
            PWDebug.TraceIn();

            this.m_Manager.SetAllNodesIsCurrentlyScannedPropertyToFalse(this.m_Manager.RootNode);

            foreach (Row lGridTreeRow in this.gridTree.Rows)
            {
                PWNode lTreeRowUserData;

                if ((lTreeRowUserData = lGridTreeRow.UserData as PWNode) != null)
                {
                    this.UpdateDsmNodeRowStyle(lTreeRowUserData.ProjectNode);
                }
            }

            if (doSelectLastClickedNode)
            {
                // select node of row(node is currently colored by last start node connect node color, but style will be updated)
                SelectLastClickedNode();
            }
            PWDebug.TraceOut();
        }
    }

    /// <summary>
    /// Reselects and scrolls to the last clicked node's row, if that row still exists in the grid.
    /// </summary>
    private void SelectLastClickedNode()
    {
        if (this.mLastClickedNode != null)
        {
            Row lastClickedNodeRow = GetRowByProjectNode(this.mLastClickedNode.ProjectNode);

            if (null != lastClickedNodeRow)
            {
                lastClickedNodeRow.Node.EnsureVisible();
                lastClickedNodeRow.Node.Select();
            }
        }
    }

    /// <summary>
    /// Puts the scan highlight style directly on the node's row without setting IsCurrentlyScanned,
    /// so the next UpdateDsmNodeRowStyle for that node replaces it.
    /// </summary>
    private void HighLightFirstScannedNode(IPACTwareProjectNode node)
    {
        Row nodeToHighLightRow = GetRowByProjectNode(node);
        nodeToHighLightRow.Node.EnsureVisible();
        nodeToHighLightRow.Style = this.gridTree.Styles[CSTYLE_SCAN_HIGHLIGHT];
        // if cell is selected, the selected (=lightblue) color overwrites cellstyle (=red) backcolor when snapshot mode is active
        if (this.mLastClickedNode == node)
        {
            nodeToHighLightRow.Selected = false;
        }
    }

    private void SetReadCyclicalButtonText(bool isCyclicalScanActive)
    {
        string lGroup = this.GetType().Name;

        if(isCyclicalScanActive)
        {
            this.bReadDeviceStateCyclical.Text = this.m_Source.MainLanguage.GetString(lGroup, "bReadDeviceStateCyclicalStop", "Stop cylical reading device state(s)");
        }
        else
        {
            this.bReadDeviceStateCyclical.Text = this.m_Source.MainLanguage.GetString(lGroup, "bReadDeviceStateCyclical", "Read device state(s) from device(s) cyclical");
        }
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose-Methoden aufrufen", Justification = "<Ausstehend>")]
    private void ShowMessageNoNodeSelected()
    {
        string lGroup = this.GetType().Name;

        string lText  = this.m_Source.MainLanguage.GetString(lGroup, "MessageBoxTextNoDeviceSelected", "No device selected. Please select at least one device!");
        string lTitle = this.m_Source.MainLanguage.GetString(lGroup, "MessageBoxTitleNoDeviceSelected", "Error");

        System.Windows.Forms.MessageBox.Show (lText, lTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Cyclic mode also locks the one-shot button, and one-shot mode locks the cyclic button. Both
    /// lock protocol selection, checkbox editing, the select all and none buttons, and the cycle
    /// time.
    /// </summary>
    private void EnableDisableControlsForCyclicScan(bool enabled)
    {
        this.EnableDisableControlsForDiagnosisScan(enabled);
        this.bReadDeviceState.Enabled = enabled;
    }

    private void EnableDisableControlsForDiagnosisScan(bool enabled)
    {
        this.gridProtocols.Enabled = enabled;
        this.gridTree.Cols[Columns.SELECTED.ToString()].AllowEditing = enabled;
        this.gbSelection.Enabled = enabled;
        this.numericUpDown.Enabled = enabled;
    }

    private void EnableDisableControlsForOneShotScan(bool enabled)
    {
        this.EnableDisableControlsForDiagnosisScan(enabled);
        this.bReadDeviceStateCyclical.Enabled = enabled;
    }

    /// <summary>
    /// Sets the grid tooltip for the cell under the pointer. Title cells show the column caption.
    /// In node rows, the STATUS column shows the diagnosis text plus the timestamp cell text when
    /// present, the NAME column shows nothing, and other columns show the project node caption. The
    /// tooltip is reassigned only when the text differs; exceptions are swallowed and leave the
    /// previous tooltip.
    /// </summary>
    private void fgTree_MouseMove(object sender, MouseEventArgs e)
    {
        try
        {
            HitTestInfo lHitTestInfo = this.gridTree.HitTest(new Point(e.X, e.Y));

            string lText;

            if(lHitTestInfo.Row == TITEL_BAR_ROW_INDEX && lHitTestInfo.Column > -1)
            {
                lText = this.gridTree.Cols[lHitTestInfo.Column].Caption;
            }
            else if(lHitTestInfo.Row > TITEL_BAR_ROW_INDEX)
            {
                string lColumnName = this.gridTree.Cols[lHitTestInfo.Column].Name;
                PWNode lPWNode = this.gridTree.Rows[lHitTestInfo.Row].UserData as PWNode;
                if(null != lPWNode)
                {
                    IPACTwareProjectNode lProjectNode = lPWNode.ProjectNode;

                    if(lColumnName == Columns.NAME.ToString() || lColumnName == Columns.STATUS.ToString())
                    {
                        if (lColumnName == Columns.STATUS.ToString())
                        {
                            // The cast throws if the project node lacks the diagnosis interface;
                            // the surrounding catch then leaves the tooltip unchanged.
                            IPACTwareProjectNodeDiagnosis lProjectDiagnosisNode =(IPACTwareProjectNodeDiagnosis)lProjectNode;

                            if (lProjectDiagnosisNode != null)
                            {
                                string lDiagnosisNodeText = PWUtil5.DiagnosisInfo.GetText(lProjectDiagnosisNode.State);
                                string lTimeStamp = Convert.ToString(this.gridTree[lHitTestInfo.Row, Columns.TIMESTAMP.ToString()]);

                                if (String.IsNullOrEmpty(lTimeStamp))
                                {
                                    lText = lDiagnosisNodeText;
                                }
                                else
                                {
                                    lText = lDiagnosisNodeText + " - " + lTimeStamp;
                                }
                            }
                            else
                            {
                                lText = "";
                            }
                        }
                        else
                        {
                            lText = "";
                        }
                    }
                    else
                    {
                        lText = lProjectNode.Caption;
                    }
                }
                else
                {
                    lText = "";
                }
            }
            else
            {
                lText = "";
            }

            if (this.mToolTip.GetToolTip(this.gridTree) != lText)
            {
                this.mToolTip.SetToolTip(this.gridTree, lText);
            }
        }
        catch (Exception)
        {
        }


    }

    /// <summary>
    /// A right-click on the title row opens the column chooser, and on a node row the host's device
    /// menu; a left-click selects the node. The hit row is stored afterwards for the double-click
    /// handlers, whatever the button.
    /// </summary>
    private void fgTree_MouseDown(object sender, MouseEventArgs e)
    {
        try
        {
            HitTestInfo hit = this.gridTree.HitTest(new Point(e.X,e.Y));

            // open the popup-menu
            if(e.Button == MouseButtons.Right)
            {
                if (hit.Row == TITEL_BAR_ROW_INDEX)
                {
                    ShowTitleBarContextMenu(e);
                }

                else if (hit.Row > TITEL_BAR_ROW_INDEX)
                {
                    ShowProjectNodeDeviceContextMenu(hit);
                }
            }

            // one mouse-click = select project node
            if(e.Button == MouseButtons.Left)
            {
                SelectProjectNode(hit);
            }

            this.mLastClickedRowIndex = hit.Row;
        }
        catch(Exception exc)
        {
            PWDebug.ShowException(exc);
        }
    }

    /// <summary>
    /// For a device row (row 2 or below) it records the node as last clicked, tells the host to
    /// select its project node, and selects and shows the grid's current row. A click on the title
    /// or dummy root row clears the host's selection by passing null.
    /// </summary>
    private void SelectProjectNode(HitTestInfo hti)
    {
        if (hti.Row >= FIRST_NODE_ROW_INDEX)
        {
            PWNode lPWNode = this.gridTree.Rows[hti.Row].UserData as PWNode;

            if (null != lPWNode)
            {
                // remember last clicked node
                this.mLastClickedNode = lPWNode;
                this.m_Source.PWBO.BeginSetSelectedProjectNode(clsGuid.GetGuid(), lPWNode.ProjectNode);

                this.gridTree.Rows[this.gridTree.RowSel].Node.Select();
                this.gridTree.Rows[this.gridTree.RowSel].Node.EnsureVisible();
            }
        }
        else
        {
            m_Source.PWBO.BeginSetSelectedProjectNode(clsGuid.GetGuid(), null);
        }
    }

    /// <summary>
    /// Asks the host to show its device menu for the row's project node; rows without one are
    /// ignored.
    /// </summary>
    private void ShowProjectNodeDeviceContextMenu(HitTestInfo hti)
    {
        PWNode lPWNode = this.gridTree.Rows[hti.Row].UserData as PWNode;

        if(lPWNode != null && lPWNode.ProjectNode != null)
        {
            this.m_Source.UIKernel.BeginShowDeviceMenu(clsGuid.GetGuid(), lPWNode.ProjectNode);
        }

    }

    /// <summary>
    /// Builds a menu with one item per column in enum order, checked when the column is visible. It
    /// skips SELECTED, the three hidden sort columns and columns with empty captions. ONLINESTATE
    /// uses the stored localized name, and NAME is listed but disabled so it cannot be hidden. Each
    /// item's Tag holds the enum value as an int.
    /// </summary>
    private void ShowTitleBarContextMenu(MouseEventArgs e)
    {
        ContextMenu lCTXMenu = new ContextMenu();
        MenuItem    lMenuItem;

        string lText = "";

        foreach (Columns col in Enum.GetValues(typeof(Columns)))
        {
            switch (col)
            {
                case Columns.SELECTED:
                    continue;
                case Columns.STATUS_SORT:
                    continue;
                case Columns.ONLINESTATE_SORT:
                    continue;
                case Columns.ADDRESS_SORT:
                    continue;
                case Columns.ONLINESTATE:
                    lText = mOnlinStateColumnName;
                    break;

                default:
                    lText = this.gridTree.Cols[col.ToString()].Caption;
                    break;
            }
            if (!string.IsNullOrEmpty(lText))
            {
                lMenuItem         = new MenuItem(lText);
                lMenuItem.Checked = this.gridTree.Cols[col.ToString()].Visible;
                lMenuItem.Click  += new EventHandler(mnHeaderColumn_Click);
                lMenuItem.Enabled = col != Columns.NAME;
                lMenuItem.Tag     = (int)col;

                lCTXMenu.MenuItems.Add(lMenuItem);
            }
        }
        lCTXMenu.Show(this.gridTree, new Point(e.X, e.Y));
    }

    /// <summary>
    /// Toggles the visibility of the column named by the item's Tag. Unboxing the int back to
    /// Columns works because the enum's underlying type is int.
    /// </summary>
    private void mnHeaderColumn_Click(object sender, EventArgs e)
    {
        try
        {
            Columns col = (Columns)((MenuItem)sender).Tag;
            this.gridTree.Cols[col.ToString()].Visible = !this.gridTree.Cols[col.ToString()].Visible;
        }
        catch(Exception exc)
        {
            PWDebug.ShowException(exc);
        }
    }

    /// <summary>
    /// Restyles a project node's row from its online state. It sets the row style (bold online,
    /// scan highlight while scanned, otherwise normal), the style and icon of the online cell, and
    /// the ONLINESTATE_SORT key. Example: a connected online node not being scanned gets the ONLINE
    /// row style, ONLINEHIGHLIGHT on its online cell, image 3 and sort key 3. A missing row or
    /// PWNode is only logged.
    /// </summary>
    private void UpdateDsmNodeRowStyle(IPACTwareProjectNode projnode)
    {
        // This concurrent access protection does not protect access to grid, but to project node object!! (O/Event)
        lock (this.mProtectUpdateOfConnectState)
        {
            PWDebug.TraceIn();

            int onlineCol = this.gridTree.Cols[Columns.ONLINESTATE.ToString()].Index;

            Row nodeToHighLightRow = GetRowByProjectNode(projnode);

            if (null != nodeToHighLightRow)
            {
                int nodeToHighLightRowIndex = nodeToHighLightRow.Index;
                CellRange cr    = this.gridTree.GetCellRange(nodeToHighLightRowIndex, onlineCol);
                PWNode    dnode = nodeToHighLightRow.UserData as PWNode;

                if(dnode != null)
                {
                    switch (projnode.OnlineState)
                    {
                        case PACTwareEnumNodeOnlineState.ConnectedOnline:
                            // IsCurrentlyScanned is set by HighLightCurrentlyScannedNode and
                            // cleared through RemoveScanHighLightFromRows.
                            if(!dnode.IsCurrentlyScanned)
                            {
                                // Has to be always applied - independently from ScanHighLight !!!
                                nodeToHighLightRow.Style = this.gridTree.Styles[CSTYLE_ONLINE];
                            }
                            else
                            {
                                // Has to be always applied - independently from ScanHighLight !!!
                                nodeToHighLightRow.Style = this.gridTree.Styles[CSTYLE_SCAN_HIGHLIGHT];
                            }
                            cr.Style = this.gridTree.Styles[CSTYLE_ONLINEHIGHLIGHT];
                            this.gridTree.SetCellImage(nodeToHighLightRowIndex, onlineCol, mImageList.Images[mStateConnectedOnline]);

                            this.gridTree[nodeToHighLightRowIndex, Columns.ONLINESTATE_SORT.ToString()] = mStateConnectedOnline;
                            break;

                        case PACTwareEnumNodeOnlineState.ConnectedOffline:
                            if(!dnode.IsCurrentlyScanned)
                            {
                                // Has to be always applied - independently from ScanHighLight !!!
                                nodeToHighLightRow.Style = this.gridTree.Styles[CSTYLE_OFFLINE];
                            }
                            else
                            {
                                // Has to be always applied - independently from ScanHighLight !!!
                                nodeToHighLightRow.Style = this.gridTree.Styles[CSTYLE_SCAN_HIGHLIGHT];
                            }
                            cr.Style = this.gridTree.Styles[CSTYLE_NORMAL];
                            this.gridTree.SetCellImage(nodeToHighLightRowIndex, onlineCol, mImageList.Images[mStateConnectedOffline]);

                            // Here the sort key is the enum's own value, while the online and
                            // no-connection cases write image indexes.
                            this.gridTree[nodeToHighLightRowIndex, Columns.ONLINESTATE_SORT.ToString()] = (int)PACTwareEnumNodeOnlineState.ConnectedOffline;
                            break;

                        case PACTwareEnumNodeOnlineState.NoConnection:
                            nodeToHighLightRow.Style = this.gridTree.Styles[CSTYLE_NORMAL];
                            cr.Style = this.gridTree.Styles[CSTYLE_NORMAL];
                            this.gridTree.SetCellImage(nodeToHighLightRowIndex, onlineCol, mImageList.Images[mStateNoConnection]);

                            this.gridTree[nodeToHighLightRowIndex, Columns.ONLINESTATE_SORT.ToString()] = mStateNoConnection;
                            break;

                        // Unknown and any other state get no icon and sort key 0.
                        default:
                            nodeToHighLightRow.Style = this.gridTree.Styles[CSTYLE_NORMAL];
                            cr.Style = this.gridTree.Styles[CSTYLE_NORMAL];
                            this.gridTree.SetCellImage(nodeToHighLightRowIndex, onlineCol, null);

                            this.gridTree[nodeToHighLightRowIndex, Columns.ONLINESTATE_SORT.ToString()] = 0 ;
                            break;
                    }

                    // A single style named CenterImageOfColumnOnlineState is rebuilt on each call
                    // from the style just chosen for the cell. It centers the image and is then
                    // assigned to the online cell.
                    if(this.gridTree.Styles.Contains("CenterImageOfColumnOnlineState"))                    
                    {
                        this.gridTree.Styles.Remove("CenterImageOfColumnOnlineState");
                    }
                    CellStyle lCenterImageStyle = this.gridTree.Styles.Add("CenterImageOfColumnOnlineState", cr.Style);
                    lCenterImageStyle.ImageAlign = ImageAlignEnum.CenterCenter;
                    cr.Style = lCenterImageStyle;
                }
                else
                {
                    string text = string.Format("Could not find DSM node associated to project node '{0}'. Row style could not be set for this node.", projnode.Tagname);
                    PWDebug.ShowData (this, (int)PWID.Enumerations.PACTwareEnumMessageTypes.MESSAGE, text);
                }
            }
            else
            {
                string text = string.Format("Could not find row for project node '{0}'", projnode.Tagname);
                PWDebug.ShowData (this, (int)PWID.Enumerations.PACTwareEnumMessageTypes.MESSAGE, text);
            }

            PWDebug.TraceOut();
        }
    }

    /// <summary>
    /// Linear search for the row whose PWNode wraps the given project node, compared by reference.
    /// Returns null when there is none, as for non-device nodes, which ShowTree gives no row.
    /// </summary>
    private Row GetRowByProjectNode(IPACTwareProjectNode projnode)
    {
        foreach (Row lRow in this.gridTree.Rows)
        {
            PWNode lPWNode = lRow.UserData as PWNode;

            if(null != lPWNode && lPWNode.ProjectNode == projnode)
            {
                return lRow;
            }
        }

        // project node is not part of DSM nodes - should not happen
        return null;
    }

    /// <summary>
    /// Clears both grids below the title row and empties the summary; off the UI thread it posts
    /// itself and returns.
    /// </summary>
    public void Reset()
    {
        if(this.InvokeRequired)
        {
            this.BeginInvoke((MethodInvoker)this.Reset);
            return;
        }

        this.RemoveRowsFromGrids();

        this.labelSummary.Text = string.Empty;
        this.pictureBoxSummary.Image = null;
    }

    private void RemoveRowsFromGrids()
    {
        this.RemoveRowsFromGrid(this.gridTree, DUMMY_ROOT_NODE_ROW_INDEX);
        this.RemoveRowsFromGrid(this.gridProtocols, DUMMY_ROOT_NODE_ROW_INDEX);
    }

    /// <summary>
    /// Removes the rows from startRowIndex to the end; grids with no rows past that index are left
    /// unchanged.
    /// </summary>
    private void RemoveRowsFromGrid(C1.Win.C1FlexGrid.C1FlexGrid flexGrid, int startRowIndex)
    {
        if(flexGrid != null && flexGrid.Rows != null && flexGrid.Rows.Count > startRowIndex)
        {
            flexGrid.Rows.RemoveRange(startRowIndex, flexGrid.Rows.Count-startRowIndex);
        }
    }

    /// <summary>
    /// Delegate types used to re-post Manager events to the UI thread with their arguments.
    /// </summary>
    private delegate void RefreshRowGuiInvoker (PWNode n, bool isCalledByDiagnosisUpdateEvent);
    private delegate void ReselectProtocolGuiInvoker (PACTwareProtocol p);

    /// <summary>
    /// Ticks a protocol's checkbox when the Manager asks for it. OnGoingReselection is set around
    /// the write, so the CellChanged it raises refreshes SelectedProtocols without starting
    /// SelectByProtocol.
    /// </summary>
    private void Manager_ReselectProtocol (PACTwareProtocol prot)
    {
        if (InvokeRequired)
        {
            this.BeginInvoke (new ReselectProtocolGuiInvoker (this.Manager_ReselectProtocol), new object[]{prot});
            return;
        }

        this.OnGoingReselection = true;
        Row r = this.GetRowForUserData (this.gridProtocols, prot);
        r [(int)Columns.SELECTED] = true;
        this.OnGoingReselection = false;
    }

    /// <summary>
    /// Highlights the node the Manager is about to scan; off the UI thread it posts itself with the
    /// same arguments.
    /// </summary>
    private void Manager_BeforeStartDiagnosisUpdate (object sender, PWNode node)
    {
        PWDebug.TraceIn();

        if (base.InvokeRequired)
        {
            this.BeginInvoke (new PWDiagnosisDeviceStateManager.BusinessObjects.Manager.BeforeStartDiagnosisUpdateDelegate (this.Manager_BeforeStartDiagnosisUpdate), new object[]{sender, node});
        }
        else
        {
            this.HighLightCurrentlyScannedNode(node);
        }

        PWDebug.TraceOut();
    }

    /// <summary>
    /// Refreshes the row of a node the Manager changed and recomputes the summary; nodes without a
    /// row are ignored. IsDisposed is checked first because BeginInvoke on a disposed control
    /// throws.
    /// </summary>
    private void Manager_DoRefreshEvent (PWNode n, bool isCalledByDiagnosisUpdateEvent)
    {
        // dealing with multiple recalls
        try
        {
            if(!this.IsDisposed)
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke (new RefreshRowGuiInvoker (this.Manager_DoRefreshEvent),new object[]{n, isCalledByDiagnosisUpdateEvent});
                }
                else
                {
                    Row r = this.GetRowForUserData (this.gridTree, n);
                    if (r != null)
                    {
                        this.FillColumns(r, r.UserData as PWNode);
                        this.UpdateDeviceStateSummary();
                    }
                }
            }
        }
        catch(Exception exc)
        {
            string.Format ("Error occurred while trying to display updated diagnosis state for DTM '{0}'.", n.ProjectNode.Caption);
            PWDebug.ShowException (exc);
        }
    }

    /// <summary>
    /// Updates the name cell when a device project node reports a new tag name; InsertNode adds
    /// this handler for each node.
    /// </summary>
    private void ProjectNode_TagnameEvent (object sender, PWID.EventArgs.PACTwareEventBaseArgs e)
    {
        IPACTwareProjectNode lPrjNode = sender as IPACTwareProjectNode;
        if (lPrjNode != null)
        {
            if (lPrjNode.NodeTyp == PACTwareEnumProjectNodeTyp.Device)
            {
                Row lRow = this.GetRowByProjectNode(lPrjNode);
                if (lRow != null)
                {
                    this.SetName(lRow, lPrjNode.Tagname);
                }
            }
        }
    }

    /// <summary>
    /// Updates the address cell and its numeric sort key when a device project node reports a new
    /// address.
    /// </summary>
    private void ProjectNode_AddressEvent (object sender, PWID.EventArgs.PACTwareEventBaseArgs e)
    {
        IPACTwareProjectNode lPrjNode = sender as IPACTwareProjectNode;
        if (lPrjNode != null)
        {
            if (lPrjNode.NodeTyp == PACTwareEnumProjectNodeTyp.Device)
            {
                Row lRow = this.GetRowByProjectNode(lPrjNode);
                if (lRow != null)
                {
                    this.SetAddress(lRow, lPrjNode.Address);
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the Manager's selected protocol list on every cell change. Unless a reselection
    /// is running, it then lets the Manager select nodes by those protocols, starting at the root
    /// node.
    /// </summary>
    private void gridProtocols_CellChanged(object sender, RowColEventArgs e)
    {
        this.m_Manager.SelectedProtocols = this.GetSelectedProtocols();

        if (!this.OnGoingReselection) // only do a reselect, when we are not doing one
        {
            this.m_Manager.SelectByProtocol(this.m_Manager.SelectedProtocols, this.mRootNode);
        }
    }

    /// <summary>
    /// Starts or cancels a single diagnosis pass over the selected devices, passing false for
    /// cyclic and 0 ms. It handles start and cancel the same way as the cyclic button. Unlike the
    /// cyclic button, it leaves the cycle statistics untouched and locks the cyclic button instead
    /// of the one-shot one.
    /// </summary>
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose-Methoden aufrufen", Justification = "<Ausstehend>")]
    [SuppressMessage("Microsoft.Globalization", "CA1303:Literale nicht als lokalisierte Parameter übergeben", Justification = "<Ausstehend>")]
    private void bReadDeviceState_Click(object sender, EventArgs e)
    {
        try
        {
            if(! this.mIsOneShotScanActive)
            {
                this.UpdateSortIndex();

                List<IPACTwareProjectNode> lSelectedDeviceDTMProjectNodes = this.GetCurrentlySelectedDeviceNodes();

                if(lSelectedDeviceDTMProjectNodes.Count != 0)
                {
                    this.mIsOneShotScanActive = true;

                    this.EnableDisableControlsForOneShotScan(false);
                    this.SetOneShotButtonText(true);

                    IPACTwareAsyncResult lResult = this.m_PWBO.Diagnosis.BeginDiagnosisUpdate(clsGuid.GetGuid(), lSelectedDeviceDTMProjectNodes.AsReadOnly(), false, 0);

                    if(lResult == null)
                    {
                        this.EnableDisableControlsForOneShotScan(true);

                        this.mIsOneShotScanActive = false;
                        this.SetOneShotButtonText(this.mIsOneShotScanActive);

                        this.RemoveScanHighLightFromRows(true);
                    }
                }
                else
                {
                    this.ShowMessageNoNodeSelected();
                }
            }
            else
            {
                this.m_Diagnosis.BeginCancelDiagnosisUpdate(clsGuid.GetGuid());
            }
        }
        catch(Exception exc)
        {
            PWDebug.ShowData(this, (int)PWID.Enumerations.PACTwareEnumMessageTypes.MESSAGE, exc.ToString());
            this.m_Diagnosis.BeginCancelDiagnosisUpdate(clsGuid.GetGuid());
        }
    }

    /// <summary>
    /// Asks the parent window to unload this control.
    /// </summary>
    private void bClose_Click(object sender, EventArgs e)
    {
        this.ControlParent.BeginUnload(clsGuid.GetGuid());
    }

    /// <summary>
    /// Opens the device state view add-in in a free window, passing a marker string as its UI type
    /// info. If that add-in is not loaded, a localized error message is shown through the host
    /// instead.
    /// </summary>
    private void bCloseShowStateView_Click(object sender, EventArgs e)
    {
        // show state view addin
        IPACTwareAddinKernel lAddinKernel = this.m_Source.UIKernel.GetAddin("{C8AC2041-0BCB-4268-84CE-E226F7734521}");

        if(lAddinKernel == null)
        {
            string lText  = this.m_Source.MainLanguage.GetString ("MainForm", "DSVAddinNotLoaded", "The add-in \"Device state view\" is currently not loaded. Please use the Add-in manager to load this add-in!");
            string lTitle = this.m_Source.MainLanguage.GetString ("MainForm", "DSVAddinNotLoadedTitle", "Add-in \"Device state view\" is not loaded");

            AsyncActionHelper.ShowMessageBox(this.m_Source.UIKernel, this, lText, lTitle, PWID.Enumerations.PACTwareEnumMessageTypes.Error);
            return;
        }

        this.m_Source.UIKernel.BeginShowWindow(clsGuid.GetGuid(), lAddinKernel, PACTwareEnumUserinterfaceType.Free, "###DiagnosisSTATEVIEWLOAD###");
    }

    /// <summary>
    /// Counts a finished cycle and converts its duration from milliseconds to seconds with one
    /// decimal, rounding halves away from zero. Example: 1234 ms gives 1.2 and 1250 ms gives 1.3.
    /// Min and max are updated, the status strip is refreshed, and the scan highlight is cleared
    /// without reselecting the last clicked node.
    /// </summary>
    private void Diagnosis_DiagnosisUpdateCycleFinishedEvent(object sender, PACTwareEventActionUpdateCyleFinishArgs e)
    {
        try
        {
            PWDebug.TraceIn();

            if ( base.InvokeRequired )
            {
                base.BeginInvoke ( new EventHandler<PACTwareEventActionUpdateCyleFinishArgs>(this.Diagnosis_DiagnosisUpdateCycleFinishedEvent), new object[]{sender, e} );
            }
            else
            {
                this.m_CycleCount += 1;

                this.m_CycleTimeRequired = Math.Round(Convert.ToDouble(e.CycleTimeReallyRequired) / 1000.0, 1, MidpointRounding.AwayFromZero);
                
                if(this.m_CycleTimeRequiredMin > m_CycleTimeRequired)
                {
                    this.m_CycleTimeRequiredMin = m_CycleTimeRequired;
                }

                if(this.m_CycleTimeRequiredMax < m_CycleTimeRequired)
                {
                    this.m_CycleTimeRequiredMax = m_CycleTimeRequired;
                }

                this.UpdateCycleTimeState();

                this.RemoveScanHighLightFromRows(false);
            }

            PWDebug.TraceOut();
        }
        catch(Exception exc)
        {
            PWDebug.ShowException (exc);
        }
    }

    /// <summary>
    /// Handles the end of any diagnosis update. It clears both scan flags, resets both button
    /// texts, enables all controls, and removes the highlight while reselecting the last clicked
    /// node. It does not check which mode was running, so one-shot and cyclic updates end the same
    /// way.
    /// </summary>
    private void Diagnosis_DiagnosisUpdateEvent(object sender, PWID.EventArgs.PACTwareEventActionDiagnosisUpdateArgs e)
    {
        try
        {
            PWDebug.TraceIn();

            if ( base.InvokeRequired )
            {
                base.BeginInvoke ( new EventHandler<PWID.EventArgs.PACTwareEventActionDiagnosisUpdateArgs>(this.Diagnosis_DiagnosisUpdateEvent), new object[]{sender, e} );
            }
            else
            {
                this.mIsCyclicalScanActive = false;
                this.mIsOneShotScanActive  = false;

                this.SetOneShotButtonText(this.mIsOneShotScanActive);
                this.SetReadCyclicalButtonText(this.mIsCyclicalScanActive);

                this.EnableDisableControlsForCyclicScan(true);
                this.EnableDisableControlsForOneShotScan(true);

                this.RemoveScanHighLightFromRows(true);
            }

            PWDebug.TraceOut();
        }
        catch (Exception exc)
        {
            PWDebug.ShowException (exc);
        }
    }

    #endregion Private methods
    }
    }
