/*
 * Loads an appsettings.json one folder above the working directory into a form with database, web
 * app and Windows service tabs, and writes changes back. On first show, Loading reads the
 * settings, fills the fields, reads the service details, checks the service status and picks a
 * start tab. The database check is skipped until the user asks for it. The database Save button is
 * enabled only after a successful check and is disabled by any later edit of the database fields.
 * The web app Save button is enabled by any edit on that tab. Both service buttons refresh the
 * status once the action is done.
 */
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using Microsoft.Data.SqlClient;
using System.Linq;
using WelviVel.Classes;
using WelviVel.Helpers;
using static WelviVel.Classes.UAppSettings;

namespace se;

public partial class frmMain : Form
{
    public frmMain()
    {
        InitializeComponent();
        // Builds the status bar text from the assembly version; the trailing year range is added
        // only when the current year is past the threshold in the condition.
        lblInfo.Text = "v" + Assembly.GetAssembly(typeof(Program))?.GetName().Version?.ToString() + " © by Obdania IT-Solutions GmbH 2024" +
            (DateTime.Now.Year > 2022 ? " - " + DateTime.Now.Year.ToString() : "");
        // The reload link runs a full Loading with the database check, and it is shown only while
        // a debugger is attached.
        lblReloadServiceDetails.Visible = Debugger.IsAttached;
    }

    /// <summary>
    /// Resolved against the current working directory, not the executable's folder, so the result
    /// depends on where the process was started.
    /// </summary>
    private readonly string PATH_APPSETTINGS_JSON = Directory.GetCurrentDirectory() + @"\..\appsettings.json";
    private string serviceName { get; set; }
    private string applicationLink { get; set; }


    //for DB Connection
    readonly int STATUS_DB;
    /// <summary>
    /// These values are image indexes into imlStatus (1 data_ok, 2 data_error); STATUS_DB has no
    /// initializer and so is 0, which is data.png.
    /// </summary>
    readonly int STATUS_DB_OK =1;
    readonly int STATUS_DB_ERROR =2;

    //for Dienst
    readonly int STATUS_SERVICE = 3;
    /// <summary>
    /// Indexes 3, 4 and 5 of imlStatus are gear, gear_run and gear_stop.
    /// </summary>
    readonly int STATUS_SERVICE_OK = 4;
    readonly int STATUS_SERVICE_ERROR = 5;

    private void frmMain_Shown(object sender, EventArgs e)
    {
        // Passes false so the first show never opens a SQL connection; the DB label asks the user
        // to run the check instead.
        Loading(false);
    }

    private void Loading(bool statusDb = true)
    {
        Cursor.Current = Cursors.WaitCursor;
        try
        {
            string res;
            // A missing or unreadable settings file stops here, so the service and status steps
            // never run against empty values.
            if(!LoadAppSettings(out res))
            {
                Msg.Error(res);
                return;
            }
            // A service failure is only reported, and the status check below still runs.
            if(!LoadServiceSettings(out res))
            {
                Msg.Error(res);
            }

            CheckStatus(statusDb);
            SetTabIndexByStatus();
        }
        catch(InvalidOperationException ex)
        {
            Msg.Error( ex.Message );
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }
    }

    /// <summary>
    /// load Service details
    /// </summary>
    private bool LoadServiceSettings(out string aRes)
    {
        aRes = "";
        try
        {
            // serviceName is filled by LoadAppSettings, so this must run after it; an empty name
            // means the settings had no ServiceName.
            if(string.IsNullOrEmpty(serviceName))
            {
                aRes = "No Service selected. Check AppSettings.";
                return false;
            }
            lblServiceName.Text = UService.GetDisplayName(serviceName);
            lblServiceStartType.Text = UService.GetStartMode(serviceName).ToString();
            lblServiceStartAs.Text = UService.TryGetStartServiceAs(serviceName);
        }
        catch
        {
            aRes = "Error loading service details";
        }

        // Success is judged by the message staying empty, so any exception from the three lookups
        // turns the result false.
        return aRes == "";
    }
    private void SetTabIndexByStatus()
    {
        // Picks the first tab that still needs attention: DB tab (0) if the DB image is not OK,
        // web app tab (1) if the HTTP port is 0, else the service tab (2). After a first show
        // without a DB check, the DB tab is chosen unless the label already shows the OK image.
        if(lblStatusDB.ImageIndex != STATUS_DB_OK)
        {
            tabControl1.SelectedIndex = 0;
            return;
        }
        if(edtAppHttpPort.Value == 0)
        {
            tabControl1.SelectedIndex = 1;
            return;
        }
        tabControl1.SelectedIndex = 2;
    }
    

