namespace se;

using System.ComponentModel;
using System.Windows.Forms;

partial class frmMain
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if(disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(frmMain));
        imlMain = new System.Windows.Forms.ImageList(components);
        stsMain = new System.Windows.Forms.StatusStrip();
        lblInfo = new System.Windows.Forms.ToolStripStatusLabel();
        imlSettings = new System.Windows.Forms.ImageList(components);
        edtServer = new System.Windows.Forms.TextBox();
        lblServer = new System.Windows.Forms.Label();
        lblUser = new System.Windows.Forms.Label();
        edtUser = new System.Windows.Forms.TextBox();
        lblPass = new System.Windows.Forms.Label();
        edtPass = new System.Windows.Forms.TextBox();
        lblDatabase = new System.Windows.Forms.Label();
        edtDatabase = new System.Windows.Forms.TextBox();
        btnCheckConfiguration = new System.Windows.Forms.Button();
        btnSave = new System.Windows.Forms.Button();
        optAuthWindows = new System.Windows.Forms.RadioButton();
        optAuthSQLUser = new System.Windows.Forms.RadioButton();
        tabControl1 = new System.Windows.Forms.TabControl();
        tabDB = new System.Windows.Forms.TabPage();
        lblDbInfo = new System.Windows.Forms.Label();
        tabWebApp = new System.Windows.Forms.TabPage();
        edtAppCertPass = new System.Windows.Forms.TextBox();
        edtAppCertPath = new System.Windows.Forms.TextBox();
        lblAppCertPass = new System.Windows.Forms.Label();
        lblAppCertPath = new System.Windows.Forms.Label();
        chbAppUseHttps = new System.Windows.Forms.CheckBox();
        edtAppHttpsPort = new System.Windows.Forms.NumericUpDown();
        lblAppHttps = new System.Windows.Forms.Label();
        lblAppHttp = new System.Windows.Forms.Label();
        lblAppProtokoll = new System.Windows.Forms.Label();
        btnSaveApp = new System.Windows.Forms.Button();
        lblAppPort = new System.Windows.Forms.Label();
        edtAppHttpPort = new System.Windows.Forms.NumericUpDown();
        tabService = new System.Windows.Forms.TabPage();
        btnOpenWinSC = new Button();
        imlStatus = new ImageList(components);
        lblServiceStartAs = new Label();
        lblServiceStartType = new Label();
        btnServiceStart = new Button();
        btnServiceStop = new Button();
        lblServiceStatusH = new Label();
        lblServiceStatus = new Label();
        lblServiceStartAsH = new Label();
        lblServiceStartTypeH = new Label();
        lblServiceName = new Label();
        lblServiceNameH = new Label();
        lblReloadServiceDetails = new LinkLabel();
        pnlStatus = new Panel();
        lblStatusApplication = new LinkLabel();
        lblStatusDienst = new Label();
        lblStatusDB = new Label();
        stsMain.SuspendLayout();
        tabControl1.SuspendLayout();
        tabDB.SuspendLayout();
        tabWebApp.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)edtAppHttpsPort).BeginInit();
        ((System.ComponentModel.ISupportInitialize)edtAppHttpPort).BeginInit();
        tabService.SuspendLayout();
        pnlStatus.SuspendLayout();
        SuspendLayout();
        // 
        // imlMain
        // 
        imlMain.ColorDepth = ColorDepth.Depth8Bit;
        resources.ApplyResources(imlMain, "imlMain");
        imlMain.TransparentColor = Color.Transparent;
        // 
        // stsMain
        // 
        stsMain.ImageScalingSize = new Size(20, 20);
        stsMain.Items.AddRange([lblInfo]);
        resources.ApplyResources(stsMain, "stsMain");
        stsMain.Name = "stsMain";
        // 
        // lblInfo
        // 
        resources.ApplyResources(lblInfo, "lblInfo");
        lblInfo.Name = "lblInfo";
        // 
        // imlSettings
        // 
        imlSettings.ColorDepth = ColorDepth.Depth8Bit;
        imlSettings.ImageStream = (ImageListStreamer)resources.GetObject("imlSettings.ImageStream");
        imlSettings.TransparentColor = Color.Transparent;
        imlSettings.Images.SetKeyName(0, "users3.png");
        imlSettings.Images.SetKeyName(1, "users4_edit.png");
        // 
        // edtServer
        // 
        resources.ApplyResources(edtServer, "edtServer");
        edtServer.Name = "edtServer";
        edtServer.TextChanged += SetStep1;
        // 
        // lblServer
        // 
        resources.ApplyResources(lblServer, "lblServer");
        lblServer.Name = "lblServer";
        // 
        // lblUser
        // 
        resources.ApplyResources(lblUser, "lblUser");
        lblUser.Name = "lblUser";
        // 
        // edtUser
        // 
        resources.ApplyResources(edtUser, "edtUser");
        edtUser.Name = "edtUser";
        edtUser.TextChanged += SetStep1;
        // 
        // lblPass
        // 
        resources.ApplyResources(lblPass, "lblPass");
        lblPass.Name = "lblPass";
        // 
        // edtPass
        // 
        resources.ApplyResources(edtPass, "edtPass");
        edtPass.Name = "edtPass";
        edtPass.TextChanged += SetStep1;
        // 
        // lblDatabase
        // 
        resources.ApplyResources(lblDatabase, "lblDatabase");
        lblDatabase.Name = "lblDatabase";
        // 
        // edtDatabase
        // 
        resources.ApplyResources(edtDatabase, "edtDatabase");
        edtDatabase.Name = "edtDatabase";
        edtDatabase.TextChanged += SetStep1;
        // 
        // btnCheckConfiguration
        // 
        resources.ApplyResources(btnCheckConfiguration, "btnCheckConfiguration");
        btnCheckConfiguration.Name = "btnCheckConfiguration";
        btnCheckConfiguration.UseVisualStyleBackColor = true;
        btnCheckConfiguration.Click += btnCheckConfiguration_Click;
        // 
        // btnSave
        // 
        resources.ApplyResources(btnSave, "btnSave");
        btnSave.Name = "btnSave";
        btnSave.UseVisualStyleBackColor = true;
        btnSave.Click += btnSave_Click;
        // 
        // optAuthWindows
        // 
        resources.ApplyResources(optAuthWindows, "optAuthWindows");
        optAuthWindows.Checked = true;
        optAuthWindows.Name = "optAuthWindows";
        optAuthWindows.TabStop = true;
        optAuthWindows.UseVisualStyleBackColor = true;
        optAuthWindows.Click += optAuthWindows_Click;
        // 
        // optAuthSQLUser
        // 
        resources.ApplyResources(optAuthSQLUser, "optAuthSQLUser");
        optAuthSQLUser.Name = "optAuthSQLUser";
        optAuthSQLUser.UseVisualStyleBackColor = true;
        optAuthSQLUser.Click += optAuthSQLUser_Click;
        // 
        // tabControl1
        // 
        tabControl1.Controls.Add(tabDB);
        tabControl1.Controls.Add(tabWebApp);
        tabControl1.Controls.Add(tabService);
        resources.ApplyResources(tabControl1, "tabControl1");
        tabControl1.Name = "tabControl1";
        tabControl1.SelectedIndex = 0;
        // 
        // tabDB
        // 
        tabDB.Controls.Add(lblDbInfo);
        tabDB.Controls.Add(edtPass);
        tabDB.Controls.Add(optAuthSQLUser);
        tabDB.Controls.Add(edtServer);
        tabDB.Controls.Add(optAuthWindows);
        tabDB.Controls.Add(lblServer);
        tabDB.Controls.Add(btnSave);
        tabDB.Controls.Add(edtUser);
        tabDB.Controls.Add(btnCheckConfiguration);
        tabDB.Controls.Add(lblUser);
        tabDB.Controls.Add(lblDatabase);
        tabDB.Controls.Add(lblPass);
        tabDB.Controls.Add(edtDatabase);
        resources.ApplyResources(tabDB, "tabDB");
        tabDB.Name = "tabDB";
        tabDB.UseVisualStyleBackColor = true;
        // 
        // lblDbInfo
        // 
        lblDbInfo.ForeColor = Color.Red;
        resources.ApplyResources(lblDbInfo, "lblDbInfo");
        lblDbInfo.Name = "lblDbInfo";
        // 
        // tabWebApp
        // 
        tabWebApp.Controls.Add(edtAppCertPass);
        tabWebApp.Controls.Add(edtAppCertPath);
        tabWebApp.Controls.Add(lblAppCertPass);
        tabWebApp.Controls.Add(lblAppCertPath);
        tabWebApp.Controls.Add(chbAppUseHttps);
        tabWebApp.Controls.Add(edtAppHttpsPort);
        tabWebApp.Controls.Add(lblAppHttps);
        tabWebApp.Controls.Add(lblAppHttp);
        tabWebApp.Controls.Add(lblAppProtokoll);
        tabWebApp.Controls.Add(btnSaveApp);
        tabWebApp.Controls.Add(lblAppPort);
        tabWebApp.Controls.Add(edtAppHttpPort);
        resources.ApplyResources(tabWebApp, "tabWebApp");
        tabWebApp.Name = "tabWebApp";
        tabWebApp.UseVisualStyleBackColor = true;
        // 
        // edtAppCertPass
        // 
        resources.ApplyResources(edtAppCertPass, "edtAppCertPass");
        edtAppCertPass.Name = "edtAppCertPass";
        edtAppCertPass.ReadOnly = true;
        edtAppCertPass.TextChanged += appActivateSaveBtn;
        // 
        // edtAppCertPath
        // 
        resources.ApplyResources(edtAppCertPath, "edtAppCertPath");
        edtAppCertPath.Name = "edtAppCertPath";
        edtAppCertPath.ReadOnly = true;
        edtAppCertPath.TextChanged += appActivateSaveBtn;
        // 
        // lblAppCertPass
        // 
        resources.ApplyResources(lblAppCertPass, "lblAppCertPass");
        lblAppCertPass.Name = "lblAppCertPass";
        // 
        // lblAppCertPath
        // 
        resources.ApplyResources(lblAppCertPath, "lblAppCertPath");
        lblAppCertPath.Name = "lblAppCertPath";
        // 
        // chbAppUseHttps
        // 
        resources.ApplyResources(chbAppUseHttps, "chbAppUseHttps");
        chbAppUseHttps.Name = "chbAppUseHttps";
        chbAppUseHttps.UseVisualStyleBackColor = false;
        chbAppUseHttps.Click += appActivateSaveBtn;
        // 
        // edtAppHttpsPort
        // 
        resources.ApplyResources(edtAppHttpsPort, "edtAppHttpsPort");
        edtAppHttpsPort.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
        edtAppHttpsPort.Name = "edtAppHttpsPort";
        edtAppHttpsPort.ReadOnly = true;
        edtAppHttpsPort.ValueChanged += appActivateSaveBtn;
        // 
        // lblAppHttps
        // 
        resources.ApplyResources(lblAppHttps, "lblAppHttps");
        lblAppHttps.Name = "lblAppHttps";
        // 
        // lblAppHttp
        // 
        resources.ApplyResources(lblAppHttp, "lblAppHttp");
        lblAppHttp.Name = "lblAppHttp";
        // 
        // lblAppProtokoll
        // 
        resources.ApplyResources(lblAppProtokoll, "lblAppProtokoll");
        lblAppProtokoll.Name = "lblAppProtokoll";
        // 
        // btnSaveApp
        // 
        resources.ApplyResources(btnSaveApp, "btnSaveApp");
        btnSaveApp.Name = "btnSaveApp";
        btnSaveApp.UseVisualStyleBackColor = true;
        btnSaveApp.Click += btnSaveApp_Click;
        // 
        // lblAppPort
        // 
        resources.ApplyResources(lblAppPort, "lblAppPort");
        lblAppPort.Name = "lblAppPort";
        // 
        // edtAppHttpPort
        // 
        resources.ApplyResources(edtAppHttpPort, "edtAppHttpPort");
        edtAppHttpPort.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
        edtAppHttpPort.Name = "edtAppHttpPort";
        edtAppHttpPort.ValueChanged += appActivateSaveBtn;
        // 
        // tabService
        // 
        tabService.Controls.Add(btnOpenWinSC);
        tabService.Controls.Add(lblServiceStartAs);
        tabService.Controls.Add(lblServiceStartType);
        tabService.Controls.Add(btnServiceStart);
        tabService.Controls.Add(btnServiceStop);
        tabService.Controls.Add(lblServiceStatusH);
        tabService.Controls.Add(lblServiceStatus);
        tabService.Controls.Add(lblServiceStartAsH);
        tabService.Controls.Add(lblServiceStartTypeH);
        tabService.Controls.Add(lblServiceName);
        tabService.Controls.Add(lblServiceNameH);
        resources.ApplyResources(tabService, "tabService");
        tabService.Name = "tabService";
        tabService.UseVisualStyleBackColor = true;
        // 
        // btnOpenWinSC
        // 
        resources.ApplyResources(btnOpenWinSC, "btnOpenWinSC");
        btnOpenWinSC.ImageList = imlStatus;
        btnOpenWinSC.Name = "btnOpenWinSC";
        btnOpenWinSC.UseVisualStyleBackColor = true;
        btnOpenWinSC.Click += btnOpenWinSC_Click;
        // 
        // imlStatus
        // 
        imlStatus.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
        imlStatus.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imlStatus.ImageStream");
        imlStatus.TransparentColor = System.Drawing.Color.Transparent;
        imlStatus.Images.SetKeyName(0, "data.png");
        imlStatus.Images.SetKeyName(1, "data_ok.png");
        imlStatus.Images.SetKeyName(2, "data_error.png");
        imlStatus.Images.SetKeyName(3, "gear.png");
        imlStatus.Images.SetKeyName(4, "gear_run.png");
        imlStatus.Images.SetKeyName(5, "gear_stop.png");
        imlStatus.Images.SetKeyName(6, "application.png");
        imlStatus.Images.SetKeyName(7, "application_run.png");
        imlStatus.Images.SetKeyName(8, "application_stop.png");
        imlStatus.Images.SetKeyName(9, "bullet_triangle_glass_green.png");
        imlStatus.Images.SetKeyName(10, "bullet_square_glass_red.png");
        imlStatus.Images.SetKeyName(11, "import.png");
        // 
        // lblServiceStartAs
        // 
        resources.ApplyResources(lblServiceStartAs, "lblServiceStartAs");
        lblServiceStartAs.Name = "lblServiceStartAs";
        // 
        // lblServiceStartType
        // 
        resources.ApplyResources(lblServiceStartType, "lblServiceStartType");
        lblServiceStartType.Name = "lblServiceStartType";
        // 
        // btnServiceStart
        // 
        resources.ApplyResources(btnServiceStart, "btnServiceStart");
        btnServiceStart.ImageList = imlStatus;
        btnServiceStart.Name = "btnServiceStart";
        btnServiceStart.UseVisualStyleBackColor = true;
        btnServiceStart.Click += btnServiceStart_Click;
        // 
        // btnServiceStop
        // 
        resources.ApplyResources(btnServiceStop, "btnServiceStop");
        btnServiceStop.ImageList = imlStatus;
        btnServiceStop.Name = "btnServiceStop";
        btnServiceStop.UseVisualStyleBackColor = true;
        btnServiceStop.Click += btnServiceStop_Click;
        // 
        // lblServiceStatusH
        // 
        resources.ApplyResources(lblServiceStatusH, "lblServiceStatusH");
        lblServiceStatusH.Name = "lblServiceStatusH";
        // 
        // lblServiceStatus
        // 
        resources.ApplyResources(lblServiceStatus, "lblServiceStatus");
        lblServiceStatus.Name = "lblServiceStatus";
        // 
        // lblServiceStartAsH
        // 
        resources.ApplyResources(lblServiceStartAsH, "lblServiceStartAsH");
        lblServiceStartAsH.Name = "lblServiceStartAsH";
        // 
        // lblServiceStartTypeH
        // 
        resources.ApplyResources(lblServiceStartTypeH, "lblServiceStartTypeH");
        lblServiceStartTypeH.Name = "lblServiceStartTypeH";
        // 
        // lblServiceName
        // 
        resources.ApplyResources(lblServiceName, "lblServiceName");
        lblServiceName.Name = "lblServiceName";
        // 
        // lblServiceNameH
        // 
        resources.ApplyResources(lblServiceNameH, "lblServiceNameH");
        lblServiceNameH.Name = "lblServiceNameH";
        // 
        // lblReloadServiceDetails
        // 
        resources.ApplyResources(lblReloadServiceDetails, "lblReloadServiceDetails");
        lblReloadServiceDetails.ImageList = imlStatus;
        lblReloadServiceDetails.Name = "lblReloadServiceDetails";
        lblReloadServiceDetails.TabStop = true;
        lblReloadServiceDetails.Click += lblReloadServiceDetails_Click;
        // 
        // pnlStatus
        // 
        pnlStatus.Controls.Add(lblReloadServiceDetails);
        pnlStatus.Controls.Add(lblStatusApplication);
        pnlStatus.Controls.Add(lblStatusDienst);
        pnlStatus.Controls.Add(lblStatusDB);
        resources.ApplyResources(pnlStatus, "pnlStatus");
        pnlStatus.Name = "pnlStatus";
        // 
        // lblStatusApplication
        // 
        resources.ApplyResources(lblStatusApplication, "lblStatusApplication");
        lblStatusApplication.ImageList = imlStatus;
        lblStatusApplication.Name = "lblStatusApplication";
        lblStatusApplication.TabStop = true;
        lblStatusApplication.VisitedLinkColor = Color.Blue;
        lblStatusApplication.LinkClicked += lblStatusApplication_LinkClicked;
        // 
        // lblStatusDienst
        // 
        lblStatusDienst.AutoEllipsis = true;
        resources.ApplyResources(lblStatusDienst, "lblStatusDienst");
        lblStatusDienst.ImageList = imlStatus;
        lblStatusDienst.Name = "lblStatusDienst";
        // 
        // lblStatusDB
        // 
        resources.ApplyResources(lblStatusDB, "lblStatusDB");
        lblStatusDB.ImageList = imlStatus;
        lblStatusDB.Name = "lblStatusDB";
        // 
        // frmMain
        // 
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(pnlStatus);
        Controls.Add(tabControl1);
        Controls.Add(stsMain);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "frmMain";
        Shown += frmMain_Shown;
        stsMain.ResumeLayout(false);
        stsMain.PerformLayout();
        tabControl1.ResumeLayout(false);
        tabDB.ResumeLayout(false);
        tabDB.PerformLayout();
        tabWebApp.ResumeLayout(false);
        tabWebApp.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)edtAppHttpsPort).EndInit();
        ((System.ComponentModel.ISupportInitialize)edtAppHttpPort).EndInit();
        tabService.ResumeLayout(false);
        tabService.PerformLayout();
        pnlStatus.ResumeLayout(false);
        pnlStatus.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    private System.Windows.Forms.ImageList imlMain;
    private System.Windows.Forms.StatusStrip stsMain;
    private System.Windows.Forms.ToolStripStatusLabel lblInfo;
    private System.Windows.Forms.ImageList imlSettings;

    private System.Windows.Forms.TextBox edtServer;
    private System.Windows.Forms.Label lblServer;
    private System.Windows.Forms.Label lblUser;
    private System.Windows.Forms.TextBox edtUser;
    private System.Windows.Forms.Label lblPass;
    private System.Windows.Forms.TextBox edtPass;
    private System.Windows.Forms.Label lblDatabase;
    private System.Windows.Forms.TextBox edtDatabase;
    private System.Windows.Forms.Button btnCheckConfiguration;
    private System.Windows.Forms.Button btnSave;
    private System.Windows.Forms.RadioButton optAuthWindows;
    private System.Windows.Forms.RadioButton optAuthSQLUser;
    private TabControl tabControl1;
    private TabPage tabDB;
    private TabPage tabService;
    private TabPage tabWebApp;
    private Panel pnlStatus;
    private LinkLabel lblStatusApplication;
    private ImageList imlStatus;
    private Label lblStatusDienst;
    private Label lblStatusDB;
    private NumericUpDown edtAppHttpPort;
    private Label lblServiceStartAsH;
    private Label lblServiceStartTypeH;
    private Label lblServiceName;
    private Label lblServiceNameH;
    private Label lblAppPort;
    private Button btnSaveApp;
    private Label lblServiceStatus;
    private Label lblServiceStatusH;
    private Label lblAppProtokoll;
    private Button btnServiceStart;
    private Button btnServiceStop;
    private Label lblAppHttps;
    private Label lblAppHttp;
    private NumericUpDown edtAppHttpsPort;
    private CheckBox chbAppUseHttps;
    private TextBox edtAppCertPass;
    private TextBox edtAppCertPath;
    private Label lblAppCertPass;
    private Label lblAppCertPath;
    private Label lblServiceStartType;
    private Label lblServiceStartAs;
    private Button btnOpenWinSC;
    private LinkLabel lblReloadServiceDetails;
    private Label lblDbInfo;
}
