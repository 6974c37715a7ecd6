/*
 * Outlook add-in module that links ribbon buttons, command bars, context menus and Outlook
 * application events to PGP work. That work covers per-message encrypt, sign and attach-key flags
 * kept as mail user properties, decryption and verification of attachments, key import from
 * attachments, and first-run key generation. The constructor sets up log4net.
 * OnHostApplicationInitialized applies Outlook's UI language and builds the components,
 * AddinInitialize creates the shared dialogs and the key folder watcher, and AddinStartupComplete
 * starts the updater and the first-use timer. Item handlers hand the current mail to one shared
 * item-events object, and most COM objects they fetch are released in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using BRAVAVO.GUI;
using BRAVAVO.Logic;
using BRAVAVO.Logic.OL;
using BRAVAVO.Logic.PGP;
using BRAVAVO.Logic.QLM;
using Localization;
using log4net;
using log4net.Config;
using Microsoft.Office.Interop.Outlook;
using Support;
using LanguageSettings = Microsoft.Office.Core.LanguageSettings;
using MsoAppLanguageID = Microsoft.Office.Core.MsoAppLanguageID;

namespace BRAVAVO
{
    /// <summary>
    /// COM identity used when the add-in is registered; changing the ProgId or Guid makes Outlook
    /// treat it as a different add-in.
    /// </summary>
    [
      ProgId("BRAVAVO.AddinModule"),
      Guid("C085C522-9661-4E6B-845A-E3ABEB6347F7")
    ]
    public class AddinModule : ADXAddinModule
    {
        public const string COMPANY_NAME = "Zaltenor, LLC";

        /// <summary>
        /// Created once in AddinInitialize and reused by ShowReport, which only changes its text
        /// when it is already open.
        /// </summary>
        private BRAVAVO.GUI.DecVerReportDialog decVerReportDialog;

        /// <summary>
        /// AddinModule_OnSendMessage closes this inspector with olSave when a WM_CLOSE_INSPECTOR
        /// message arrives, then releases it and sets the field back to null.
        /// </summary>
        public _Inspector olInspectorToClose;

        #region Public members

        /// <summary>
        /// Names of mail user properties that carry per-message state. For the encrypt and sign
        /// names, the PropertyChanging handlers show the button unpressed when the stored value
        /// equals ResourceStrings.y() or is missing, and pressed for any other value. The
        /// attach-keys property holds a list of key ids.
        /// </summary>
        public static string
          PGP_ENCRYPT_PROPERTY_NAME = ResourceStrings.N(),
          PGP_ATTACH_KEYS_PROPERTY_NAME = ResourceStrings.n(),
          PGP_SIGN_PROPERTY_NAME = ResourceStrings.O(),
          EOPGP_PROCESSED = ResourceStrings.o(),
          TO_DELETE = ResourceStrings.P();

        /// <summary>
        /// Message ids compared against ADXSendMessageEventArgs.Message in
        /// AddinModule_OnSendMessage.
        /// </summary>
        public const int
          WM_CLOSE_INSPECTOR = 2124,
          WM_SHUT_DOWN_TIMER = 3124;

        #endregion

        #region Private members
        private const int
          PROCESS_QUERY_INFORMATION = 1024; //0x00000400

        private bool inSendEventProc;

        /// <summary>
        /// Set once in AddinStartupComplete from the part of Outlook's Version string before the
        /// first separator. It stays 0 until then, and IsContextWithMail compares it with
        /// OLVersions.OL2010.
        /// </summary>
        private int outlookVersion;

        private static readonly ILog logger = LogManager.GetLogger(typeof(AddinModule));

        /// <summary>
        /// Created in AddinStartupComplete and holds at most one connected mail item; every
        /// ConnectItemEvents path removes the old connection before connecting a new one.
        /// </summary>
        private OutlookItemEventsClass1 itemEventsClass;

        /// <summary>
        /// Created in AddinInitialize and shown modeless, only when not already visible. The key
        /// folder watcher asks it to refresh its key list.
        /// </summary>
        private KeyManagementForm keyManagementForm;

        /// <summary>
        /// One instance reused for every passphrase prompt; PromptForPassphrase resets all of its
        /// inputs before each showing.
        /// </summary>
        private BRAVAVO.GUI.PassphrasePromptDialog passphrasePromptDialog;

        /// <summary>
        /// Replaced on every read of the RDOSession property, so it only ever holds the most
        /// recently created session.
        /// </summary>
        private Redemption.RDOSession rdoSession;

        /// <summary>
        /// Shown modally by connectTimer_Tick while backgroundWorkerSetup generates keys. The
        /// worker's progress events update its status text, and completion reveals its OK button.
        /// </summary>
        private ProgressDialog keyGenProgressDialog = new ProgressDialog();

        /// <summary>
        /// Shared by DisplayConfirmation (modeless, OK only) and Ask (modal, Yes/No). Both set
        /// Message and the buttons before showing, so whichever caller runs last decides what the
        /// dialog shows.
        /// </summary>
        private BRAVAVO.GUI.ConfirmationDialog confirmationDialog;

        /// <summary>
        /// One options dialog reused by every options button; callers set Tab before ShowDialog, 0
        /// for the first page and 1 for the second.
        /// </summary>
        private BRAVAVO.GUI.Options options;

        private BRAVAVO.GUI.DbgWindow debugWindow;

        /// <summary>
        /// Created by ScheduleInspectorStatus when the status form for an inspector does not exist
        /// yet; T_Tick stops, disposes and clears it.
        /// </summary>
        private System.Windows.Forms.Timer restartTimer;

        /// <summary>
        /// Attachments captured when the attachment context menu opens; btnDecVerAttachment_OnClick
        /// imports them as keys.
        /// </summary>
        private List<Attachment> keysForMe = null;

        bool timerRestarted = false;
        /// <summary>
        /// These three fields carry one delivery of a DecryptionSummary from
        /// ScheduleInspectorStatus to T_Tick; the inspector is released by T_Tick, not by the
        /// scheduler.
        /// </summary>
        private ADXOlForm pendingForm;
        private Inspector pendingInspector;
        private DecryptionSummary pendingSettings;
        private FileSystemWatcher fileSystemWatcher;
        /// <summary>
        /// Filled through the out parameter of OutlookUtility.ProcessSelectedMailItem in the inline
        /// response handler. kickOffInspectorPageShowing displays it, then releases and clears it.
        /// </summary>
        private MailItem temporaryEncryptedMail = null;
        /// <summary>
        /// Tracks the one mail item currently replaced for the selection; a new selection discards
        /// it first, and closing an explorer discards it.
        /// </summary>
        private SelectedMailItemChangeManager selectedMailItemChangeManager;

        #endregion

        /// <summary>
        /// Runs once, before the first AddinModule is created or any static member is used, so
        /// ArmoredOutputStreamHelper.ChangeHeading(null) has already run when any instance code
        /// executes.
        /// </summary>
        static AddinModule()
        {
            ArmoredOutputStreamHelper.ChangeHeading(null);
        }

        public bool InSendEventProc
        {
            get { return inSendEventProc; }
            set { inSendEventProc = value; }
        }

        public int OutlookVersion
        {
            get { return outlookVersion; }
            set { outlookVersion = value; }
        }

        /// <summary>
        /// Configures log4net from a configuration stream embedded in the assembly. The global
        /// context property is set before XmlConfigurator.Configure so the configuration applied on
        /// the next step can refer to it.
        /// </summary>
        public AddinModule()
        {
            using (var configStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceStrings.p()))
            {
                string DirectoryPath = ResourceStrings.Q();
                GlobalContext.Properties[ResourceStrings.q()] = DirectoryPath;
                XmlConfigurator.Configure(configStream);
                logger.Debug(ResourceStrings.R());
            }

            // Enables visual styles before any of the add-in's forms are created, so the forms are
            // drawn with themed controls.
            System.Windows.Forms.Application.EnableVisualStyles();

            // Components are built here only when the host process name, lower-cased, matches one
            // of three resource strings. Otherwise they are built later in
            // InitializeOutlookCulture, which also runs when the names match.
            var localProcess = Process.GetCurrentProcess().ProcessName.ToLower();

            if (localProcess == ResourceStrings.r() || localProcess == ResourceStrings.S() || localProcess == ResourceStrings.s())
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// When the host is Outlook, this reads Outlook's UI language and switches the thread
        /// culture before the components are built. That way the captions applied by
        /// resources.ApplyResources in InitializeComponent come from the matching localized
        /// resources.
        /// </summary>
        protected override void OnHostApplicationInitialized()
        {
            base.OnHostApplicationInitialized();
            if (this.OutlookApp != null)
            {
                int lcid = GetOutLookPreferredLcid(this.OutlookApp);
                this.InitializeOutlookCulture(lcid);
            }
        }

        /// <summary>
        /// Reads the host's language settings through a late-bound property get, because the host
        /// is held as a plain object. It returns the UI language id and releases the COM object
        /// even if the read throws. A null settings object gives 0.
        /// </summary>
        private int GetOutLookPreferredLcid(object app)
        {
            LanguageSettings langSettings = (LanguageSettings)app.GetType().InvokeMember(ResourceStrings.T(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, app, null);
            int lcid;
            if (langSettings != null)
            {
                try
                {
                    lcid = langSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI);
                }
                finally
                {
                    Marshal.ReleaseComObject(langSettings);
                }
            }
            else
            {
                return 0;
            }
            return lcid;
        }

        /// <summary>
        /// Both cultures are set on the calling thread before InitializeComponent, because
        /// ComponentResourceManager.ApplyResources picks resources by CurrentUICulture at that
        /// moment.
        /// </summary>
        private void InitializeOutlookCulture(int lcid)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(lcid);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lcid);

            InitializeComponent();
        }

        /// <summary>
        /// Hands the summary to the status bar form of the inspector at once when the forms manager
        /// already has that form, and releases the inspector. Otherwise it keeps the inspector in
        /// the pending fields without releasing it and polls with a 200 ms timer owned by the
        /// module's container. A new call in this state replaces restartTimer.
        /// </summary>
        internal void ScheduleInspectorStatus(Inspector inspector, DecryptionSummary summary)
        {
            if (inspector == null)
                return;

            ADXOlForm form = this.EncryptMessageEditor.GetForm(inspector);
            if (form != null)
            {
                (form as MessageStatusBar).Result = summary;
                if (inspector != null)
                {
                    Marshal.ReleaseComObject(inspector);
                    inspector = null;
                }
            }
            else
            {
                this.pendingForm = form;
                this.pendingInspector = inspector;
                this.pendingSettings = summary;
                this.restartTimer = new System.Windows.Forms.Timer(GetContainer());
                this.restartTimer.Enabled = false;
                this.restartTimer.Interval = 200;
                this.restartTimer.Tick += T_Tick;
                this.restartTimer.Start();
            }
        }

        /// <summary>
        /// Looks up the form again with the pending inspector and, if found, gives it the pending
        /// summary. The finally block releases the inspector and disposes the timer whether or not
        /// the form was found, so each schedule gets one retry about 200 ms later. An exception is
        /// logged and rethrown after that cleanup.
        /// </summary>
        private void T_Tick(object sender, EventArgs e)
        {
            try
            {
                logger.DebugFormat(ResourceStrings.t(), restartTimer == null);

                pendingForm = this.EncryptMessageEditor.GetForm(pendingInspector);

                logger.DebugFormat(ResourceStrings.U(), pendingForm == null);

                if (pendingForm != null)
                {
                    (pendingForm as MessageStatusBar).Result = pendingSettings;

                    logger.DebugFormat(ResourceStrings.u());

                    restartTimer.Stop();
                    restartTimer.Enabled = false;
                    restartTimer.Dispose();
                    restartTimer = null;

                    if (sender != null)
                    {
                        logger.DebugFormat(ResourceStrings.V());

                        (sender as System.Windows.Forms.Timer).Stop();
                        (sender as System.Windows.Forms.Timer).Enabled = false;
                    }

                    if (pendingInspector != null)
                    {
                        Marshal.ReleaseComObject(pendingInspector);
                        pendingInspector = null;
                    }

                    logger.DebugFormat(ResourceStrings.v());
                }
            }
            catch (System.Exception exc)
            {
                logger.Error(ResourceStrings.W(), exc);
                throw exc;
            }
            finally
            {
                if (pendingInspector != null)
                {
                    Marshal.ReleaseComObject(pendingInspector);
                    pendingInspector = null;
                }

                if (restartTimer != null)
                {
                    restartTimer.Stop();
                    restartTimer.Enabled = false;
                    restartTimer.Dispose();
                    restartTimer = null;
                }
            }
        }

        /// <summary>
        /// Subscribed to OnRibbonBeforeLoad, so every ribbon XML Outlook requests passes through
        /// ModifyXml before it is loaded.
        /// </summary>
        private void adxRibbonTab1_BeforeLoad(object sender, ADXRibbonBeforeLoadEventArgs e)
        {
            e.Xml = this.ModifyXml(e.Xml, this.adxRibbonTab1, true);
        }

        /// <summary>
        /// Splits the XML on Environment.NewLine and edits only the first line that contains the
        /// tab's IdMso. In that line every occurrence of one resource fragment is replaced by
        /// another with "true" or "false" in between, and the lines are then joined back with a
        /// newline after each one. If the XML uses bare "\n" line ends, the split yields a single
        /// line, so the replacement runs across the whole document.
        /// </summary>
        private string ModifyXml(string xml, ADXRibbonTab ribbonTab, bool showGroup)
        {
            string[] linesOfXml = xml.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None);
            for (int i = 0; i < linesOfXml.Length; i++)
            {
                if (linesOfXml[i].Contains(ribbonTab.IdMso))
                {
                    linesOfXml[i] = linesOfXml[i].Replace(ResourceStrings.w(), ResourceStrings.X() + showGroup.ToString().ToLower() + ResourceStrings.x());
                    break;
                }
            }
            string retXml = String.Empty;
            for (int i = 0; i < linesOfXml.Length; i++)
                retXml += linesOfXml[i] + Environment.NewLine;

            return retXml;
        }

        /// <summary>
        /// Creates the container on first use, so components added before InitializeComponent or
        /// after Dispose still get an owner; the restart timer is registered here so it is disposed
        /// with the module.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
            {
                components = new System.ComponentModel.Container();
            }

            return components;
        }

        /// <summary>
        /// Called by the runtime during COM registration of the assembly; registration of the
        /// Outlook add-in entries is left to ADXRegister.
        /// </summary>
        [ComRegisterFunctionAttribute]
        public static void AddinRegister(Type t)
        {
            ADXAddinModule.ADXRegister(t);
        }

        [ComUnregisterFunctionAttribute]
        public static void AddinUnregister(Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        /// <summary>
        /// Each read creates a new RDO session and attaches it to Outlook's current MAPI session by
        /// sharing its MAPIOBJECT. Two reads therefore never return the same object.
        /// </summary>
        public Redemption.RDOSession RDOSession
        {
            get
            {
                this.rdoSession = Redemption.RedemptionLoader.new_RDOSession();
                this.rdoSession.MAPIOBJECT = ((_NameSpace)this.OutlookApp.Session).MAPIOBJECT;
                return this.rdoSession;
            }
        }

        /// <summary>
        /// Hides the base property with a typed one; it is null when the running module is not an
        /// AddinModule.
        /// </summary>
        public static new AddinModule CurrentInstance
        {
            get
            {
                return ADXAddinModule.CurrentInstance as AddinModule;
            }
        }

        /// <summary>
        /// Null when the host application is not Outlook, which OnHostApplicationInitialized checks
        /// before using it.
        /// </summary>
        public _Application OutlookApp
        {
            get
            {
                return base.HostApplication as _Application;
            }
        }

        /// <summary>
        /// Toggles the encrypt flag on the mail item from an inspector's CurrentItem or, for an
        /// explorer, from a late-bound property. A stored y value becomes Z, any other stored value
        /// becomes y, and with no value a pressed click writes Z while an unpressed click writes
        /// nothing. Example: a new message with no flag is pressed, so Z is written; the next click
        /// sees Z and writes y.
        /// </summary>
        private void btnEncryptMessageProp_OnClick(object sender, IRibbonControl ctx, bool pressed)
        {
            MailItem mailItem = null;
            Inspector inspector = null;
            Explorer explorer = null;
            try
            {
                if (ctx.Context is Inspector)
                {
                    inspector = ctx.Context as Inspector;
                    mailItem = inspector.CurrentItem as MailItem;
                }
                else if (ctx.Context is Explorer)
                {
                    explorer = ctx.Context as Explorer;
                    mailItem = explorer.GetType().InvokeMember(ResourceStrings.Y(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as MailItem;
                }

                string userPropValue = OutlookUtility.GetUserProperty(mailItem, PGP_ENCRYPT_PROPERTY_NAME);
                if (userPropValue != null)
                {
                    if (userPropValue == ResourceStrings.y())
                        OutlookUtility.SetUserProperty(mailItem, PGP_ENCRYPT_PROPERTY_NAME, ResourceStrings.Z());
                    else
                        OutlookUtility.SetUserProperty(mailItem, PGP_ENCRYPT_PROPERTY_NAME, ResourceStrings.y());
                }
                else if (pressed)
                {
                    OutlookUtility.SetUserProperty(mailItem, PGP_ENCRYPT_PROPERTY_NAME, ResourceStrings.Z());
                }
            }
            catch (System.Exception exc)
            {
                logger.Error(exc.Message, exc);
            }
            finally
            {
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
                if (inspector != null)
                {
                    Marshal.ReleaseComObject(inspector);
                }
            }
        }

        /// <summary>
        /// Answers only the Pressed query, computing it from the stored encrypt flag with the same
        /// rules the click handler writes: y or no value gives false and anything else gives true.
        /// With no mail item it returns early, leaving e.Value as Add-in Express supplied it.
        /// </summary>
        private void btnEncryptMessageProp_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            MailItem mailItem = null;
            Inspector inspector = null;
            Explorer explorer = null;
            try
            {
                if (e.PropertyType == ADXRibbonControlPropertyType.Pressed)
                {
                    if (e.Context is Inspector)
                    {
                        inspector = e.Context as Inspector;
                        mailItem = inspector.CurrentItem as MailItem;
                    }
                    else if (e.Context is Explorer)
                    {
                        explorer = e.Context as Explorer;
                        mailItem = explorer.GetType().InvokeMember(ResourceStrings.Y(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as MailItem;
                    }

                    if (mailItem == null)
                        return;

                    string userPropValue = OutlookUtility.GetUserProperty(mailItem, PGP_ENCRYPT_PROPERTY_NAME);
                    if (userPropValue != null)
                    {
                        if (userPropValue == ResourceStrings.y())
                            e.Value = false;
                        else
                            e.Value = true;
                    }
                    else
                    {
                        e.Value = false;
                    }
                }
            }
            catch (System.Exception exc)
            {
                logger.Error(exc.Message, exc);
            }
            finally
            {
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        /// <summary>
        /// Invalidating the compose tab makes Outlook query its controls again, which reruns the
        /// PropertyChanging handlers so the toggles match the stored flags.
        /// </summary>
        public void InvlidateRibbons()
        {
            this.adxRibbonTab1.Invalidate();
        }

        /// <summary>
        /// Also wired to fmsbDecryptMessage. Show is skipped when the form is already visible, so a
        /// second click does not re-parent or re-show it.
        /// </summary>
        private void btnOpenKeyManagement_OnClick(object sender, IRibbonControl ctx, bool pressed)
        {
            if (!keyManagementForm.Visible)
                keyManagementForm.Show(CurrentInstance.GetActiveWindow());
        }

        /// <summary>
        /// Builds the shared dialogs and subscribes to the options events. It then applies the
        /// license to control visibility once directly and again on every later LicenseChanged. An
        /// EnvironmentException is shown, the license is cleaned up and the module disposed. Even
        /// so, the report dialog and file watcher are still created after the catch.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            logger.InfoFormat(ResourceStrings.z(), this.GetType().Assembly.GetName().Version.ToString(), 3);
            keyManagementForm = new KeyManagementForm(HostApps.Outlook);
            passphrasePromptDialog = new BRAVAVO.GUI.PassphrasePromptDialog();
            confirmationDialog = new BRAVAVO.GUI.ConfirmationDialog();

            options = new BRAVAVO.GUI.Options(HostApps.Outlook);
            options.AlwaysEncryptChangedToOn += new EventHandler(options_AlwaysEncryptChangedToOn);
            options.AlwaysSignChangedToOn += new EventHandler(options_AlwaysSignChangedToOn);

            logger.Debug(ResourceStrings.aA());
            try
            {
                var licType = LicManager.License;
                logger.Info(ResourceStrings.aa() + licType.ToString());
                if ((licType == LicType.Subscription) && (LicManager.DaysLeft > 0))
                    logger.Info(ResourceStrings.aB() + LicManager.DaysLeft.ToString());
                options_LicenseChanged(this, null);
                logger.Info(ResourceStrings.ab() + LicManager.VaultEnabled.ToString());
                BRAVAVO.GUI.Options.LicenseChanged += options_LicenseChanged;
            }
            catch (EnvironmentException exc)
            {
                exc.Show();
                LicManager.Cleanup();
                AddinModule.CurrentInstance.Dispose();
            }
            decVerReportDialog = new BRAVAVO.GUI.DecVerReportDialog();
            CreateFileWatcher();
        }

        /// <summary>
        /// The watched folder must exist at this point: FileSystemWatcher throws ArgumentException
        /// for a missing path, and AddinInitialize only catches EnvironmentException.
        /// </summary>
        private void CreateFileWatcher()
        {
            // The watcher covers the key storage folder and its subfolders and reacts to every
            // change kind but reads (the refresh reads the keys). Any change triggers a full key list refresh.
            fileSystemWatcher = new FileSystemWatcher(KeysUtility.KeyStorageDir.FullName);

            fileSystemWatcher.NotifyFilter = NotifyFilters.FileName
                                 | NotifyFilters.DirectoryName
                                 | NotifyFilters.Attributes
                                 | NotifyFilters.Size
                                 | NotifyFilters.LastWrite
                                 | NotifyFilters.CreationTime
                                 | NotifyFilters.Security;

            // Add event handlers.
            fileSystemWatcher.Changed += new FileSystemEventHandler(OnChanged);
            fileSystemWatcher.Created += new FileSystemEventHandler(OnChanged);
            fileSystemWatcher.Deleted += new FileSystemEventHandler(OnChanged);
            fileSystemWatcher.Renamed += new RenamedEventHandler(OnChanged);
            fileSystemWatcher.Error += new ErrorEventHandler(OnError);
            fileSystemWatcher.IncludeSubdirectories = true;
            // Subdirectories are included before raising is switched on, so the first event
            // already covers the whole tree.
            fileSystemWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Raised on a worker thread, for example when the watcher's internal buffer overflows and
        /// changes are lost. Only a message box without an owner is shown, and no refresh is run.
        /// </summary>
        private void OnError(object sender, ErrorEventArgs e)
        {
            MessageBox.Show(ResourceStrings.aC());
        }

        /// <summary>
        /// Watcher events arrive on thread-pool threads, so the refresh is posted to the form's
        /// thread with BeginInvoke and the watcher is not blocked. One file save can raise several
        /// events, each causing a full refresh. If the form's handle does not exist yet,
        /// InvokeRequired is false and the refresh runs on the watcher thread.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            if (keyManagementForm.InvokeRequired)
            {
                keyManagementForm.BeginInvoke(new System.Action(RefreshKeys));
                return;
            }

            keyManagementForm.RefreshKeys();
        }

        /// <summary>
        /// Only the switch to on is handled: open messages receive the sign flag, and switching the
        /// option off leaves their flags as they are.
        /// </summary>
        private void options_AlwaysSignChangedToOn(object sender, EventArgs e)
        {
            SetPGPPropertyInAllInspectors(PGP_SIGN_PROPERTY_NAME, ResourceStrings.Z());
        }

        private void options_AlwaysEncryptChangedToOn(object sender, EventArgs e)
        {
            SetPGPPropertyInAllInspectors(PGP_ENCRYPT_PROPERTY_NAME, ResourceStrings.Z());
        }

        /// <summary>
        /// Walks Outlook's inspectors collection, which is 1-based, so the loop runs from 1 to
        /// Count inclusive. Each inspector's current item gets the property when it is a mail item;
        /// for other items the cast gives null and that null is passed on.
        /// </summary>
        private void SetPGPPropertyInAllInspectors(string propertyName, string turnOn)
        {
            Inspectors inspectors = null;
            Inspector tempInspector = null;
            MailItem tempMailItem = null;

            try
            {
                inspectors = OutlookApp.Inspectors;
                for (int i = 1; i <= inspectors.Count; i++)
                {
                    tempInspector = inspectors[i];
                    tempMailItem = tempInspector.CurrentItem as MailItem;
                    OutlookUtility.SetUserProperty(tempMailItem, propertyName, turnOn);
                    // Each item and inspector is released inside the loop so only one pair is held
                    // at a time. They are nulled so the finally block does not release them twice
                    // after an exception. A non-mail item has nothing to release.
                    if (tempMailItem != null)
                        Marshal.ReleaseComObject(tempMailItem);
                    tempMailItem = null;
                    Marshal.ReleaseComObject(tempInspector); tempInspector = null;
                }
            }
            finally
            {
                if (tempMailItem != null)
                {
                    Marshal.ReleaseComObject(tempMailItem);
                    tempMailItem = null;
                }
                if (tempInspector != null)
                {
                    Marshal.ReleaseComObject(tempInspector);
                    tempInspector = null;
                }
                if (inspectors != null)
                {
                    Marshal.ReleaseComObject(inspectors);
                    inspectors = null;
                }
            }
        }

        /// <summary>
        /// Traced per license type: NoLicense and Subscription hide the controls; Expired and every
        /// other type show them. The same flag drives the four controls shown in the assignments.
        /// </summary>
        private void options_LicenseChanged(object sender, EventArgs e)
        {
            var licType = LicManager.License;

            bool showControls = (licType != LicType.NoLicense && licType != LicType.Subscription) ||
                                (licType == LicType.Expired);

            fmsbSignMessageProp.Visible = requestPublicKeys.Visible = showControls;

            this.attachPubKeys.Visible = this.decryptAndVerifyToExplorerObj.Visible = showControls;
        }

        /// <summary>
        /// The owner defaults to the active explorer's window when none is given. The passphrase
        /// box is cleared before showing so an earlier entry never reappears. The dialog's
        /// passphrase is copied out for every result, so callers must check the returned
        /// DialogResult before using it.
        /// </summary>
        public System.Windows.Forms.DialogResult PromptForPassphrase(ref string passphrase, IWin32Window owner, KeyInfo keyInfo, string operation, string promptTitle = "Enter Passphrase", string promptLabel = "Passphrase")
        {
            Explorer explorer = null;
            try
            {
                explorer = OutlookApp.ActiveExplorer();

                if (owner == null)
                    owner = new WindowWrapper(this.GetOutlookWindowHandle(explorer));

                passphrasePromptDialog.KeyInfo = keyInfo;
                passphrasePromptDialog.PromptTitle = promptTitle;
                passphrasePromptDialog.PromptLabel = promptLabel;
                passphrasePromptDialog.Passphrase = String.Empty;
                passphrasePromptDialog.Operation = operation;
                System.Windows.Forms.DialogResult result = passphrasePromptDialog.ShowDialog(owner);
                passphrase = passphrasePromptDialog.Passphrase;
                return result;
            }
            finally
            {
                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }
            }
        }

        /// <summary>
        /// The item-events object is created here, so ConnectItemEvents can only run after startup
        /// completes. A patch file failure is logged and does not stop startup.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            itemEventsClass = new OutlookItemEventsClass1(this);

            // Keeps the text before the first separator from ResourceStrings.ac() and parses it as
            // an int; for a version string beginning "16" followed by that separator the result is
            // 16. A string without the separator makes IndexOf return -1 and Substring throw.
            this.OutlookVersion = int.Parse(this.OutlookApp.Version.Substring(0, this.OutlookApp.Version.IndexOf(ResourceStrings.ac())));

            try
            {
                InstallTimeParams.ApplyPatchFile();
            }
            catch (System.Exception exc)
            {
                logger.Error(ResourceStrings.aD(), exc);
            }

            // The updater runs on a BackgroundWorker thread, so the check does not delay Outlook's
            // startup.
            if (BRAVAVO.Options.Default.CheckForUpdatesOnStart)
                backgroundWorkerUpdater.RunWorkerAsync();

            // Enabled last; connectTimer has a 3000 ms interval, so the first-use check runs about
            // three seconds after startup completes.
            connectTimer.Enabled = true;
        }

        /// <summary>
        /// Moves the single item-events connection to the mail in the inspector being activated.
        /// The ribbon is invalidated for every activation, including non-mail items, so toggles
        /// show the new item's flags. Errors are logged and not rethrown.
        /// </summary>
        private void activeWindow_InspectorActivate(object sender, object window, string caption)
        {
            logger.Debug(ResourceStrings.ad());
            Inspector inspector = null;
            try
            {
                inspector = window as Inspector;
                if (inspector != null)
                {
                    object item = inspector.CurrentItem;
                    if (item is MailItem)
                    {
                        MailItem mail = (MailItem)item;
                        ConnectItemEvents(mail, true, ResourceStrings.aE());
                    }
                }
                this.adxRibbonTab1.Invalidate();
            }
            catch (System.Exception exc)
            {
                logger.Error(ResourceStrings.ae(), exc);
            }
        }

        /// <summary>
        /// New compose or read windows for mail get the item-events connection, and also the
        /// encrypt and sign flags when the Always options are on. The flags are written before the
        /// ribbon is invalidated so the toggles show them pressed.
        /// </summary>
        private void AddinModule_OnNewInspector(object sender, object window, string caption)
        {
            logger.Debug(ResourceStrings.aF());
            MailItem item = null;
            try
            {
                item = (window as _Inspector).CurrentItem as MailItem;
                if (item != null)
                {
                    ConnectItemEvents(item, true, ResourceStrings.af());

                    if (BRAVAVO.Options.Default.AlwaysEncrypt)
                        OutlookUtility.SetUserProperty(item, PGP_ENCRYPT_PROPERTY_NAME, ResourceStrings.Z());
                    if (BRAVAVO.Options.Default.AlwaysSign)
                        OutlookUtility.SetUserProperty(item, PGP_SIGN_PROPERTY_NAME, ResourceStrings.Z());

                    this.adxRibbonTab1.Invalidate();
                }
            }
            catch (System.Exception exc)
            {
                logger.Error(ResourceStrings.aG(), exc);
            }
        }

        /// <summary>
        /// Handles a reply or forward opened inline in the reading pane. hasReply needs more than
        /// one recipient and a subject starting with the reply prefix. Example: two recipients and
        /// a matching subject give true, while one recipient gives false even with the prefix. When
        /// processing asks to stop, the inline draft is deleted and discarded in either order, and
        /// on failed verification temporaryEncryptedMail is cleared first.
        /// </summary>
        private void outlookAppEvents_ExplorerInlineResponse(object sender, object parameter)
        {
            bool stopProcessing = false;

            Explorer explorer = null;
            Redemption.SafeExplorer safeExplorer = null;
            MailItem mailItem = null;

            try
            {
                explorer = this.OutlookApp.ActiveExplorer();
                mailItem = parameter as MailItem;

                // A null parameter makes these reads throw; the exception is logged and rethrown
                // from the catch.
                Recipients recips = mailItem.Recipients;
                var subject = string.IsNullOrEmpty(mailItem.Subject) ? string.Empty : mailItem.Subject;

                bool hasReply = recips.Count > 1 && subject.ToLower().StartsWith(ResourceStrings.ag());
                bool hasForward = subject.ToLower().StartsWith(ResourceStrings.aH());

                DecryptionSummary settings = OutlookUtility.ProcessSelectedMailItem(ref stopProcessing, out temporaryEncryptedMail, explorer, mailItem, hasReply, hasForward);

                safeExplorer = Redemption.RedemptionLoader.new_SafeExplorer();
                safeExplorer.Item = explorer;

                if (stopProcessing)
                {
                    if (settings.Verification.Success)
                    {
                        mailItem.Delete();

                        //Redemption method for closing it.
                        safeExplorer.ActiveInlineResponseDiscard();
                    }
                    else
                    {
                        temporaryEncryptedMail = null;

                        //Redemption method for closing it.
                        safeExplorer.ActiveInlineResponseDiscard();
                        mailItem.Delete();
                    }
                }
                else
                {
                    ConnectSelectedMailItem(parameter);
                }
            }
            catch (System.Exception exc)
            {
                logger.Error(ResourceStrings.ah(), exc);
                throw exc;
            }
            finally
            {
                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }
                if (safeExplorer != null)
                {
                    Marshal.ReleaseComObject(safeExplorer);
                    safeExplorer = null;
                }
            }
        }

        /// <summary>
        /// Contains no await, so it runs synchronously in its caller, the thread-pool task started
        /// by the inline-response close handler. The finally block releases and clears the mail
        /// even if Display throws, so it is displayed at most once.
        /// </summary>
        private async void kickOffInspectorPageShowing()
        {
            try
            {
                if (temporaryEncryptedMail != null)
                {
                    ((_MailItem)temporaryEncryptedMail).Display(Type.Missing);
                }
            }
            finally
            {
                if (temporaryEncryptedMail != null)
                {
                    Marshal.ReleaseComObject(temporaryEncryptedMail);
                    temporaryEncryptedMail = null;
                }
            }
        }

        /// <summary>
        /// Acts only when the event parameter is a mail item. It resets the two explorer toggle
        /// buttons to unpressed before connecting the explorer's current item through the
        /// late-bound property. Only COMException is caught here; other exceptions reach the
        /// caller.
        /// </summary>
        private void ConnectSelectedMailItem(object parameter)
        {
            logger.Debug(ResourceStrings.aI());
            Explorer explorer = null;
            try
            {
                if (parameter is MailItem)
                {
                    explorer = this.OutlookApp.ActiveExplorer();
                    MailItem mailItem = explorer.GetType().InvokeMember(ResourceStrings.Y(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as MailItem;

                    adxRibbonButton2.Pressed = false;
                    fmsbSignMessageProp2.Pressed = false;

                    ConnectItemEvents(mailItem, true, ResourceStrings.ai());
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                logger.Error(exc.Message, exc);
            }
            finally
            {
                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                }
            }
            logger.Debug(ResourceStrings.aJ());
        }

        private void activeWindow_InspectorClose(object sender, object window, string caption)
        {
        }

        /// <summary>
        /// The Selection overload of ConnectItemEvents is chosen because of the static type; a
        /// non-Selection target becomes null and that overload then does nothing.
        /// </summary>
        private void outlookAppEvents_ItemContextMenuDisplay(object sender, object commandBar, object target)
        {
            logger.Debug(ResourceStrings.aj());
            var selection = target as Selection;
            ConnectItemEvents(selection, true, ResourceStrings.aj());
        }

        /// <summary>
        /// A null item only produces a log line and leaves any existing connection in place;
        /// otherwise the old connection is removed first so exactly one item is connected.
        /// </summary>
        public void ConnectItemEvents(MailItem item, bool release, string source)
        {
            logger.Debug(ResourceStrings.aK() + (item != null ? item.Sent.ToString() : string.Empty));
            if (item != null)
            {
                logger.DebugFormat(ResourceStrings.ak(), source);
                if (itemEventsClass.IsConnected)
                    itemEventsClass.RemoveConnection();

                itemEventsClass.ConnectTo(item, release);
                logger.FatalFormat(ResourceStrings.aL(), item.EntryID, item.Sent);
            }
        }

        /// <summary>
        /// Acts only for exactly one selected item, and Selection is 1-based. Example: three
        /// selected messages, or an empty selection, leave the current connection unchanged. A
        /// single non-mail item is ignored as well.
        /// </summary>
        private void ConnectItemEvents(Selection items, bool release, string source)
        {
            logger.DebugFormat(ResourceStrings.al(), release, source);
            if (items != null && items.Count == 1)
            {
                MailItem item = items[1] as MailItem;
                if (item != null)
                {
                    if (itemEventsClass.IsConnected)
                        itemEventsClass.RemoveConnection();

                    itemEventsClass.ConnectTo(item, release);

                    logger.FatalFormat(ResourceStrings.aM(), item.EntryID, item.Sent, item.Subject);
                }
            }
            logger.Debug(ResourceStrings.am());
        }

        /// <summary>
        /// Returns false at once on OL2010 and earlier, without touching COM; later versions report
        /// whether the active explorer's late-bound property yields a mail item.
        /// </summary>
        private bool IsContextWithMail()
        {
            if (this.OutlookVersion <= OLVersions.OL2010)
                return false;

            Explorer explorer = null;
            MailItem mailitem = null;
            bool result = false;
            try
            {
                explorer = this.OutlookApp.ActiveExplorer();
                if (explorer != null)
                {
                    mailitem = explorer.GetType().InvokeMember(ResourceStrings.Y(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as MailItem;
                    result = mailitem != null;
                }
                return result;
            }
            finally
            {
                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }
                if (mailitem != null)
                {
                    Marshal.ReleaseComObject(mailitem);
                    mailitem = null;
                }
            }
        }

        /// <summary>
        /// Does nothing unless the fmsbShowInlineResponses toggle is pressed. Only a single
        /// selection is handed on, and a non-mail item arrives as null.
        /// </summary>
        private void explorer_SelectionChange(object sender, object explorerObject)
        {
            if (!fmsbShowInlineResponses.Pressed)
                return;

            Explorer explorer = (Explorer)explorerObject;
            Selection selection = null;
            try
            {
                selection = explorer.Selection;
                if (selection != null && selection.Count == 1)
                {
                    MailItem mailItem = selection[1] as MailItem;
                    ReplaceSelectedMailItem(mailItem);
                }
            }
            finally
            {
                if (selection != null)
                {
                    Marshal.ReleaseComObject(selection);
                    selection = null;
                }
            }
        }

        /// <summary>
        /// Keeps one manager at a time: the same item is a no-op. A different item discards the old
        /// manager before the new one replaces its mail item, so two replacements are never active
        /// together.
        /// </summary>
        private void ReplaceSelectedMailItem(MailItem mailItem)
        {
            if (selectedMailItemChangeManager != null)
            {
                if (selectedMailItemChangeManager.IsSameItem(mailItem))
                    return;

                selectedMailItemChangeManager.Discard();
            }
            selectedMailItemChangeManager = new SelectedMailItemChangeManager(mailItem);
            selectedMailItemChangeManager.ReplaceMailItem();
        }

        /// <summary>
        /// Same toggle rules as btnEncryptMessageProp_OnClick, applied to the sign property.
        /// </summary>
        private void btnSignMessageProp_OnClick(object sender, IRibbonControl ctx, bool pressed)
        {
            MailItem mailItem = null;
            Inspector inspector = null;
            try
            {
                string userPropValue;
                if (ctx.Context is Inspector)
                {
                    inspector = ctx.Context as Inspector;
                    mailItem = inspector.CurrentItem as MailItem;
                }
                else if (ctx.Context is Explorer)
                {
                    Explorer explorer = ctx.Context as Explorer;
                    mailItem = explorer.GetType().InvokeMember(ResourceStrings.Y(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as MailItem;
                }

                userPropValue = OutlookUtility.GetUserProperty(mailItem, PGP_SIGN_PROPERTY_NAME);
                if (userPropValue != null)
                {
                    if (userPropValue == ResourceStrings.y())
                        OutlookUtility.SetUserProperty(mailItem, PGP_SIGN_PROPERTY_NAME, ResourceStrings.Z());
                    else
                        OutlookUtility.SetUserProperty(mailItem, PGP_SIGN_PROPERTY_NAME, ResourceStrings.y());
                }
                else if (pressed)
                {
                    OutlookUtility.SetUserProperty(mailItem, PGP_SIGN_PROPERTY_NAME, ResourceStrings.Z());
                }
            }
            catch (System.Exception exc)
            {
                logger.Error(exc.Message, exc);
            }
            finally
            {
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
                if (inspector != null)
                {
                    Marshal.ReleaseComObject(inspector);
                }
            }
        }

        /// <summary>
        /// Same Pressed rules as btnEncryptMessageProp_PropertyChanging, read from the sign
        /// property.
        /// </summary>
        private void btnSignMessageProp_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            MailItem mailItem = null;
            Inspector inspector = null;
            Explorer explorer = null;
            try
            {
                if (e.PropertyType == ADXRibbonControlPropertyType.Pressed)
                {
                    if (e.Context is Inspector)
                    {
                        inspector = e.Context as Inspector;
                        mailItem = inspector.CurrentItem as MailItem;
                    }
                    else if (e.Context is Explorer)
                    {
                        explorer = e.Context as Explorer;
                        mailItem = explorer.GetType().InvokeMember(ResourceStrings.Y(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as MailItem;
                    }

                    if (mailItem == null)
                        return;

                    string userPropValue = OutlookUtility.GetUserProperty(mailItem, PGP_SIGN_PROPERTY_NAME);
                    if (userPropValue != null)
                    {
                        if (userPropValue == ResourceStrings.y())
                            e.Value = false;
                        else
                            e.Value = true;
                    }
                    else
                    {
                        e.Value = false;
                    }
                }
            }
            catch (System.Exception exc)
            {
                logger.Error(exc.Message, exc);
            }
            finally
            {
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        /// <summary>
        /// Both search methods only forward to the key management form, which does the key server
        /// lookup.
        /// </summary>
        public void SearchSevrerForMissingRecipientKeys(List<string> missingRecipientKeys)
        {
            keyManagementForm.SearchSevrerForMissingRecipientKeys(missingRecipientKeys);
        }

        public void SearchSevrerForMissingSignatureKey(string keyId)
        {
            keyManagementForm.SearchSevrerForMissingSignatureKey(keyId);
        }

        /// <summary>
        /// Prefers the active explorer's window and falls back to the active inspector when no
        /// explorer exists, for example when only a message window is open. The COM objects are
        /// released before returning, since the wrapper keeps only the handle.
        /// </summary>
        internal WindowWrapper GetActiveWindow()
        {
            Explorer explorer = null;
            Inspector inspector = null;
            try
            {
                explorer = OutlookApp.ActiveExplorer();
                IntPtr handle;
                if (explorer != null)
                {
                    handle = CurrentInstance.GetOutlookWindowHandle(explorer);
                }
                else
                {
                    inspector = OutlookApp.ActiveInspector();
                    handle = CurrentInstance.GetOutlookWindowHandle(inspector);
                }
                return new WindowWrapper(handle);
            }
            finally
            {
                if (inspector != null)
                {
                    Marshal.ReleaseComObject(inspector);
                    inspector = null;
                }
                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }
            }
        }

        /// <summary>
        /// Shows the shared dialog modeless and returns at once; a later Ask call reuses and
        /// reconfigures the same dialog.
        /// </summary>
        public void DisplayConfirmation(string message)
        {
            WindowWrapper owner = GetActiveWindow();
            confirmationDialog.Message = message;
            confirmationDialog.MessageBoxButtons = MessageBoxButtons.OK;
            confirmationDialog.Show(owner);
        }

        /// <summary>
        /// Modal Yes/No question naming the sender; OnInboxNewItem uses the answer to allow or stop
        /// automatic key import.
        /// </summary>
        private DialogResult Ask(string senderAddress)
        {
            WindowWrapper owner = GetActiveWindow();
            string message = string.Format(StringResources.LocalizedText68(), senderAddress);
            confirmationDialog.Message = message;
            confirmationDialog.MessageBoxButtons = MessageBoxButtons.YesNo;
            return confirmationDialog.ShowDialogEx(owner);
        }

        /// <summary>
        /// Runs on the updater's worker thread. NoErrors is true only while Updater.Run executes;
        /// if Run throws, the reset is skipped and the exception goes to the BackgroundWorker's
        /// completion.
        /// </summary>
        private void backgroundWorkerUpdater_DoWork(object sender, DoWorkEventArgs e)
        {
            if (BRAVAVO.Options.Default.RefreshKeysOnStartup)
            {
                string message = null;
                KeyServerUtility.RefreshAllKeysFromServer(ref message);
                logger.Debug(message);
            }
            Updater.NoErrors = true;
            Updater.Run();
            Updater.NoErrors = false;
        }

        /// <summary>
        /// The options dialog is reused, so the page chosen by Tab stays set until the next opener
        /// sets it; this button and the next two only differ in that value.
        /// </summary>
        private void btnShowOptionsOLExplorer_OnClick(object sender, IRibbonControl ctx, bool pressed)
        {
            options.Tab = 0;
            options.ShowDialog(GetActiveWindow());
        }

        private void requestPublicKeys_OnClick(object sender, IRibbonControl ctx, bool pressed)
        {
            options.Tab = 1;
            options.ShowDialog(GetActiveWindow());
        }

        private void btnShowOptionsOLInspector_OnClick(object sender, IRibbonControl ctx, bool pressed)
        {
            options.Tab = 1;
            options.ShowDialog(GetActiveWindow());
        }

        /// <summary>
        /// Flips the command bar button's state first and reads the new state as pressed. Any state
        /// other than up or down is left unchanged and counts as not pressed. The encrypt flag of
        /// the active inspector's mail is then toggled with the same rules as
        /// btnEncryptMessageProp_OnClick.
        /// </summary>
        private void commandBarEncrypt_Click(object sender)
        {
            if (decryptAndVerifyToInspectorObj.State == ADXMsoButtonState.adxMsoButtonDown)
                decryptAndVerifyToInspectorObj.State = ADXMsoButtonState.adxMsoButtonUp;
            else if (decryptAndVerifyToInspectorObj.State == ADXMsoButtonState.adxMsoButtonUp)
                decryptAndVerifyToInspectorObj.State = ADXMsoButtonState.adxMsoButtonDown;

            bool pressed = decryptAndVerifyToInspectorObj.State == ADXMsoButtonState.adxMsoButtonDown;
            MailItem mailItem = null;
            Inspector inspector = null;
            try
            {
                inspector = OutlookApp.ActiveInspector();
                mailItem = inspector.CurrentItem as MailItem;
                string userPropValue = OutlookUtility.GetUserProperty(mailItem, PGP_ENCRYPT_PROPERTY_NAME);
                if (userPropValue != null)
                {
                    if (userPropValue == ResourceStrings.y())
                        OutlookUtility.SetUserProperty(mailItem, PGP_ENCRYPT_PROPERTY_NAME, ResourceStrings.Z());
                    else
                        OutlookUtility.SetUserProperty(mailItem, PGP_ENCRYPT_PROPERTY_NAME, ResourceStrings.y());
                }
                else if (pressed)
                {
                    OutlookUtility.SetUserProperty(mailItem, PGP_ENCRYPT_PROPERTY_NAME, ResourceStrings.Z());
                }
            }
            catch (System.Exception exc)
            {
                logger.Error(exc.Message, exc);
            }
            finally
            {
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
                if (inspector != null)
                {
                    Marshal.ReleaseComObject(inspector);
                }
            }
        }

        /// <summary>
        /// Same flow as commandBarEncrypt_Click, driven by attachPubKeysToInspectorObj's state and
        /// applied to the sign property.
        /// </summary>
        private void commandBarSign_Click(object sender)
        {
            if (attachPubKeysToInspectorObj.State == ADXMsoButtonState.adxMsoButtonDown)
                attachPubKeysToInspectorObj.State = ADXMsoButtonState.adxMsoButtonUp;
            else if (attachPubKeysToInspectorObj.State == ADXMsoButtonState.adxMsoButtonUp)
                attachPubKeysToInspectorObj.State = ADXMsoButtonState.adxMsoButtonDown;

            bool pressed = attachPubKeysToInspectorObj.State == ADXMsoButtonState.adxMsoButtonDown;
            MailItem mailItem = null;
            Inspector inspector = null;
            try
            {
                inspector = OutlookApp.ActiveInspector();
                mailItem = inspector.CurrentItem as MailItem;
                string userPropValue = OutlookUtility.GetUserProperty(mailItem, PGP_SIGN_PROPERTY_NAME);
                if (userPropValue != null)
                {
                    if (userPropValue == ResourceStrings.y())
                        OutlookUtility.SetUserProperty(mailItem, PGP_SIGN_PROPERTY_NAME, ResourceStrings.Z());
                    else
                        OutlookUtility.SetUserProperty(mailItem, PGP_SIGN_PROPERTY_NAME, ResourceStrings.y());
                }
                else if (pressed)
                {
                    OutlookUtility.SetUserProperty(mailItem, PGP_SIGN_PROPERTY_NAME, ResourceStrings.Z());
                }
            }
            catch (System.Exception exc)
            {
                logger.Error(exc.Message, exc);
            }
            finally
            {
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
                if (inspector != null)
                {
                    Marshal.ReleaseComObject(inspector);
                }
            }
        }

        /// <summary>
        /// This and the following command bar handlers open either the key management form, only
        /// when hidden, or the options dialog on page 0 or 1.
        /// </summary>
        private void commandBarKeyManagement_Click(object sender)
        {
            if (!keyManagementForm.Visible)
                keyManagementForm.Show(GetActiveWindow());
        }

        private void commandBarOptions_Click(object sender)
        {
            options.Tab = 0;
            options.ShowDialog(GetActiveWindow());
        }

        private void commandBarKeyServerOptions_Click(object sender)
        {
            options.Tab = 1;
            options.ShowDialog(GetActiveWindow());
        }

        private void decVerAttachment_Click(object sender)
        {
            if (!keyManagementForm.Visible)
                keyManagementForm.Show(GetActiveWindow());
        }

        private void contextMenuItemDecAndVer_Click(object sender)
        {
            options.Tab = 0;
            options.ShowDialog(GetActiveWindow());
        }

        private void attachPubKeys_Click(object sender)
        {
            options.Tab = 1;
            options.ShowDialog(GetActiveWindow());
        }

        /// <summary>
        /// Shared by both built-in controls. It connects the single selected mail of the active
        /// explorer and leaves e unchanged, so the built-in action still runs.
        /// </summary>
        private void builtInControl_ActionEx(object sender, ADXCancelEventArgs e)
        {
            logger.Debug(ResourceStrings.aN());
            Selection selection = null;
            try
            {
                selection = this.OutlookApp.ActiveExplorer().Selection;
                ConnectItemEvents(selection, true, ResourceStrings.an());
            }
            finally
            {
                if (selection != null)
                {
                    Marshal.ReleaseComObject(selection);
                    selection = null;
                }
            }
        }

        /// <summary>
        /// The ribbon command's context is a Selection or an Explorer, whose Selection is used. The
        /// context object is released at the end in every case, and a null context makes
        /// ReleaseComObject throw.
        /// </summary>
        private void ribbonCommand_OnAction(object sender, IRibbonControl ctx, bool pressed, ADXCancelEventArgs e)
        {
            logger.Debug(ResourceStrings.aN());
            object context = ctx.Context;
            if (context is Selection)
            {
                Selection selection = context as Selection;
                ConnectItemEvents(selection, true, ResourceStrings.aO());
            }
            else if (context is Explorer)
            {
                Selection selection = (context as Explorer).Selection;
                ConnectItemEvents(selection, true, ResourceStrings.aO());
            }
            Marshal.ReleaseComObject(context);
        }

        /// <summary>
        /// Uses the attachments captured when the attachment context menu last opened.
        /// ImportAttachments releases each attachment it saves, and keysForMe is only replaced on
        /// the next menu display.
        /// </summary>
        private void btnDecVerAttachment_OnClick(object sender)
        {
            if (keysForMe != null)
            {
                ImportAttachments(keysForMe);
            }
        }

        /// <summary>
        /// Shared by decVerAttButton and decVerAttToDir; the Tag of 1 on decVerAttToDir selects
        /// save-as. Only the first selected attachment is processed, and for explorers and
        /// inspectors the selection is read through a late-bound property.
        /// </summary>
        private void btnDecryptAndVerify_OnClick(object sender, IRibbonControl ctx, bool pressed)
        {
            Attachment attachment = null;
            AttachmentSelection attachmentSelection = null;
            try
            {
                if (ctx.Context is AttachmentSelection)
                {
                    attachmentSelection = ctx.Context as AttachmentSelection;
                }
                else if (ctx.Context is Explorer || ctx.Context is Inspector)
                {
                    attachmentSelection = OutlookUtility.OLLateBoundPropertyGetHelper(ctx.Context, ResourceStrings.ao()) as AttachmentSelection;
                }

                if (attachmentSelection.Count > 0)
                {
                    attachment = attachmentSelection[1];
                    DecVerAttachment(attachment, (sender as ADXRibbonButton).Tag == 1);
                }
            }
            finally
            {
                if (attachment != null)
                {
                    Marshal.ReleaseComObject(attachment);
                    attachment = null;
                }
                if (attachmentSelection != null)
                {
                    Marshal.ReleaseComObject(attachmentSelection);
                    attachmentSelection = null;
                }
            }
        }

        /// <summary>
        /// A successful result is either opened with its associated program from the temporary file
        /// or moved to a path chosen in the save dialog. Warnings and failures are handled first by
        /// CommonPostDecVerProcessing.
        /// </summary>
        private void DecVerAttachment(Attachment attachment, bool saveAs = false)
        {
            AttachmentDecryptor decryptor = new AttachmentDecryptor();
            AttachmentDecryptionResult attachmentDecryptionResult = decryptor.A(attachment);
            // A file that is not a PGP file has no DecryptionVerificationResult; it gets the
            // message below. OK retries by recursion with the same arguments. Each wrong passphrase
            // adds one stack frame until the user cancels or succeeds.
            if (attachmentDecryptionResult.DecryptionVerificationResult?.PassphraseError == true)
            {
                if (MessageBox.Show(GetActiveWindow(), ResourceStrings.aP(), ResourceStrings.ap(), MessageBoxButtons.OKCancel, MessageBoxIcon.Hand) == DialogResult.OK)
                {
                    DecVerAttachment(attachment, saveAs);
                }
                return;
            }

            // Neither Decrypted nor Verified having a value means the decryptor could not classify
            // the data. This is treated as a failure with a message. A signed-only file has only
            // Verified, so it goes on to verification handling.
            if (attachmentDecryptionResult == null || attachmentDecryptionResult.DecryptionVerificationResult == null || (!attachmentDecryptionResult.DecryptionVerificationResult.Decrypted.HasValue && !attachmentDecryptionResult.DecryptionVerificationResult.Verified.HasValue))
            {
                MessageBox.Show(GetActiveWindow(), ResourceStrings.aQ(), ResourceStrings.aq(), MessageBoxButtons.OK);
                return;
            }

            // CommonPostDecVerProcessing may show a warning or failure report; it sets the flag
            // when the user aborts or decryption failed, and then nothing is saved or opened.
            bool doNotSaveAndOpen = false;
            CommonPostDecVerProcessing(attachmentDecryptionResult, ref doNotSaveAndOpen);
            if (doNotSaveAndOpen)
                return;

            string finalFilePath = null;
            if (attachmentDecryptionResult.DecryptionVerificationResult.Success && !doNotSaveAndOpen)
            {
                if (saveAs)
                {
                    if (!SaveFileSafely(attachmentDecryptionResult.TempDecryptedFilePath, ref finalFilePath))
                        return;
                }
                else
                {
                    finalFilePath = attachmentDecryptionResult.TempDecryptedFilePath;
                }

                if (saveAs)
                {
                    FileInfo fi = new FileInfo(attachmentDecryptionResult.TempDecryptedFilePath);
                    // The dialog has confirmed overwriting a file that is there already.
                    File.Delete(finalFilePath);
                    fi.MoveTo(finalFilePath);
                    return;
                }

                // Process.Start on a file path opens it with the program registered for its type.
                // ErrorDialog is false so Windows shows no dialog of its own and failures arrive
                // here as exceptions.
                try
                {
                    Process process = new Process();
                    process.StartInfo.FileName = attachmentDecryptionResult.TempDecryptedFilePath;
                    process.StartInfo.ErrorDialog = false;
                    process.Start();
                }
                catch (System.Exception exc)
                {
                    // Only a Win32Exception whose message contains a resource fragment gets the
                    // offer to save instead. After OK and a chosen path, the temporary file is
                    // moved there. Every other exception is swallowed without a message.
                    if (exc is Win32Exception && exc.Message.Contains(ResourceStrings.aR())
                        && MessageBox.Show(GetActiveWindow(), exc.Message + ResourceStrings.ar(), ResourceStrings.aq(), MessageBoxButtons.OKCancel) == DialogResult.OK
                        && SaveFileSafely(attachmentDecryptionResult.TempDecryptedFilePath, ref finalFilePath))
                    {
                        FileInfo fi = new FileInfo(attachmentDecryptionResult.TempDecryptedFilePath);
                        File.Delete(finalFilePath);
                        fi.MoveTo(finalFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Proposes the temporary file's name, owned by Outlook's main window. The path is written
        /// and true returned only on OK; on cancel finalFilePath keeps its value.
        /// </summary>
        private bool SaveFileSafely(string tempFileName, ref string finalFilePath)
        {
            saveFileDialog.FileName = Path.GetFileName(tempFileName);
            if (saveFileDialog.ShowDialog(OutlookUtility.GetOutlookMainWindowHandle()) == DialogResult.OK)
            {
                finalFilePath = saveFileDialog.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decrypted data collects warnings according to the options: missing integrity check,
        /// failed integrity check, invalid signature, or no signature. Example: unprotected and
        /// unsigned data with WarnNoMDC and WarnNoSignature on gives two warnings in one dialog.
        /// Abort sets DoNotSaveAndOpen and any other result continues. Failed decryption shows a
        /// report and always sets the flag. Signed-only data can only warn about an invalid
        /// signature.
        /// </summary>
        private void CommonPostDecVerProcessing(AttachmentDecryptionResult attachmentDecryptionResult, ref bool DoNotSaveAndOpen)
        {
            if (attachmentDecryptionResult.DecryptionVerificationResult.Decrypted.HasValue)
            {
                if (attachmentDecryptionResult.DecryptionVerificationResult.Decrypted.Value)
                {
                    bool hasWarnings = false;
                    List<SecurityWarningInfo> warnings = new List<SecurityWarningInfo>();
                    if (!attachmentDecryptionResult.DecryptionVerificationResult.IntegrityProtected && BRAVAVO.Options.Default.WarnNoMDC)
                    {
                        hasWarnings = true;
                        warnings.Add(new SecurityWarningInfo(ResourceStrings.aS(), SecurityWaningKind.NoMDC));
                    }

                    if (attachmentDecryptionResult.DecryptionVerificationResult.IntegrityProtected && !attachmentDecryptionResult.DecryptionVerificationResult.IntegrityVerified && BRAVAVO.Options.Default.WarnMDCInvalid)
                    {
                        hasWarnings = true;
                        warnings.Add(new SecurityWarningInfo(ResourceStrings.@as(), SecurityWaningKind.InvalidMDC));
                    }

                    if (attachmentDecryptionResult.DecryptionVerificationResult.Verified.HasValue)
                    {
                        if (!attachmentDecryptionResult.DecryptionVerificationResult.Verified.Value && BRAVAVO.Options.Default.WarnSignatureInvalid)
                        {
                            hasWarnings = true;
                            warnings.Add(new SecurityWarningInfo(ResourceStrings.aT(), SecurityWaningKind.InvalidSignature));
                        }
                    }
                    else
                    {
                        if (BRAVAVO.Options.Default.WarnNoSignature)
                        {
                            warnings.Add(new SecurityWarningInfo(ResourceStrings.at(), SecurityWaningKind.NoSignature));
                            hasWarnings = true;
                        }
                    }

                    if (hasWarnings)
                    {
                        SecurityWarningDialog dlg = new SecurityWarningDialog();
                        dlg.Warnings = warnings;
                        if (dlg.ShowDialog(GetActiveWindow()) == DialogResult.Abort)
                        {
                            DoNotSaveAndOpen = true;
                            return;
                        }
                    }
                }
                else	// decryption failed
                {
                    DoNotSaveAndOpen = true;
                    this.ShowReport(StringResources.LocalizedText02() + attachmentDecryptionResult.DecryptionVerificationResult.Message, ResourceStrings.aq());
                    return;
                }
            }
            else if (attachmentDecryptionResult.DecryptionVerificationResult.Verified.HasValue)
            {
                bool hasWarnings = false;
                List<SecurityWarningInfo> warnings = new List<SecurityWarningInfo>();
                if (!attachmentDecryptionResult.DecryptionVerificationResult.Verified.Value && BRAVAVO.Options.Default.WarnSignatureInvalid)
                {
                    hasWarnings = true;
                    warnings.Add(new SecurityWarningInfo(ResourceStrings.aT(), SecurityWaningKind.InvalidSignature));
                }

                if (hasWarnings)
                {
                    SecurityWarningDialog dlg = new SecurityWarningDialog();
                    dlg.Warnings = warnings;
                    if (dlg.ShowDialog(GetActiveWindow()) == DialogResult.Abort)
                    {
                        DoNotSaveAndOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Text and title are updated even when the report is already open; Show runs only when
        /// hidden, so the owner is set on the first showing only.
        /// </summary>
        public void ShowReport(string report, string title)
        {
            decVerReportDialog.Report = report;
            decVerReportDialog.Title = title;
            decVerReportDialog.TopMost = true;
            if (!decVerReportDialog.Visible)
                decVerReportDialog.Show(GetActiveWindow());
        }

        /// <summary>
        /// Wired to xImmedDecMsgFromMail. Every attachment in the selection, 1-based, is collected
        /// and handed to ImportAttachments as a key file, whether the context is an attachment
        /// selection or an explorer or inspector.
        /// </summary>
        private void btnDecVerAttachmentAndSaveInTagFolder_OnClick(object sender, IRibbonControl ctx, bool pressed)
        {
            if (ctx.Context is AttachmentSelection)
            {
                List<Attachment> attachments = new List<Attachment>();
                AttachmentSelection attachmentSelection = ctx.Context as AttachmentSelection;
                for (int count = attachmentSelection.Count, i = 1; i <= count; i++)
                    attachments.Add(attachmentSelection[i]);

                if (attachments.Count > 0)
                    ImportAttachments(attachments);
            }
            else if (ctx.Context is Explorer || ctx.Context is Inspector)
            {
                List<Attachment> attachments = new List<Attachment>();
                AttachmentSelection attachmentSelection = OutlookUtility.OLLateBoundPropertyGetHelper(ctx.Context, ResourceStrings.ao()) as AttachmentSelection;
                for (int count = attachmentSelection.Count, i = 1; i <= count; i++)
                    attachments.Add(attachmentSelection[i]);

                if (attachments.Count > 0)
                    ImportAttachments(attachments);
            }
        }

        /// <summary>
        /// Works in two passes. All attachments are first saved to temporary files and released one
        /// by one, then each file is imported, with successes counted and failures collected as
        /// name plus message. Each temporary file is deleted after its import attempt. Example:
        /// three files with one failure give a message reporting 2 imports and one failure line. An
        /// exception while saving leaves the method before any import.
        /// </summary>
        private void ImportAttachments(List<Attachment> attachments)
        {
            List<StringPair> attNameAndPath = new List<StringPair>();
            List<string> failedKeys = new List<string>();
            int importedKeysCtr = 0;
            Attachment attachment = null;
            try
            {
                for (int i = 0; i < attachments.Count; i++)
                {
                    string tempFilePath = FileSystemUtility.GetTempFileName(null);
                    attachment = attachments[i];
                    attachment.SaveAsFile(tempFilePath);

                    attNameAndPath.Add(new StringPair(tempFilePath, attachment.FileName));
                    Marshal.ReleaseComObject(attachment);
                    attachment = null;
                }

                foreach (StringPair attNameAndPathObj in attNameAndPath)
                {
                    try
                    {
                        KeysUtility.ImportKeyRingFromFile(attNameAndPathObj.GetFirst());
                        ++importedKeysCtr;
                    }
                    catch (System.Exception exc)
                    {
                        failedKeys.Add(attNameAndPathObj.GetSecond() + ResourceStrings.aU() + exc.Message);
                    }
                    finally
                    {
                        // Delete the temporary file that was created previously.
                        FileInfo fi = new FileInfo(attNameAndPathObj.GetFirst());
                        if (fi.Exists)
                            fi.Delete();
                    }
                }

                if (failedKeys.Count > 0)
                {
                    StringBuilder s = new StringBuilder();
                    foreach (var item in failedKeys)
                    {
                        s.AppendLine(item);
                    }

                    MessageBox.Show(GetActiveWindow(), string.Format(StringResources.LocalizedText67(), importedKeysCtr, s.ToString()));
                }
                else
                    MessageBox.Show(GetActiveWindow(), string.Format(StringResources.LocalizedText66(), importedKeysCtr));
            }
            finally
            {
                if (attachment != null)
                {
                    Marshal.ReleaseComObject(attachment);
                    attachment = null;
                }
            }
        }

        /// <summary>
        /// Captures every attachment of the selection when the attachment context menu opens, so
        /// the menu's button can import them later.
        /// </summary>
        private void AddinModule_OnContextMenuDisplay(object sender, object commandBar, object target)
        {
            List<Attachment> attachments = new List<Attachment>();
            AttachmentSelection attachmentSelection = target as AttachmentSelection;
            for (int count = attachmentSelection.Count, i = 1; i <= count; i++)
                attachments.Add(attachmentSelection[i]);

            StoreAttachments(attachments);
        }

        /// <summary>
        /// The list is kept by reference; the caller's list becomes the shared state read by
        /// btnDecVerAttachment_OnClick.
        /// </summary>
        private void StoreAttachments(List<Attachment> attachments)
        {
            keysForMe = null;
            keysForMe = attachments;
        }

        /// <summary>
        /// NewMailEx passes a comma-separated list of entry ids. Each mail's attachments are
        /// checked by extension, and the third extension only counts when the name lacks two
        /// resource fragments. The first matching attachment of the whole call asks the user once.
        /// Yes covers every later mail in this call, and No returns at once with nothing imported.
        /// The return still runs the finally block, so the current mail and attachments collection
        /// are released.
        /// </summary>
        private void OnInboxNewItem(object sender, string entryID)
        {
            if (!BRAVAVO.Options.Default.AutoImportKeysWhenReceived)
                return;

            MailItem mailItem = null;
            Attachments attachments = null;
            Attachment attachment = null;
            // This local list hides the keysForMe field of the same name. It is reset for each
            // entry id, so it holds only the matching attachments of the mail being processed.
            List<Attachment> keysForMe = null;

            bool shouldBeAsked = true;

            string[] entryIds = entryID.Split(',');
            for (int k = 0; k < entryIds.Length; k++)
            {
                try
                {
                    keysForMe = null;
                    mailItem = ((_NameSpace)OutlookApp.Session).GetItemFromID(entryIds[k], Type.Missing) as MailItem;
                    if (mailItem == null)
                        continue;

                    attachments = mailItem.Attachments;
                    if (attachments.Count > 0)
                    {
                        for (int i = 1; i <= attachments.Count; i++)
                        {
                            attachment = attachments[i];
                            string fileExt = Path.GetExtension(attachment.FileName).ToLower();
                            if (fileExt == ResourceStrings.au() || fileExt == ResourceStrings.aV() || (fileExt == ResourceStrings.av() &&
                                                        !attachment.FileName.ToLower().Contains(ResourceStrings.aW()) && !attachment.FileName.ToLower().Contains(ResourceStrings.aw())))
                            {
                                if (shouldBeAsked && Ask(mailItem.SenderEmailAddress) == DialogResult.Yes)
                                {
                                    shouldBeAsked = false;
                                }
                                else if (shouldBeAsked)
                                {
                                    return;
                                }

                                if (keysForMe == null)
                                    keysForMe = new List<Attachment>();

                                keysForMe.Add(attachment);
                            }
                        }

                        if (keysForMe != null && keysForMe.Count > 0)
                            ImportAttachments(keysForMe);
                    }
                }
                catch (System.Exception exc)
                {
                    logger.Error(ResourceStrings.aX(), exc);
                }
                finally
                {
                    if (mailItem != null)
                    {
                        Marshal.ReleaseComObject(mailItem);
                        mailItem = null;
                    }
                    if (attachments != null)
                    {
                        Marshal.ReleaseComObject(attachments);
                        attachments = null;
                    }
                }
            }
        }

        /// <summary>
        /// The folder cleanup also runs in AddinBeginShutdown; errors from either run are only
        /// logged. The watcher is disposed so it stops raising events after the add-in finalizes.
        /// </summary>
        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            try
            {
                OutlookStoreHelper.DeleteFolderItems();
            }
            catch (System.Exception exc)
            {
                logger.Error(ResourceStrings.ax(), exc);
            }
            if (fileSystemWatcher != null)
            {
                fileSystemWatcher.Dispose();
            }
        }

        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            try
            {
                OutlookStoreHelper.DeleteFolderItems();
            }
            catch (System.Exception exc)
            {
                logger.Error(ResourceStrings.ax(), exc);
            }
        }

        private void explorer_Close(object sender, object explorer)
        {
            if (selectedMailItemChangeManager != null)
            {
                selectedMailItemChangeManager.Discard();
            }
        }

        /// <summary>
        /// Runs only when the shutdown behavior is Cleanup. After clearing folder items, at most
        /// six subdirectories (each recursively) and then at most six files of the temporary path
        /// are deleted: the counter goes 0 to 5 with a deletion each time and breaks at 6. Any
        /// exception stops the remaining deletions and is logged.
        /// </summary>
        private void outlookAppEvents_Quit(object sender, EventArgs e)
        {
            if (base.OutlookShutdownBehavior == AddinExpress.MSO.OutlookShutdownBehavior.Cleanup)
            {
                try
                {
                    OutlookStoreHelper.DeleteFolderItems();

                    DirectoryInfo di = new DirectoryInfo(FileSystemUtility.TempPath);
                    if (di.Exists)
                    {
                        DirectoryInfo[] dirs = di.GetDirectories();
                        int counter = 0;
                        foreach (DirectoryInfo df in dirs)
                        {
                            if (counter > 5)
                                break;
                            else
                            {
                                df.Delete(true);
                                ++counter;
                            }
                        }

                        FileInfo[] files = di.GetFiles();
                        counter = 0;
                        foreach (FileInfo file in files)
                        {
                            if (counter > 5)
                                break;
                            else
                            {
                                file.Delete();
                                ++counter;
                            }
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    logger.Error(ResourceStrings.ax(), exc);
                }
            }
        }

        /// <summary>
        /// Only WM_CLOSE_INSPECTOR with a pending inspector is handled. A failing Close is logged
        /// without its exception, and the inspector is released and cleared either way so the same
        /// message cannot close it twice.
        /// </summary>
        private void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            if (e.Message == WM_CLOSE_INSPECTOR && olInspectorToClose != null)
            {
                try
                {
                    olInspectorToClose.Close(OlInspectorClose.olSave);
                }
                catch (System.Exception)
                {
                    logger.Error(ResourceStrings.aY());
                }
                Marshal.ReleaseComObject(olInspectorToClose);
                olInspectorToClose = null;
            }
        }

        /// <summary>
        /// Connects the item-events object to the mail in the active inspector, if any. After 200
        /// ms on a thread-pool task, it then calls kickOffInspectorPageShowing, which displays
        /// temporaryEncryptedMail only if the inline response handler left one.
        /// </summary>
        private void outlookAppEvents_ExplorerInlineResponseCloseEx(object sender, object item)
        {
            MailItem mailItem = null;
            Inspector inspector = null;

            try
            {
                inspector = this.OutlookApp.ActiveInspector();
                if (inspector != null)
                {
                    mailItem = inspector.CurrentItem as MailItem;
                    if (mailItem != null)
                    {
                        ConnectItemEvents(mailItem, true, ResourceStrings.ay());
                        logger.Debug(ResourceStrings.aZ());
                        this.timerRestarted = true;
                    }
                }
            }
            catch (System.Exception exc)
            {
                throw exc;
            }
            finally
            {
                if (inspector != null)
                {
                    Marshal.ReleaseComObject(inspector);
                    inspector = null;
                }
            }

            var restartTimerCts = new CancellationTokenSource();
            System.Threading.Tasks.Task.Run(async () =>
            {
                await System.Threading.Tasks.Task.Delay(200, restartTimerCts.Token);
                this.kickOffInspectorPageShowing();
            });
        }

        /// <summary>
        /// Disables itself first, so the first-use check runs once per startup even if the wizard
        /// stays open long. FirstUse is cleared and saved before the wizard is shown, so cancelling
        /// does not bring it back at the next start. OK starts key generation in the background and
        /// blocks on the progress dialog; Retry opens the key generation dialog; any other result
        /// does nothing.
        /// </summary>
        private void connectTimer_Tick(object sender, EventArgs e)
        {
            connectTimer.Enabled = false;
            Explorer explorer = null;
            WindowWrapper owner = null;

            try
            {
                if (BRAVAVO.Options.Default.FirstUse && (KeysUtility.GetExistingKeyrings(false, true).Count <= 0))
                {
                    BRAVAVO.Options.Default.FirstUse = false;
                    BRAVAVO.Options.Default.Save();

                    explorer = this.OutlookApp.ActiveExplorer();

                    if (owner == null)
                        owner = new WindowWrapper(this.GetOutlookWindowHandle(explorer));

                    BRAVAVO.GUI.SetupWizard setupWizard = new BRAVAVO.GUI.SetupWizard();
                    DialogResult setupWizardResult = setupWizard.ShowDialog(owner);
                    if (setupWizardResult == DialogResult.OK)
                    {
                        backgroundWorkerSetup.RunWorkerAsync(setupWizard.SetupWizardParams);
                        keyGenProgressDialog.ShowDialog();
                    }
                    else if (setupWizardResult == DialogResult.Retry)
                    {
                        keyManagementForm.ShowKeyGenerationDialog(owner);
                    }
                }
            }
            finally
            {
                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It reports 5%, generates a master key and subkey of 2048 bits
        /// each with no expiration, and saves the secret and public rings under their key ids. If
        /// upload is requested, it reports 80%, reads back the saved public key file and sends its
        /// text to the default key server. The final 100% report carries the outcome text, and an
        /// exception ends up in RunWorkerCompleted as e.Error.
        /// </summary>
        private void backgroundWorkerSetup_DoWork(object sender, DoWorkEventArgs e)
        {
            BRAVAVO.GUI.SetupWizardParams setupWizardParams = e.Argument as BRAVAVO.GUI.SetupWizardParams;

            backgroundWorkerSetup.ReportProgress(5, ResourceStrings.az());

            KeyRings keyRings = KeyRingBuilder.GenerateKeyRings(new BRAVAVO.GUI.KeyGenerationParams
            {
                ExpirationDateTime = null,
                MasterKeyStrength = 2048,
                MasterKeyType = ResourceStrings.BA(),
                Passphrase = setupWizardParams.Passphrase,
                SubKeyStrength = 2048,
                SubKeyType = ResourceStrings.Ba(),
                UserIds = setupWizardParams.SelectedUserIds.ToArray()
            });

            KeysUtility.SaveKeyRing(keyRings.PgpSecretKeyRing, keyRings.PgpSecretKeyRing.GetSecretKey().KeyId.ToString(ResourceStrings.BB()), null);

            string pubKeyFilePath = KeysUtility.SaveKeyRing(keyRings.PgpPublicKeyRing, keyRings.PgpPublicKeyRing.GetPublicKey().KeyId.ToString(ResourceStrings.BB()), null);

            // Now upload public keys to server if required...
            if (setupWizardParams.UploadToKeyServer)
            {
                backgroundWorkerSetup.ReportProgress(80, ResourceStrings.Bb());
                string pubKeyBlock = null;

                FileInfo pubKeyFileInfo = new FileInfo(pubKeyFilePath);
                using (StreamReader textStream = new StreamReader(pubKeyFileInfo.OpenRead()))
                {
                    pubKeyBlock = textStream.ReadToEnd();
                }

                string errorMessage = null;
                bool result = EHKP.Client.UploadKeyToServer(BRAVAVO.Options.Default.DefaultKeyServer, pubKeyBlock, ref errorMessage);

                backgroundWorkerSetup.ReportProgress(100, result ? ResourceStrings.Bc() : string.Format(ResourceStrings.BC(), errorMessage));
            }
            else
            {
                backgroundWorkerSetup.ReportProgress(100, ResourceStrings.BD());
            }
        }

        /// <summary>
        /// Raised on the thread that started the worker, so the dialog can be updated directly;
        /// only the text is shown, not the percentage.
        /// </summary>
        private void backgroundWorkerSetup_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            keyGenProgressDialog.StatusText = e.UserState as string;
        }

        private void backgroundWorkerSetup_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failure in key generation, saving or upload replaces the last status text.
            if (e.Error != null)
                keyGenProgressDialog.StatusText = e.Error.Message;
            // Revealed for success and failure alike, so the user can dismiss the modal progress
            // dialog in every outcome.
            keyGenProgressDialog.OKButtonVisible = true;
            keyGenProgressDialog.ProgressIndicationVisible = false;
        }

        /// <summary>
        /// The menu is dynamic, so it is rebuilt each time it opens. The old buttons' handlers are
        /// detached before Clear, which also removes the placeholder. One toggle button is made per
        /// existing key, carrying its KeyInfo in Tag2. The caption is the user id, a separator, the
        /// short key id and optional expired or revoked marks. Ids include DateTime.Now.Ticks so
        /// buttons from different rebuilds never share an id.
        /// </summary>
        private void XmenuCommandsDynamicMenu_OnCreate(object sender, ADXRibbonCreateMenuEventArgs e)
        {
            List<KeyInfo> existingKeyrings = KeysUtility.GetExistingKeyrings(false, true);

            foreach (object control in this.xmenuDynamicMenu.Controls)
            {
                ADXRibbonButton adxbutton = control as ADXRibbonButton;
                if (adxbutton != null)
                {
                    adxbutton.OnClick -= fpgpRecipientKey_OnClick;
                    adxbutton.PropertyChanging -= AddinModule_PropertyChanging;
                }
            }

            this.xmenuDynamicMenu.Controls.Clear();

            foreach (KeyInfo keyInfo in existingKeyrings)
            {
                ADXRibbonButton adxbutton = new ADXRibbonButton(this.components);

                string expired = keyInfo.Expired ? ResourceStrings.Bd() : string.Empty;
                string revoked = keyInfo.Revoked ? ResourceStrings.BE() : string.Empty;

                adxbutton.Caption = keyInfo.UserId + ResourceStrings.Be() + keyInfo.KeyId4b + expired + revoked;
                adxbutton.Tag2 = keyInfo;
                adxbutton.ToggleButton = true;
                adxbutton.Id = string.Format(ResourceStrings.BF(), keyInfo.KeyId, DateTime.Now.Ticks);
                adxbutton.ImageTransparentColor = System.Drawing.Color.Transparent;
                adxbutton.Ribbons = ADXRibbons.msrOutlookMailCompose;
                adxbutton.Size = ADXRibbonXControlSize.Regular;
                adxbutton.OnClick += fpgpRecipientKey_OnClick;
                adxbutton.PropertyChanging += AddinModule_PropertyChanging;
                this.xmenuDynamicMenu.Controls.Add(adxbutton);
            }
        }

        /// <summary>
        /// Reads the attach-keys property as '\n'-separated key ids, with empty entries dropped, so
        /// a missing value gives an empty list. It toggles this button's key id and writes the list
        /// back joined with a resource separator. Example: stored ids K1 and K2 with K2's button
        /// clicked leave only K1.
        /// </summary>
        private void fpgpRecipientKey_OnClick(object sender, IRibbonControl ctx, bool pressed)
        {
            MailItem mailItem = null;
            Inspector inspector = null;
            Explorer explorer = null;
            try
            {
                if (ctx.Context is Inspector)
                {
                    inspector = ctx.Context as Inspector;
                    mailItem = inspector.CurrentItem as MailItem;
                }
                else if (ctx.Context is Explorer)
                {
                    explorer = ctx.Context as Explorer;
                    mailItem = explorer.GetType().InvokeMember(ResourceStrings.Y(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as MailItem;
                }

                string userPropAttachKeysValue = OutlookUtility.GetUserProperty(mailItem, PGP_ATTACH_KEYS_PROPERTY_NAME);
                List<string> existingKeys = new List<string>(userPropAttachKeysValue == null ? new string[] { } : userPropAttachKeysValue.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                KeyInfo keyInfo = (sender as ADXRibbonButton).Tag2 as KeyInfo;
                if (existingKeys.Contains(keyInfo.KeyId))
                {
                    existingKeys.Remove(keyInfo.KeyId);
                }
                else
                {
                    existingKeys.Add(keyInfo.KeyId);
                }
                OutlookUtility.SetUserProperty(mailItem, PGP_ATTACH_KEYS_PROPERTY_NAME, string.Join(ResourceStrings.Bf(), existingKeys));
            }
            catch (System.Exception exc)
            {
                logger.Error(exc.Message, exc);
            }
            finally
            {
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
                if (inspector != null)
                {
                    Marshal.ReleaseComObject(inspector);
                }
            }
        }

        /// <summary>
        /// Shows a key button pressed exactly when its key id is in the mail's attach-keys list,
        /// parsed the same way as in fpgpRecipientKey_OnClick.
        /// </summary>
        private void AddinModule_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            MailItem mailItem = null;
            Inspector inspector = null;
            Explorer explorer = null;

            try
            {
                if (e.PropertyType == ADXRibbonControlPropertyType.Pressed)
                {
                    if (e.Context is Inspector)
                    {
                        inspector = e.Context as Inspector;
                        mailItem = inspector.CurrentItem as MailItem;
                    }
                    else if (e.Context is Explorer)
                    {
                        explorer = e.Context as Explorer;
                        mailItem = explorer.GetType().InvokeMember(ResourceStrings.Y(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as MailItem;
                    }

                    if (mailItem == null)
                        return;

                    KeyInfo keyInfo = (sender as ADXRibbonButton).Tag2 as KeyInfo;

                    string userPropAttachKeysValue = OutlookUtility.GetUserProperty(mailItem, PGP_ATTACH_KEYS_PROPERTY_NAME);
                    List<string> existingKeys = new List<string>(userPropAttachKeysValue == null ? new string[] { } : userPropAttachKeysValue.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    if (existingKeys.Contains(keyInfo.KeyId))
                    {
                        e.Value = true;
                    }
                    else
                    {
                        e.Value = false;
                    }
                }
            }
            catch (System.Exception exc)
            {
                logger.Error(exc.Message, exc);
            }
            finally
            {
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        /// <summary>
        /// Disposing the container also disposes everything registered with it, including ribbon
        /// controls, timers and the per-key buttons added by the dynamic menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each call creates a new container and new controls, replacing references from any
        /// earlier call. Captions come from ApplyResources under the current UI culture.
        /// decVerifyMessage and adxRibbonButton2 share the encrypt handlers, while
        /// decVerifyMsgDontEncrypt and fmsbSignMessageProp2 share the sign handlers. decVerAttToDir
        /// carries Tag 1 for save-as. The status form is attached to mail read inspectors as a top
        /// subpane.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxRibbonTab1 = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.decVerifyMessage = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.silrsmallImages = new System.Windows.Forms.ImageList(this.components);
            this.decVerifyMsgDontEncrypt = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.xmenuDynamicMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.emptyControl = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.fmsbOpenKeyMgmt = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.fmsbShowOptions = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.requestPublicKeys = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.outlookAppEvents1 = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.adxRibbonTab3 = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup3 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.fmsbDecryptMessage = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.fmsbAttachPubKeys = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.fmsbSignMessageProp = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.fmsbShowInlineResponses = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.backgroundWorkerUpdater = new System.ComponentModel.BackgroundWorker();
            this.decVerAttachment = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.attachmentMenuBitmaps16 = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuItemDecAndVer = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.attachPubKeys = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.itemMenuToolBar = new AddinExpress.MSO.ADXOlInspectorCommandBar(this.components);
            this.decryptAndVerifyToInspectorObj = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.attachPubKeysToInspectorObj = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.decVerAttachmentToInspectorObj = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.attachPubKeysToExplorerObj = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.decryptAndVerifyToExplorerObj = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.builtInControl2 = new AddinExpress.MSO.ADXBuiltInControl(this.components);
            this.builtInControl3 = new AddinExpress.MSO.ADXBuiltInControl(this.components);
            this.addMessageDecAndVerClick = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.addMessageDecAndVerWithEncryptionPropertyChanged = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.xcontextMenuMessage = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.adxRibbonMenuSeparator2 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.xImmedDecMsgFromMail = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.XmenuAttachments = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.ContextMenuRibbon = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.decVerAttButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.decVerAttToDir = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.xcontextMenuAttachment = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.addAttachmentMenuMsgDecAndVerClick = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.dbgWindow = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonTab2 = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup4 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.fmsbSignMessageProp2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.EncryptPanelManager = new AddinExpress.OL.ADXOlFormsManager(this.components);
            this.EncryptMessageEditor = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.connectTimer = new System.Windows.Forms.Timer(this.components);
            this.backgroundWorkerSetup = new System.ComponentModel.BackgroundWorker();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            //
            // adxRibbonTab1
            //
            resources.ApplyResources(this.adxRibbonTab1, ResourceStrings.BG());
            this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup1);
            this.adxRibbonTab1.Id = ResourceStrings.Bg();
            this.adxRibbonTab1.IdMso = ResourceStrings.BH();
            this.adxRibbonTab1.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            //
            // adxRibbonGroup1
            //
            resources.ApplyResources(this.adxRibbonGroup1, ResourceStrings.Bh());
            this.adxRibbonGroup1.Controls.Add(this.decVerifyMessage);
            this.adxRibbonGroup1.Controls.Add(this.decVerifyMsgDontEncrypt);
            this.adxRibbonGroup1.Controls.Add(this.xmenuDynamicMenu);
            this.adxRibbonGroup1.Controls.Add(this.fmsbOpenKeyMgmt);
            this.adxRibbonGroup1.Controls.Add(this.fmsbShowOptions);
            this.adxRibbonGroup1.Controls.Add(this.requestPublicKeys);
            this.adxRibbonGroup1.Id = ResourceStrings.BI();
            this.adxRibbonGroup1.ImageList = this.silrsmallImages;
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            //
            // decVerifyMessage
            //
            resources.ApplyResources(this.decVerifyMessage, ResourceStrings.Bi());
            this.decVerifyMessage.Id = ResourceStrings.BJ();
            this.decVerifyMessage.Image = 5;
            this.decVerifyMessage.ImageList = this.silrsmallImages;
            this.decVerifyMessage.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.decVerifyMessage.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.decVerifyMessage.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.decVerifyMessage.ToggleButton = true;
            this.decVerifyMessage.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnEncryptMessageProp_OnClick);
            this.decVerifyMessage.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.btnEncryptMessageProp_PropertyChanging);
            //
            // silrsmallImages
            //
            this.silrsmallImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject(ResourceStrings.Bj())));
            this.silrsmallImages.TransparentColor = System.Drawing.Color.Transparent;
            this.silrsmallImages.Images.SetKeyName(0, ResourceStrings.BK());
            this.silrsmallImages.Images.SetKeyName(1, ResourceStrings.Bk());
            this.silrsmallImages.Images.SetKeyName(2, ResourceStrings.BL());
            this.silrsmallImages.Images.SetKeyName(3, ResourceStrings.Bl());
            this.silrsmallImages.Images.SetKeyName(4, ResourceStrings.BM());
            this.silrsmallImages.Images.SetKeyName(5, ResourceStrings.Bm());
            this.silrsmallImages.Images.SetKeyName(6, ResourceStrings.BN());
            this.silrsmallImages.Images.SetKeyName(7, ResourceStrings.Bn());
            //
            // decVerifyMsgDontEncrypt
            //
            resources.ApplyResources(this.decVerifyMsgDontEncrypt, ResourceStrings.BO());
            this.decVerifyMsgDontEncrypt.Id = ResourceStrings.Bo();
            this.decVerifyMsgDontEncrypt.Image = 2;
            this.decVerifyMsgDontEncrypt.ImageList = this.silrsmallImages;
            this.decVerifyMsgDontEncrypt.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.decVerifyMsgDontEncrypt.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.decVerifyMsgDontEncrypt.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.decVerifyMsgDontEncrypt.ToggleButton = true;
            this.decVerifyMsgDontEncrypt.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnSignMessageProp_OnClick);
            this.decVerifyMsgDontEncrypt.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.btnSignMessageProp_PropertyChanging);
            //
            // xmenuDynamicMenu
            //
            resources.ApplyResources(this.xmenuDynamicMenu, ResourceStrings.BP());
            this.xmenuDynamicMenu.Controls.Add(this.emptyControl);
            this.xmenuDynamicMenu.Dynamic = true;
            this.xmenuDynamicMenu.Id = ResourceStrings.Bp();
            this.xmenuDynamicMenu.Image = 6;
            this.xmenuDynamicMenu.ImageList = this.silrsmallImages;
            this.xmenuDynamicMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.xmenuDynamicMenu.ItemSize = AddinExpress.MSO.ADXRibbonXItemSize.Large;
            this.xmenuDynamicMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.xmenuDynamicMenu.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.xmenuDynamicMenu.OnCreate += new AddinExpress.MSO.ADXRibbonCreateMenu_EventHandler(this.XmenuCommandsDynamicMenu_OnCreate);
            //
            // emptyControl
            //
            resources.ApplyResources(this.emptyControl, ResourceStrings.BQ());
            this.emptyControl.Id = ResourceStrings.Bq();
            this.emptyControl.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.emptyControl.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.emptyControl.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            //
            // fmsbOpenKeyMgmt
            //
            resources.ApplyResources(this.fmsbOpenKeyMgmt, ResourceStrings.BR());
            this.fmsbOpenKeyMgmt.Id = ResourceStrings.Br();
            this.fmsbOpenKeyMgmt.Image = 0;
            this.fmsbOpenKeyMgmt.ImageList = this.silrsmallImages;
            this.fmsbOpenKeyMgmt.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.fmsbOpenKeyMgmt.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.fmsbOpenKeyMgmt.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.fmsbOpenKeyMgmt.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnOpenKeyManagement_OnClick);
            //
            // fmsbShowOptions
            //
            resources.ApplyResources(this.fmsbShowOptions, ResourceStrings.BS());
            this.fmsbShowOptions.Id = ResourceStrings.Bs();
            this.fmsbShowOptions.Image = 3;
            this.fmsbShowOptions.ImageList = this.silrsmallImages;
            this.fmsbShowOptions.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.fmsbShowOptions.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.fmsbShowOptions.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.fmsbShowOptions.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnShowOptionsOLExplorer_OnClick);
            //
            // requestPublicKeys
            //
            resources.ApplyResources(this.requestPublicKeys, ResourceStrings.BT());
            this.requestPublicKeys.Id = ResourceStrings.Bt();
            this.requestPublicKeys.Image = 4;
            this.requestPublicKeys.ImageList = this.silrsmallImages;
            this.requestPublicKeys.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.requestPublicKeys.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.requestPublicKeys.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.requestPublicKeys.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.requestPublicKeys_OnClick);
            //
            // outlookAppEvents1
            //
            this.outlookAppEvents1.Quit += new System.EventHandler(this.outlookAppEvents_Quit);
            this.outlookAppEvents1.NewInspector += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.AddinModule_OnNewInspector);
            this.outlookAppEvents1.InspectorActivate += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.activeWindow_InspectorActivate);
            this.outlookAppEvents1.InspectorClose += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.activeWindow_InspectorClose);
            this.outlookAppEvents1.ExplorerClose += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.explorer_Close);
            this.outlookAppEvents1.ExplorerSelectionChange += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.explorer_SelectionChange);
            this.outlookAppEvents1.NewMailEx += new AddinExpress.MSO.ADXOlNewMailEx_EventHandler(this.OnInboxNewItem);
            this.outlookAppEvents1.AttachmentContextMenuDisplay += new AddinExpress.MSO.ADXOlContextMenu_EventHandler(this.AddinModule_OnContextMenuDisplay);
            this.outlookAppEvents1.ItemContextMenuDisplay += new AddinExpress.MSO.ADXOlContextMenu_EventHandler(this.outlookAppEvents_ItemContextMenuDisplay);
            this.outlookAppEvents1.ExplorerInlineResponse += new AddinExpress.MSO.ADXOlExplorerInlineResponse_EventHandler(this.outlookAppEvents_ExplorerInlineResponse);
            this.outlookAppEvents1.ExplorerInlineResponseCloseEx += new AddinExpress.MSO.ADXOlExplorerInlineResponseCloseEx_EventHandler(this.outlookAppEvents_ExplorerInlineResponseCloseEx);
            //
            // adxRibbonTab3
            //
            resources.ApplyResources(this.adxRibbonTab3, ResourceStrings.BU());
            this.adxRibbonTab3.Controls.Add(this.adxRibbonGroup3);
            this.adxRibbonTab3.Id = ResourceStrings.Bu();
            this.adxRibbonTab3.IdMso = ResourceStrings.BV();
            this.adxRibbonTab3.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            //
            // adxRibbonGroup3
            //
            resources.ApplyResources(this.adxRibbonGroup3, ResourceStrings.Bv());
            this.adxRibbonGroup3.Controls.Add(this.fmsbDecryptMessage);
            this.adxRibbonGroup3.Controls.Add(this.fmsbAttachPubKeys);
            this.adxRibbonGroup3.Controls.Add(this.fmsbSignMessageProp);
            this.adxRibbonGroup3.Controls.Add(this.fmsbShowInlineResponses);
            this.adxRibbonGroup3.Id = ResourceStrings.BW();
            this.adxRibbonGroup3.ImageList = this.silrsmallImages;
            this.adxRibbonGroup3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup3.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            //
            // fmsbDecryptMessage
            //
            resources.ApplyResources(this.fmsbDecryptMessage, ResourceStrings.Bw());
            this.fmsbDecryptMessage.Id = ResourceStrings.BX();
            this.fmsbDecryptMessage.Image = 0;
            this.fmsbDecryptMessage.ImageList = this.silrsmallImages;
            this.fmsbDecryptMessage.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.fmsbDecryptMessage.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.fmsbDecryptMessage.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.fmsbDecryptMessage.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnOpenKeyManagement_OnClick);
            //
            // fmsbAttachPubKeys
            //
            resources.ApplyResources(this.fmsbAttachPubKeys, ResourceStrings.Bx());
            this.fmsbAttachPubKeys.Id = ResourceStrings.BY();
            this.fmsbAttachPubKeys.Image = 3;
            this.fmsbAttachPubKeys.ImageList = this.silrsmallImages;
            this.fmsbAttachPubKeys.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.fmsbAttachPubKeys.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.fmsbAttachPubKeys.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.fmsbAttachPubKeys.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnShowOptionsOLExplorer_OnClick);
            //
            // fmsbSignMessageProp
            //
            resources.ApplyResources(this.fmsbSignMessageProp, ResourceStrings.By());
            this.fmsbSignMessageProp.Id = ResourceStrings.BZ();
            this.fmsbSignMessageProp.Image = 4;
            this.fmsbSignMessageProp.ImageList = this.silrsmallImages;
            this.fmsbSignMessageProp.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.fmsbSignMessageProp.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.fmsbSignMessageProp.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.fmsbSignMessageProp.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnShowOptionsOLInspector_OnClick);
            //
            // fmsbShowInlineResponses
            //
            resources.ApplyResources(this.fmsbShowInlineResponses, ResourceStrings.Bz());
            this.fmsbShowInlineResponses.Id = ResourceStrings.bA();
            this.fmsbShowInlineResponses.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.fmsbShowInlineResponses.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.fmsbShowInlineResponses.ToggleButton = true;
            this.fmsbShowInlineResponses.Visible = false;
            //
            // backgroundWorkerUpdater
            //
            this.backgroundWorkerUpdater.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerUpdater_DoWork);
            //
            // decVerAttachment
            //
            resources.ApplyResources(this.decVerAttachment, ResourceStrings.ba());
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decVerAttachment)).ControlTag = ResourceStrings.bB();
            this.decVerAttachment.Image = 3;
            this.decVerAttachment.ImageList = this.attachmentMenuBitmaps16;
            this.decVerAttachment.ImageTransparentColor = System.Drawing.Color.White;
            this.decVerAttachment.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaptionBelow;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decVerAttachment)).Temporary = true;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decVerAttachment)).UpdateCounter = 19;
            this.decVerAttachment.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.decVerAttachment_Click);
            //
            // attachmentMenuBitmaps16
            //
            this.attachmentMenuBitmaps16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject(ResourceStrings.bb())));
            this.attachmentMenuBitmaps16.TransparentColor = System.Drawing.Color.Transparent;
            this.attachmentMenuBitmaps16.Images.SetKeyName(0, ResourceStrings.bC());
            this.attachmentMenuBitmaps16.Images.SetKeyName(1, ResourceStrings.bc());
            this.attachmentMenuBitmaps16.Images.SetKeyName(2, ResourceStrings.bD());
            this.attachmentMenuBitmaps16.Images.SetKeyName(3, ResourceStrings.bd());
            this.attachmentMenuBitmaps16.Images.SetKeyName(4, ResourceStrings.bE());
            this.attachmentMenuBitmaps16.Images.SetKeyName(5, ResourceStrings.be());
            this.attachmentMenuBitmaps16.Images.SetKeyName(6, ResourceStrings.bF());
            //
            // contextMenuItemDecAndVer
            //
            resources.ApplyResources(this.contextMenuItemDecAndVer, ResourceStrings.bf());
            ((AddinExpress.MSO.ADXCommandBarControl)(this.contextMenuItemDecAndVer)).ControlTag = ResourceStrings.bG();
            this.contextMenuItemDecAndVer.Image = 4;
            this.contextMenuItemDecAndVer.ImageList = this.attachmentMenuBitmaps16;
            this.contextMenuItemDecAndVer.ImageTransparentColor = System.Drawing.Color.White;
            this.contextMenuItemDecAndVer.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaptionBelow;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.contextMenuItemDecAndVer)).Temporary = true;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.contextMenuItemDecAndVer)).UpdateCounter = 12;
            this.contextMenuItemDecAndVer.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.contextMenuItemDecAndVer_Click);
            //
            // attachPubKeys
            //
            resources.ApplyResources(this.attachPubKeys, ResourceStrings.bg());
            ((AddinExpress.MSO.ADXCommandBarControl)(this.attachPubKeys)).ControlTag = ResourceStrings.bH();
            this.attachPubKeys.Image = 2;
            this.attachPubKeys.ImageList = this.attachmentMenuBitmaps16;
            this.attachPubKeys.ImageTransparentColor = System.Drawing.Color.White;
            this.attachPubKeys.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaptionBelow;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.attachPubKeys)).Temporary = true;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.attachPubKeys)).UpdateCounter = 12;
            this.attachPubKeys.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.attachPubKeys_Click);
            //
            // itemMenuToolBar
            //
            resources.ApplyResources(this.itemMenuToolBar, ResourceStrings.bh());
            this.itemMenuToolBar.CommandBarTag = ResourceStrings.bI();
            this.itemMenuToolBar.Controls.Add(this.decryptAndVerifyToInspectorObj);
            this.itemMenuToolBar.Controls.Add(this.attachPubKeysToInspectorObj);
            this.itemMenuToolBar.Controls.Add(this.decVerAttachmentToInspectorObj);
            this.itemMenuToolBar.Controls.Add(this.attachPubKeysToExplorerObj);
            this.itemMenuToolBar.Controls.Add(this.decryptAndVerifyToExplorerObj);
            this.itemMenuToolBar.Temporary = true;
            this.itemMenuToolBar.UpdateCounter = 5;
            //
            // decryptAndVerifyToInspectorObj
            //
            resources.ApplyResources(this.decryptAndVerifyToInspectorObj, ResourceStrings.bi());
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decryptAndVerifyToInspectorObj)).ControlTag = ResourceStrings.bJ();
            this.decryptAndVerifyToInspectorObj.Image = 5;
            this.decryptAndVerifyToInspectorObj.ImageList = this.attachmentMenuBitmaps16;
            this.decryptAndVerifyToInspectorObj.ImageTransparentColor = System.Drawing.Color.White;
            this.decryptAndVerifyToInspectorObj.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaptionBelow;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decryptAndVerifyToInspectorObj)).Temporary = true;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decryptAndVerifyToInspectorObj)).UpdateCounter = 11;
            this.decryptAndVerifyToInspectorObj.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.commandBarEncrypt_Click);
            //
            // attachPubKeysToInspectorObj
            //
            resources.ApplyResources(this.attachPubKeysToInspectorObj, ResourceStrings.bj());
            ((AddinExpress.MSO.ADXCommandBarControl)(this.attachPubKeysToInspectorObj)).ControlTag = ResourceStrings.bK();
            this.attachPubKeysToInspectorObj.Image = 1;
            this.attachPubKeysToInspectorObj.ImageList = this.attachmentMenuBitmaps16;
            this.attachPubKeysToInspectorObj.ImageTransparentColor = System.Drawing.Color.White;
            this.attachPubKeysToInspectorObj.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaptionBelow;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.attachPubKeysToInspectorObj)).Temporary = true;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.attachPubKeysToInspectorObj)).UpdateCounter = 10;
            this.attachPubKeysToInspectorObj.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.commandBarSign_Click);
            //
            // decVerAttachmentToInspectorObj
            //
            resources.ApplyResources(this.decVerAttachmentToInspectorObj, ResourceStrings.bk());
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decVerAttachmentToInspectorObj)).ControlTag = ResourceStrings.bL();
            this.decVerAttachmentToInspectorObj.Image = 3;
            this.decVerAttachmentToInspectorObj.ImageList = this.attachmentMenuBitmaps16;
            this.decVerAttachmentToInspectorObj.ImageTransparentColor = System.Drawing.Color.White;
            this.decVerAttachmentToInspectorObj.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaptionBelow;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decVerAttachmentToInspectorObj)).Temporary = true;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decVerAttachmentToInspectorObj)).UpdateCounter = 13;
            this.decVerAttachmentToInspectorObj.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.commandBarKeyManagement_Click);
            //
            // attachPubKeysToExplorerObj
            //
            resources.ApplyResources(this.attachPubKeysToExplorerObj, ResourceStrings.bl());
            ((AddinExpress.MSO.ADXCommandBarControl)(this.attachPubKeysToExplorerObj)).ControlTag = ResourceStrings.bM();
            this.attachPubKeysToExplorerObj.Image = 4;
            this.attachPubKeysToExplorerObj.ImageList = this.attachmentMenuBitmaps16;
            this.attachPubKeysToExplorerObj.ImageTransparentColor = System.Drawing.Color.White;
            this.attachPubKeysToExplorerObj.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaptionBelow;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.attachPubKeysToExplorerObj)).Temporary = true;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.attachPubKeysToExplorerObj)).UpdateCounter = 11;
            this.attachPubKeysToExplorerObj.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.commandBarOptions_Click);
            //
            // decryptAndVerifyToExplorerObj
            //
            resources.ApplyResources(this.decryptAndVerifyToExplorerObj, ResourceStrings.bm());
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decryptAndVerifyToExplorerObj)).ControlTag = ResourceStrings.bN();
            this.decryptAndVerifyToExplorerObj.Image = 2;
            this.decryptAndVerifyToExplorerObj.ImageList = this.attachmentMenuBitmaps16;
            this.decryptAndVerifyToExplorerObj.ImageTransparentColor = System.Drawing.Color.White;
            this.decryptAndVerifyToExplorerObj.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaptionBelow;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decryptAndVerifyToExplorerObj)).Temporary = true;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.decryptAndVerifyToExplorerObj)).UpdateCounter = 13;
            this.decryptAndVerifyToExplorerObj.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.commandBarKeyServerOptions_Click);
            //
            // builtInControl2
            //
            this.builtInControl2.CommandBar = null;
            this.builtInControl2.ControlTag = ResourceStrings.bn();
            this.builtInControl2.Id = 354;
            this.builtInControl2.ActionEx += new AddinExpress.MSO.ADXActionEx_EventHandler(this.builtInControl_ActionEx);
            //
            // builtInControl3
            //
            this.builtInControl3.CommandBar = null;
            this.builtInControl3.ControlTag = ResourceStrings.bO();
            this.builtInControl3.Id = 355;
            this.builtInControl3.ActionEx += new AddinExpress.MSO.ADXActionEx_EventHandler(this.builtInControl_ActionEx);
            //
            // addMessageDecAndVerClick
            //
            this.addMessageDecAndVerClick.Id = ResourceStrings.bo();
            this.addMessageDecAndVerClick.IdMso = ResourceStrings.bP();
            this.addMessageDecAndVerClick.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer | AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.addMessageDecAndVerClick.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.ribbonCommand_OnAction);
            //
            // addMessageDecAndVerWithEncryptionPropertyChanged
            //
            this.addMessageDecAndVerWithEncryptionPropertyChanged.Id = ResourceStrings.bp();
            this.addMessageDecAndVerWithEncryptionPropertyChanged.IdMso = ResourceStrings.bQ();
            this.addMessageDecAndVerWithEncryptionPropertyChanged.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer | AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.addMessageDecAndVerWithEncryptionPropertyChanged.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.ribbonCommand_OnAction);
            //
            // xcontextMenuMessage
            //
            this.xcontextMenuMessage.ContextMenuNames.AddRange(new string[] { ResourceStrings.bq(), ResourceStrings.bR(), ResourceStrings.br(), ResourceStrings.bS() });
            this.xcontextMenuMessage.Controls.Add(this.adxRibbonMenuSeparator2);
            this.xcontextMenuMessage.Controls.Add(this.xImmedDecMsgFromMail);
            this.xcontextMenuMessage.Controls.Add(this.XmenuAttachments);
            this.xcontextMenuMessage.Controls.Add(this.ContextMenuRibbon);
            this.xcontextMenuMessage.Ribbons = (AddinExpress.MSO.ADXRibbons)151160967L;
            //
            // adxRibbonMenuSeparator2
            //
            resources.ApplyResources(this.adxRibbonMenuSeparator2, ResourceStrings.bs());
            this.adxRibbonMenuSeparator2.Id = ResourceStrings.bT();
            this.adxRibbonMenuSeparator2.Ribbons = (AddinExpress.MSO.ADXRibbons)151160967L;
            //
            // xImmedDecMsgFromMail
            //
            resources.ApplyResources(this.xImmedDecMsgFromMail, ResourceStrings.bt());
            this.xImmedDecMsgFromMail.Id = ResourceStrings.bU();
            this.xImmedDecMsgFromMail.Image = 0;
            this.xImmedDecMsgFromMail.ImageList = this.silrsmallImages;
            this.xImmedDecMsgFromMail.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.xImmedDecMsgFromMail.Ribbons = (AddinExpress.MSO.ADXRibbons)151160967L;
            this.xImmedDecMsgFromMail.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnDecVerAttachmentAndSaveInTagFolder_OnClick);
            //
            // XmenuAttachments
            //
            resources.ApplyResources(this.XmenuAttachments, ResourceStrings.bu());
            this.XmenuAttachments.Id = ResourceStrings.bV();
            this.XmenuAttachments.Ribbons = (AddinExpress.MSO.ADXRibbons)151160967L;
            //
            // ContextMenuRibbon
            //
            resources.ApplyResources(this.ContextMenuRibbon, ResourceStrings.bv());
            this.ContextMenuRibbon.Controls.Add(this.decVerAttButton);
            this.ContextMenuRibbon.Controls.Add(this.decVerAttToDir);
            this.ContextMenuRibbon.Id = ResourceStrings.bW();
            this.ContextMenuRibbon.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ContextMenuRibbon.Ribbons = (AddinExpress.MSO.ADXRibbons)151160967L;
            //
            // decVerAttButton
            //
            resources.ApplyResources(this.decVerAttButton, ResourceStrings.bw());
            this.decVerAttButton.Id = ResourceStrings.bX();
            this.decVerAttButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.decVerAttButton.Ribbons = (AddinExpress.MSO.ADXRibbons)151160967L;
            this.decVerAttButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnDecryptAndVerify_OnClick);
            //
            // decVerAttToDir
            //
            resources.ApplyResources(this.decVerAttToDir, ResourceStrings.bx());
            this.decVerAttToDir.Id = ResourceStrings.bY();
            this.decVerAttToDir.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.decVerAttToDir.Ribbons = (AddinExpress.MSO.ADXRibbons)151160967L;
            this.decVerAttToDir.Tag = 1;
            this.decVerAttToDir.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnDecryptAndVerify_OnClick);
            //
            // xcontextMenuAttachment
            //
            resources.ApplyResources(this.xcontextMenuAttachment, ResourceStrings.by());
            this.xcontextMenuAttachment.CommandBarTag = ResourceStrings.bZ();
            this.xcontextMenuAttachment.Controls.Add(this.addAttachmentMenuMsgDecAndVerClick);
            this.xcontextMenuAttachment.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.xcontextMenuAttachment.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.xcontextMenuAttachment.Temporary = true;
            this.xcontextMenuAttachment.UpdateCounter = 4;
            //
            // addAttachmentMenuMsgDecAndVerClick
            //
            this.addAttachmentMenuMsgDecAndVerClick.BeginGroup = true;
            resources.ApplyResources(this.addAttachmentMenuMsgDecAndVerClick, ResourceStrings.bz());
            ((AddinExpress.MSO.ADXCommandBarControl)(this.addAttachmentMenuMsgDecAndVerClick)).ControlTag = ResourceStrings.CA();
            this.addAttachmentMenuMsgDecAndVerClick.Image = 3;
            this.addAttachmentMenuMsgDecAndVerClick.ImageList = this.attachmentMenuBitmaps16;
            this.addAttachmentMenuMsgDecAndVerClick.ImageTransparentColor = System.Drawing.Color.White;
            this.addAttachmentMenuMsgDecAndVerClick.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.addAttachmentMenuMsgDecAndVerClick)).Temporary = true;
            ((AddinExpress.MSO.ADXCommandBarControl)(this.addAttachmentMenuMsgDecAndVerClick)).UpdateCounter = 10;
            this.addAttachmentMenuMsgDecAndVerClick.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnDecVerAttachment_OnClick);
            //
            // dbgWindow
            //
            resources.ApplyResources(this.dbgWindow, ResourceStrings.Ca());
            this.dbgWindow.Id = ResourceStrings.CB();
            this.dbgWindow.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.dbgWindow.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            //
            // adxRibbonTab2
            //
            resources.ApplyResources(this.adxRibbonTab2, ResourceStrings.Cb());
            this.adxRibbonTab2.Context = ResourceStrings.CC();
            this.adxRibbonTab2.Controls.Add(this.adxRibbonGroup4);
            this.adxRibbonTab2.Id = ResourceStrings.Cc();
            this.adxRibbonTab2.IdMso = ResourceStrings.CD();
            this.adxRibbonTab2.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            //
            // adxRibbonGroup4
            //
            resources.ApplyResources(this.adxRibbonGroup4, ResourceStrings.Cd());
            this.adxRibbonGroup4.Controls.Add(this.adxRibbonButton2);
            this.adxRibbonGroup4.Controls.Add(this.fmsbSignMessageProp2);
            this.adxRibbonGroup4.Id = ResourceStrings.CE();
            this.adxRibbonGroup4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup4.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            //
            // adxRibbonButton2
            //
            resources.ApplyResources(this.adxRibbonButton2, ResourceStrings.Ce());
            this.adxRibbonButton2.Id = ResourceStrings.CF();
            this.adxRibbonButton2.Image = 1;
            this.adxRibbonButton2.ImageList = this.silrsmallImages;
            this.adxRibbonButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton2.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRibbonButton2.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRibbonButton2.ToggleButton = true;
            this.adxRibbonButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnEncryptMessageProp_OnClick);
            this.adxRibbonButton2.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.btnEncryptMessageProp_PropertyChanging);
            //
            // fmsbSignMessageProp2
            //
            resources.ApplyResources(this.fmsbSignMessageProp2, ResourceStrings.Cf());
            this.fmsbSignMessageProp2.Id = ResourceStrings.CG();
            this.fmsbSignMessageProp2.Image = 2;
            this.fmsbSignMessageProp2.ImageList = this.silrsmallImages;
            this.fmsbSignMessageProp2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.fmsbSignMessageProp2.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.fmsbSignMessageProp2.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.fmsbSignMessageProp2.ToggleButton = true;
            this.fmsbSignMessageProp2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnSignMessageProp_OnClick);
            this.fmsbSignMessageProp2.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.btnSignMessageProp_PropertyChanging);
            //
            // EncryptPanelManager
            //
            this.EncryptPanelManager.Items.Add(this.EncryptMessageEditor);
            this.EncryptPanelManager.SetOwner(this);
            //
            // EncryptMessageEditor
            //
            this.EncryptMessageEditor.FormClassName = ResourceStrings.Cg();
            this.EncryptMessageEditor.InspectorItemTypes = AddinExpress.OL.ADXOlInspectorItemTypes.olMail;
            this.EncryptMessageEditor.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.TopSubpane;
            this.EncryptMessageEditor.InspectorMode = AddinExpress.OL.ADXOlInspectorMode.Read;
            //
            // connectTimer
            //
            this.connectTimer.Interval = 3000;
            this.connectTimer.Tick += new System.EventHandler(this.connectTimer_Tick);
            //
            // backgroundWorkerSetup
            //
            this.backgroundWorkerSetup.WorkerReportsProgress = true;
            this.backgroundWorkerSetup.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerSetup_DoWork);
            this.backgroundWorkerSetup.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerSetup_ProgressChanged);
            this.backgroundWorkerSetup.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerSetup_RunWorkerCompleted);
            //
            // AddinModule
            //
            resources.ApplyResources(this, ResourceStrings.CH());
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
            this.AddinBeginShutdown += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
            this.OnSendMessage += new AddinExpress.MSO.ADXSendMessage_EventHandler(this.AddinModule_OnSendMessage);
            this.OnRibbonBeforeLoad += new AddinExpress.MSO.ADXRibbonBeforeLoad_EventHandler(this.adxRibbonTab1_BeforeLoad);
        }

        /// <summary>
        /// Parameterless wrapper so OnChanged can post the refresh with BeginInvoke.
        /// </summary>
        private void RefreshKeys()
        {
            keyManagementForm.RefreshKeys();
        }

        /// <summary>
        /// Owner of the designer components; GetContainer creates it when still null and Dispose
        /// disposes it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private AddinExpress.MSO.ADXRibbonTab adxRibbonTab1;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup1;
        private AddinExpress.MSO.ADXRibbonButton decVerifyMessage;
        private AddinExpress.MSO.ADXRibbonButton fmsbOpenKeyMgmt;
        private AddinExpress.MSO.ADXOutlookAppEvents outlookAppEvents1;
        private AddinExpress.MSO.ADXRibbonButton decVerifyMsgDontEncrypt;
        private AddinExpress.MSO.ADXRibbonTab adxRibbonTab3;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup3;
        private AddinExpress.MSO.ADXRibbonButton fmsbDecryptMessage;
        private System.Windows.Forms.ImageList silrsmallImages;
        private System.ComponentModel.BackgroundWorker backgroundWorkerUpdater;
        private AddinExpress.MSO.ADXRibbonButton fmsbAttachPubKeys;
        private AddinExpress.MSO.ADXRibbonButton fmsbSignMessageProp;
        private AddinExpress.MSO.ADXRibbonButton fmsbShowOptions;
        private AddinExpress.MSO.ADXRibbonButton requestPublicKeys;
        private AddinExpress.MSO.ADXCommandBarButton decVerAttachment;
        private System.Windows.Forms.ImageList attachmentMenuBitmaps16;
        private AddinExpress.MSO.ADXCommandBarButton contextMenuItemDecAndVer;
        private AddinExpress.MSO.ADXCommandBarButton attachPubKeys;
        private AddinExpress.MSO.ADXOlInspectorCommandBar itemMenuToolBar;
        /// <summary>
        /// Its up or down state is the pressed flag read by commandBarEncrypt_Click.
        /// </summary>
        private AddinExpress.MSO.ADXCommandBarButton decryptAndVerifyToInspectorObj;
        /// <summary>
        /// Its up or down state is the pressed flag read by commandBarSign_Click.
        /// </summary>
        private AddinExpress.MSO.ADXCommandBarButton attachPubKeysToInspectorObj;
        private AddinExpress.MSO.ADXCommandBarButton decVerAttachmentToInspectorObj;
        private AddinExpress.MSO.ADXCommandBarButton attachPubKeysToExplorerObj;
        private AddinExpress.MSO.ADXCommandBarButton decryptAndVerifyToExplorerObj;
        private AddinExpress.MSO.ADXBuiltInControl builtInControl2;
        private AddinExpress.MSO.ADXBuiltInControl builtInControl3;
        private AddinExpress.MSO.ADXRibbonCommand addMessageDecAndVerClick;
        private AddinExpress.MSO.ADXRibbonCommand addMessageDecAndVerWithEncryptionPropertyChanged;
        private AddinExpress.MSO.ADXRibbonContextMenu xcontextMenuMessage;
        private AddinExpress.MSO.ADXRibbonButton xImmedDecMsgFromMail;
        private AddinExpress.MSO.ADXContextMenu xcontextMenuAttachment;
        private AddinExpress.MSO.ADXCommandBarButton addAttachmentMenuMsgDecAndVerClick;
        private AddinExpress.MSO.ADXRibbonMenuSeparator adxRibbonMenuSeparator2;
        private AddinExpress.MSO.ADXRibbonButton dbgWindow;
        private AddinExpress.MSO.ADXRibbonTab adxRibbonTab2;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup4;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton2;
        private AddinExpress.MSO.ADXRibbonButton fmsbSignMessageProp2;
        private AddinExpress.OL.ADXOlFormsManager EncryptPanelManager;
        /// <summary>
        /// ScheduleInspectorStatus and T_Tick ask it for the status form attached to an inspector.
        /// </summary>
        private AddinExpress.OL.ADXOlFormsCollectionItem EncryptMessageEditor;
        /// <summary>
        /// One-shot 3000 ms timer enabled at the end of AddinStartupComplete and disabled by its
        /// own tick.
        /// </summary>
        private System.Windows.Forms.Timer connectTimer;
        private System.ComponentModel.BackgroundWorker backgroundWorkerSetup;
        /// <summary>
        /// Created hidden; its Pressed state decides whether explorer_SelectionChange does
        /// anything.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonButton fmsbShowInlineResponses;
        private AddinExpress.MSO.ADXRibbonMenuSeparator XmenuAttachments;
        private AddinExpress.MSO.ADXRibbonMenu ContextMenuRibbon;
        private AddinExpress.MSO.ADXRibbonButton decVerAttButton;
        private AddinExpress.MSO.ADXRibbonButton decVerAttToDir;
        /// <summary>
        /// Reused by SaveFileSafely, which sets FileName before each showing.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        /// <summary>
        /// Dynamic menu whose buttons XmenuCommandsDynamicMenu_OnCreate rebuilds each time it
        /// opens.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonMenu xmenuDynamicMenu;
        private AddinExpress.MSO.ADXRibbonButton emptyControl;
    }
}