    /// <summary>
    /// With false the master database is used, so server and credentials can be tested before the
    /// target database exists. Example: server "srv", database "db", Windows auth gives
    /// "Server=srv;Database=db;Trusted_Connection=True;MultipleActiveResultSets=true;TrustServerCertificate=true;".
    /// </summary>
    private string GetConnectionString(bool AUseDatabase)
    {
        string res = "Server=" + edtServer.Text + ";";
        if(AUseDatabase)
        {
            res += "Database=" + edtDatabase.Text + ";";
        }
        else
        {
            res += "Database=master;";

        }
        if(optAuthWindows.Checked)
        {
            res += "Trusted_Connection=True;";
        }
        else
        {
            res += "User ID=" + edtUser.Text + ";Password=" + edtPass.Text + ";";
        }
        res += "MultipleActiveResultSets=true;TrustServerCertificate=true;";
        return res;
    }
    private bool LoadAppSettings(out string ARes)
    {
        ARes = "";
        try
        {
            Cursor.Current = Cursors.WaitCursor;

            // Fields are cleared first so values from an earlier load do not survive when a key is
            // absent from the file.
            serviceName = "";
            edtServer.Text = "";
            edtDatabase.Text = "";
            edtUser.Text = "";
            edtPass.Text = "";

            edtAppHttpPort.Value = 7000;
            edtAppHttpsPort.Value = 7001;

            if(File.Exists(PATH_APPSETTINGS_JSON))
            {
                serviceName = AppSettings.Get("ServiceName");
                LabelByServiceName();

                SetDbFieldsByConnectionString(AppSettings.Get("ConnectionStrings:DefaultConnection"));
                // Filling the text boxes above fired SetStep1, and this keeps Save disabled until
                // a new check succeeds.
                btnSave.Enabled = false;

                var port = AppSettings.Get("Kestrel:EndPoints:Http:Url");
                if(port.Any() && port.Contains(':'))
                {
                    string[] urlParts = port.Split(':');
                    edtAppHttpPort.Value = UAppSettings.StrToIntDef(urlParts[2],0);
                }

                port = AppSettings.Get("Kestrel:EndPoints:Https:Url");
                // HTTPS counts as enabled only when an HTTPS endpoint URL is present in the file.
                chbAppUseHttps.Checked = !string.IsNullOrEmpty(port);
                if(!string.IsNullOrEmpty(port) && port.Contains(':'))
                {
                    string[] urlParts = port.Split(':');
                    edtAppHttpsPort.Value = UAppSettings.StrToIntDef(urlParts[2], 0);
                }

                string certPath = AppSettings.Get("Kestrel:Certificates:Default:Path");
                if(!string.IsNullOrEmpty(certPath))
                {
                    edtAppCertPath.Text = certPath;
                }

                string certPass = AppSettings.Get("Kestrel:Certificates:Default:Password");
                if(!string.IsNullOrEmpty(certPass))
                {
                    edtAppCertPass.Text = certPass;
                }

                BuildApplicationLink();
                // Setting the port values and cert fields fired appActivateSaveBtn, so the button
                // is disabled again after loading.
                btnSaveApp.Enabled = false;

                return true;
            }
            else
            {
                ARes = "appsettings.json does not exists.";
                return false;
            }
        }
        catch
        {
            ARes = "Loading appsettings.json failed";
            return false;
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }
    }

    /// <summary>
    /// Sets the window title by the service name's prefix and falls back to the default title when
    /// the name is empty or has no known prefix.
    /// </summary>
    private void LabelByServiceName()
    {
        this.Text = "WelviVel";
        if(!string.IsNullOrEmpty( serviceName ))
        {
            if(serviceName.StartsWith("SE") || serviceName.StartsWith("SMARTentry"))
            {
                this.Text = "SMARTentry Configurator";
            }
            else if(serviceName.StartsWith("vAccess"))
            {
                this.Text = "vAccess Configurator";
            }
        }
    }
    private void BuildApplicationLink()
    {
        // Keeps the HTTPS port and certificate fields editable only while the HTTPS box is
        // checked.
        edtAppHttpsPort.ReadOnly = !chbAppUseHttps.Checked;
        edtAppCertPath.ReadOnly = !chbAppUseHttps.Checked;
        edtAppCertPass.ReadOnly = !chbAppUseHttps.Checked;

        lblAppHttps.Text = "https://" + Environment.MachineName + ":" + edtAppHttpsPort.Value.ToString();
        lblAppHttp.Text = "http://" + Environment.MachineName + ":" + edtAppHttpPort.Value.ToString();

        // The status link points at the HTTPS address when HTTPS is on, otherwise at the HTTP
        // address; both use this machine's name as host.
        if(chbAppUseHttps.Checked)
        {
            applicationLink = lblAppHttps.Text;
        }
        else
        {
            applicationLink = lblAppHttp.Text;
        }

        lblStatusApplication.Text = applicationLink;
    }
    private void SetDbFieldsByConnectionString(string conn)
    {
        // Each part is split at '=' and only the first two pieces are kept, so a value that itself
        // contains '=' is cut at that sign. Keys are matched case-insensitively, and keys other
        // than the four listed are ignored.
        string[] conf = conn.Split(';');
        foreach(string item in conf)
        {
            if(item.Contains('='))
            {
                var key = item.Split('=')[0];
                var value = item.Split('=')[1];
                if(key.ToLower() == "server")
                {
                    edtServer.Text = value.Replace(@"\",@"\");
                }
                else if(key.ToLower() == "database")
                {
                    edtDatabase.Text = value;
                }
                else if(key.ToLower() == "user id")
                {
                    edtUser.Text = value;
                }
                else if(key.ToLower() == "password")
                {
                    edtPass.Text = value;
                }
            }
        }
        // Windows auth is selected exactly when both user and password came out empty.
        string auth = edtUser.Text + edtPass.Text ;
        optAuthWindows.Checked = (auth == "");
        optAuthSQLUser.Checked = !optAuthWindows.Checked;
    }

    /// <summary>
    /// Returns true when Open succeeds; a failure comes out as an exception from Open, which
    /// callers catch.
    /// </summary>
    private bool OpenSqlConnection(bool AUseDatabase)
    {
        using(SqlConnection conn = new SqlConnection())
        {
            conn.ConnectionString = GetConnectionString(AUseDatabase);
            conn.Open();

            Console.WriteLine("State: {0}", conn.State);
            Console.WriteLine("ConnectionString: {0}", conn.ConnectionString);
            conn.Close();
            return true;
        }
    }
    /// <summary>
    /// write the connection string into appsettings.json
    /// </summary>
    private bool SaveConnectionString(out string ARes)
    {
        ARes = "";
        if(File.Exists(PATH_APPSETTINGS_JSON))
        {
            try
            {
                List<string> list = [];
                // The reader is closed at the end of this block, before WriteAllLines reopens the
                // same file for writing.
                using(StreamReader reader =
                    new StreamReader(new FileStream(PATH_APPSETTINGS_JSON, FileMode.Open, FileAccess.Read),
                    Encoding.UTF8))
                {
                    string? lineStr;
                    bool found = false;
                    while((lineStr = reader.ReadLine()) != null)
                    {
                        // Every line containing "DefaultConnection" is replaced whole by a
                        // tab-indented key/value line, and the rest of the file is copied
                        // unchanged.
                        if(lineStr.Contains("DefaultConnection"))
                        {
                            // Backslashes are doubled and quotes escaped so the connection string
                            // stays a valid JSON string, e.g. srv\sql is written as srv\\sql.
                            list.Add("	\"DefaultConnection\":\"" + GetConnectionString(true).Replace(@"\",@"\\").Replace("\"", "\\\"") + "\"");
                            found = true;
                        }
                        else
                        {
                            list.Add(lineStr);
                        }
                    }

                    // If no line matched, nothing is written and the file stays as it was.
                    if(!found)
                    {
                        ARes = "DefaultConnection in appsettings.json not found";
                        return false;
                    }
                }
                File.WriteAllLines(PATH_APPSETTINGS_JSON, list.ToArray());
            }
            catch
            {
                ARes = "Saving appsettings.json failed";
                return false;
            }

        }
        else
        {
            ARes = "Error: appsettings.json does not exists";
            return false;
        }


        return true;
    }

    private void ChangeOptDBAuth()
    {
        // Windows auth clears the credentials, and switching to SQL auth with an empty user fills
        // in "sa"; either way the saved settings must be checked again before Save.
        if(optAuthWindows.Checked)
        {
            edtUser.Text = "";
            edtPass.Text = "";
        }
        else if(edtUser.Text.Length == 0)
        {
            edtUser.Text = "sa";
        }
        edtUser.Enabled = optAuthSQLUser.Checked;
        edtPass.Enabled = optAuthSQLUser.Checked;
        btnSave.Enabled = false;
    }

    private bool ValidateDBConfig(out string ARes)
    {
        ARes = "";
        // Fields are tested in order and the first empty one decides the message; user and
        // password are needed only for SQL auth.
        if(edtServer.Text == "")
        {
            ARes = "Please check server field";
            return false;
        }
        if(optAuthSQLUser.Checked)
        {
            if(edtUser.Text == "")
            {
                ARes = "Please check user field";
                return false;
            }
            if(edtPass.Text == "")
            {
                ARes = "Please check password field";
                return false;
            }
        }

        if(edtDatabase.Text == "")
        {
            ARes = "Please check database field";
            return false;
        }

        try
        {
            // Connects to master, so this proves server and login but not that the target database
            // exists.
            if(OpenSqlConnection(false))
            {
                ARes = "";
                return true;
            }
            else
            {
                ARes = "Connection to database failed.";
                return false;
            }
        }
        catch(Exception ex)
        {
            ARes = "Connection to database failed. (" + ex.Message + ")";
            return false;
        }
    }
    private void btnSave_Click(object sender, EventArgs e)
    {
        if(SaveConnectionString(out string ARes))
        {
            Msg.Information("DB-Settings saved. Please restart service if necessary.");
        }
        else
        {
            Msg.Error("Error, please check settings." + " (" + ARes + ")");
        }

    }
    private void btnCheckConfiguration_Click(object sender, EventArgs e)
    {
        if(CheckStatusDB(out string ARes))
        {
            Msg.Information( ARes );
            btnSave.Enabled = true;
            lblDbInfo.Text = "";
        }
        else
        {
            lblDbInfo.Text = ARes;
            Msg.Error(ARes);
        }
    }
    private void optAuthSQLUser_Click(object sender, EventArgs e)
    {
        ChangeOptDBAuth();
    }

    private void optAuthWindows_Click(object sender, EventArgs e)
    {
        ChangeOptDBAuth();
    }
    private void SetStep1(object sender, EventArgs e)
    {
        btnSave.Enabled = false;
    }
    private void btnSaveApp_Click(object sender, EventArgs e)
    {
        string errorStr = "";
        // Checks run in order and only the first error is kept. Both ports must be nonzero and
        // different even when HTTPS is off; e.g. 7000 and 7000 fail with the "same value" message.
        if(string.IsNullOrEmpty(errorStr) && edtAppHttpPort.Value == edtAppHttpsPort.Value)
        {
            errorStr = "Http/Https Port has the same value";
        }
        if(string.IsNullOrEmpty(errorStr))
        {
            if(edtAppHttpPort.Value == 0 || edtAppHttpsPort.Value == 0)
            {
                errorStr = "Http/Https Port value 0 is not allowed";
            }
        }
        if(string.IsNullOrEmpty(errorStr) && chbAppUseHttps.Checked && string.IsNullOrEmpty(edtAppCertPath.Text))
        {
            errorStr = "need Certificate Path, if https is used";
        }
        if(string.IsNullOrEmpty(errorStr) && chbAppUseHttps.Checked && string.IsNullOrEmpty(edtAppCertPass.Text))
        {
            errorStr = "need Certificate Password, if https is used";
        }

        if(!string.IsNullOrEmpty(errorStr))
        {
            Msg.Error("Error: " + errorStr);
            return;
        }
        try
        {
            // BuildApplicationLink runs only after SetKestrel returns, so the link shows the new
            // ports only once they are written.
            AppSettings.SetKestrel( new KestrelDto()
            {
                HttpPort = edtAppHttpPort.Value.ToString(),
                HttpsPort = edtAppHttpsPort.Value.ToString(),
                UseHttps = chbAppUseHttps.Checked,
                CertificatePath = edtAppCertPath.Text ,
                CertificatePassword = edtAppCertPass.Text
            });
            BuildApplicationLink();
            Msg.Information("App-Settings saved. Please restart service if necessary.");
        }
        catch
        {
            Msg.Error("Error saving App-Settings");
        }
    }
    private void CheckStatus(bool statusDb = true)
    {
        string sRes = "";
        if(statusDb)
        {
            // Runs only on request; otherwise a hint replaces any earlier DB message.
            if(!CheckStatusDB(out sRes))
            {
                lblDbInfo.Text = sRes;
            }
            else
            {
                lblDbInfo.Text = "";
            }
        }
        else
        {
            lblDbInfo.Text = "Click \"Check Connection\" to check.";
        }

        if(!CheckStatusService(out sRes))
        {
            Msg.Error(sRes);
        }
    }
    /// <summary>
    /// Status from Dienst
    /// </summary>
    private bool CheckStatusService(out string sRes)
    {
        //reset image
        lblStatusDienst.ImageIndex = STATUS_SERVICE;
        // The image is first reset to the neutral gear, so an exception while reading the status
        // leaves it there, and the Start/Stop buttons are left as they were.
        try
        {
            Cursor.Current = Cursors.WaitCursor;
            sRes = "";

            ServiceControllerStatus status = UService.GetStatus(serviceName);

            if(status == ServiceControllerStatus.Running)
            {
                lblStatusDienst.ImageIndex = STATUS_SERVICE_OK;
            }
            else
            {
                lblStatusDienst.ImageIndex = STATUS_SERVICE_ERROR;
            }
            lblServiceStatus.Text = status.ToString();
            // Start and Stop are mutually exclusive: only Stop while running, only Start in any
            // other state.
            btnServiceStart.Enabled = (status != ServiceControllerStatus.Running);
            btnServiceStop.Enabled = (status == ServiceControllerStatus.Running);
        }
        catch
        {
            sRes = "Error reading ServiceStatus";
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }

        return sRes == "";
    }

    /// <summary>
    /// Status from DB
    /// </summary>
    private bool CheckStatusDB(out string sRes)
    {
        //reset image
        lblStatusDB.ImageIndex = STATUS_DB_ERROR;
        // The error image is set before any step, so every path except full success leaves the DB
        // shown as failed.
        try
        {
            Cursor.Current = Cursors.WaitCursor;
            if(!ValidateDBConfig(out sRes))
            {
                return false;
            }
            //2. try open
            try
            {
                // Opens with the target database this time; a SqlException here still returns
                // true, since the server and login already passed in ValidateDBConfig and only the
                // database is missing.
                if(!OpenSqlConnection(true))
                {
                    sRes = "The database connection was successfully established, but the database does not exist at the moment. The database will be created at the first start.";
                    return true;
                }
            }
            catch(SqlException ex)
            {
                sRes = "The database connection was successfully established, but the database does not exist at the moment. The database will be created at the first start.";
                sRes = sRes + "\n (" + ex.Message+")";
                return true;
            }
            //3. ok return true
            sRes = "The database connection was successfully established.";
            lblStatusDB.ImageIndex = STATUS_DB_OK;
            return true;
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }
    }

    private void lblAppLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        System.Diagnostics.Process.Start(new ProcessStartInfo
        {
            FileName = applicationLink,
            UseShellExecute = true
        });
    }

    /// <summary>
    /// Opens applicationLink through the shell, which hands the URL to the default browser.
    /// </summary>
    private void lblStatusApplication_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        System.Diagnostics.Process.Start(new ProcessStartInfo
        {
            FileName = applicationLink,
            UseShellExecute = true
        });
    }

    private void btnServiceStart_Click(object sender, EventArgs e)
    {
        Cursor.Current = Cursors.WaitCursor;
        try
        {
            // Only InvalidOperationException and the service TimeoutException are shown as errors;
            // other exceptions leave this handler. The status is refreshed afterwards either way.
            UService.Start(serviceName);
        }
        catch(Exception ex) when (ex is InvalidOperationException or System.ServiceProcess.TimeoutException)
        {
            Msg.Error(ex.Message);
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }

        CheckStatusService(out _);
    }

    private void btnServiceStop_Click(object sender, EventArgs e)
    {
        Cursor.Current = Cursors.WaitCursor;
        try
        {
            // Same pattern as Start: the two listed exceptions are reported and the status is read
            // again.
            UService.Stop(serviceName);
        }
        catch(Exception ex) when (ex is InvalidOperationException or System.ServiceProcess.TimeoutException)
        {
            Msg.Error(ex.Message);
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }
        CheckStatusService(out _);
    }

    /// <summary>
    /// Wired to every field on the web app tab, so any edit, including the ones made during
    /// loading, enables Save.
    /// </summary>
    private void appActivateSaveBtn(object sender, EventArgs e)
    {
        btnSaveApp.Enabled = true;
        edtAppHttpsPort.ReadOnly = !chbAppUseHttps.Checked;
        edtAppCertPath.ReadOnly = !chbAppUseHttps.Checked;
        edtAppCertPass.ReadOnly = !chbAppUseHttps.Checked;
    }

    private void btnOpenWinSC_Click(object sender, EventArgs e)
    {
        UService.OpenServicesWindow();
    }

    private void lblReloadServiceDetails_Click(object sender, EventArgs e)
    {
        Loading();
    }
}
