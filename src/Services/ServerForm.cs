/*
 * Runs a dialog that starts and stops a WCF host for CmxService, either over TCP on port 8000 at a
 * chosen local address or over a local named pipe, and logs each outcome to a history list. The
 * host, the protocol flag, the chosen address and a saved copy of the history are static, so a
 * running server and its log outlive the form and reappear when it is opened again. The
 * constructor fills the address list, restores the saved choices and subscribes to the static
 * CmxService.OnCmxServiceEvent; closing the form unsubscribes and keeps the history only while a
 * host is still running. The static LoadSettings and SaveSettings read and write the protocol flag
 * and address as XML elements, independent of any form instance.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.ServiceModel;
using System.ComponentModel;
using System.Resources;
using System.ServiceModel.Description;
using App.Images;

namespace Ralralin.Services
{
    public class ServerForm : Form
    {
        /// <summary>
        /// Points at the open form while it is shown and is cleared on close, so it is null
        /// whenever no form is open.
        /// </summary>
        public static ServerForm AppServerForm;

        /// <summary>
        /// Shared by every form instance; non-null means the server is running, and
        /// EnableCommonControls keys all button states off that.
        /// </summary>
        private static System.ServiceModel.ServiceHost ServiceHost = null;
        /// <summary>
        /// History items kept across a close while the server keeps running, and re-added by the
        /// next form's LoadHostInformation.
        /// </summary>
        private static System.Windows.Forms.ListBox.ObjectCollection m_SaveCollection = null;

        private CmxService.CmxEventDelegate m_EventHandler = null;

        /// <summary>
        /// True while the constructor sets up the controls, so OnServerIPChanged ignores the index
        /// changes made there and does not overwrite the saved ServerIp.
        /// </summary>
        protected bool enterDialog = false;

        /// <summary>
        /// Mirrors rbnUseTCP.Checked and is saved to and loaded from settings under the element
        /// name UdpProtocol.
        /// </summary>
        private static bool UdpProtocol = false;
        private static string ServerIp = null;

        public ServerForm()
        {
            enterDialog = true;

            InitializeComponent();

            //*** Load Host Information ***
            Icon = ImageResources.GetIcon02();

            // Must follow InitializeComponent, because it fills and selects controls that the
            // designer code creates.
            LoadHostInformation();
        }

        // Load the hosts IP addresses
        private void LoadHostInformation()
        {
            try
            {
                //*** Start Dialog ***
                cmbAddresses.Items.Add("localhost");

                // Index 0 stays "localhost", so the host addresses start at index 1.
                System.Collections.Generic.List<System.Net.IPAddress> addresses = Utilities.GetLocalIPAddresses();
                if (addresses.Count > 0)
                {
                    foreach (System.Net.IPAddress address in addresses)
                    {
                        cmbAddresses.Items.Add(address.ToString());
                    }
                    //*** Prefer the first network address ***
                    cmbAddresses.SelectedIndex = 1;
                }
                else
                {
                    //*** Use localhost ***
                    cmbAddresses.SelectedIndex = 0;
                }

                AppServerForm = this;

                // CheckedChanged fires only when the value actually changes, so OnProtocolChanged
                // is also called directly to set the address controls in every case.
                rbnUseTCP.Checked = UdpProtocol;
                OnProtocolChanged(this, EventArgs.Empty);

                // A saved address is reselected only if it is still one of this machine's
                // addresses; with no saved value, the default selection becomes the saved one.
                if (ServerIp != null)
                {
                    int Index = cmbAddresses.Items.IndexOf(ServerIp);
                    if (Index >= 0) cmbAddresses.SelectedIndex = Index;
                }
                else ServerIp = cmbAddresses.SelectedItem.ToString();

                EnableCommonControls();

                // A history saved while no server was running is dropped, because m_SaveCollection
                // is null in that case.
                if (ServiceHost != null && m_SaveCollection != null)
                    cmbHistory.Items.AddRange(m_SaveCollection);

                // The delegate is kept in a field so OnClosing can remove exactly this handler
                // from the static event, and so OnCmxServiceEvent can reinvoke it.
                m_EventHandler = new CmxService.CmxEventDelegate(OnCmxServiceEvent);
                CmxService.OnCmxServiceEvent += m_EventHandler;

                enterDialog = false;
            }
            //*** Cancel Dialog, supress Exceptions ***
            catch { }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (m_EventHandler != null) CmxService.OnCmxServiceEvent -= m_EventHandler;

            // Holds onto the list's item collection itself rather than copying the strings, and
            // only while the server keeps running.
            m_SaveCollection = (ServiceHost != null) ? cmbHistory.Items : null;

            base.OnClosing(e);

            AppServerForm = null;
        }

        //*** Server START Event ***
        private void OnStartMagicStudioServer(object sender, EventArgs e)
        {
            try
            {
                StartMagicStudioServer(rbnUseTCP.Checked);
            }
            //*** Cancel Dialog, supress Exceptions ***
            catch { }
        }
        //*** Server STOP Event ***
        private void OnStopMagicStudioServer(object sender, EventArgs e)
        {
            try
            {
                StopMagicStudioServer();
            }
            //*** Cancel Dialog, supress Exceptions ***
            catch { }
        }

        private void EnableCommonControls()
        {
            bool IsReady = (ServiceHost != null);

            // The protocol choice and Start button are usable only while stopped, and Stop only
            // while running.
            rbnUseTCP.Enabled = rbnUseNamedPipes.Enabled = btnUDPStart.Enabled = !IsReady;
            btnUDPStop.Enabled = IsReady;
        }

        private void OnProtocolChanged(object sender, EventArgs e)
        {
            // Only TCP uses the chosen address; the named pipe always binds to localhost.
            label4.Enabled = cmbAddresses.Enabled = rbnUseTCP.Checked;

            //*** Record for Saving Settings ***
            UdpProtocol = rbnUseTCP.Checked;
        }

        private void OnServerIPChanged(object sender, EventArgs e)
        { 
            //*** Record for Saving Settings ***
            if (!enterDialog) ServerIp = cmbAddresses.SelectedItem.ToString();
        }


        //-------------------------------------------------------------------
        // *** Server Functions ***
        //-------------------------------------------------------------------
        private void StartMagicStudioServer(bool UseTCP)
        {
            try
            {
                //*** Create a Service ***
                if (UseTCP)
                {
                    Uri baseAddress = new Uri("net.tcp://" + cmbAddresses.Items[cmbAddresses.SelectedIndex] + ":8000/");

                    // Create the ServiceHost.
                    ServiceHost = new ServiceHost(typeof(CmxService), new Uri[] { baseAddress });

                    //*** TCP ***
                    NetTcpBinding tb = new NetTcpBinding(SecurityMode.None);
                    // Both limits are 1000000, which caps the size of an incoming message and of
                    // any array read from it.
                    tb.MaxReceivedMessageSize = 1000000;
                   tb.ReaderQuotas.MaxArrayLength = 1000000;

                    // An empty relative address puts the endpoint on the base address itself.
                    ServiceHost.AddServiceEndpoint(typeof(ICmxService), tb, "");
                }
                else
                {
                    Uri baseAddress = new Uri("net.pipe://localhost/cameramix");

                    //*** Create the ServiceHost ***
                    ServiceHost = new ServiceHost(typeof(CmxService), new Uri[] { baseAddress });

                    //*** Named Pipe ***
                    NetNamedPipeBinding tb = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                    tb.MaxReceivedMessageSize = 1000000;
                    tb.ReaderQuotas.MaxArrayLength = 1000000;
                    
                    // Add a service endpoint
                    ServiceHost.AddServiceEndpoint(typeof(ICmxService), tb, baseAddress);
                }
                //*** Metadata ***
                ServiceMetadataBehavior smb = new ServiceMetadataBehavior();
                // Behaviors have to be added before Open, because the host description cannot
                // change once the host is open.
                ServiceHost.Description.Behaviors.Add(smb);

                //*** Start the service ***
                ServiceHost.Open();

                if (UseTCP) cmbHistory.Items.Add("[TCP Mode] CameraMix Server Started...");
                else cmbHistory.Items.Add("[Named Pipes Mode] CameraMix Server Started...");


                //*** Update UI ***
                EnableCommonControls();
            }
            catch(Exception e)
            {
                // On failure the host is closed if it got open and aborted otherwise, then
                // released so later checks treat the server as stopped; the error text goes to the
                // history.
                if (ServiceHost != null)
                {
                    if (ServiceHost.State == CommunicationState.Opened) ServiceHost.Close();
                    else ServiceHost.Abort();
                    ServiceHost = null;
                }
                cmbHistory.Items.Add(e.Message);
            }
        }
        //-------------------------------------------------------------------
        private void StopMagicStudioServer()
        {
            // The Stop button is enabled only while ServiceHost is set; if it were null, the
            // resulting exception message would simply go to the history.
            try
            {
                //*** Stop the Service ***
                if (ServiceHost.State == CommunicationState.Opened) ServiceHost.Close();

                cmbHistory.Items.Add("[TCP Mode] CameraMix Server Stopped...");

                //*** Release ***
                ServiceHost = null;
            
                //*** Update UI ***
                EnableCommonControls();
            }
            catch(Exception e)
            {
                cmbHistory.Items.Add(e.Message);
            }
        }
        //-------------------------------------------------------------------
        private void OnCmxServiceEvent(object sender, CmxEventArgs e)
        {
            //*** Cross the Thread Boundary ***
            if (InvokeRequired)
            {
                // Re-posts the same call on the UI thread, where InvokeRequired is false, so the
                // item is added only by that second call.
                Invoke(m_EventHandler, new Object[] { sender, e });
                return;
            }
            
            cmbHistory.Items.Add(e.ToString());
        }

        //-------------------------------------------------------------------
        // *** SETTINGS FUNCTIONS ***
        //-------------------------------------------------------------------
        public static string XmlSettingsCategoryName
        {
            // Passed to the settings header when saving, naming the XML element that holds this
            // form's settings.
            get { return "MSS_ADV:ServerForm"; }
        }

        // Load the server settings
        public static void LoadSettings(XmlReader reader)
        {
            try
            {
                // Expects the reader to be on the category's start element and reads until its
                // matching end element.
                String Category = reader.Name;
                reader.Read();
                while (reader.NodeType != XmlNodeType.EndElement || reader.Name.Equals(Category) == false)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.Equals("UdpProtocol"))
                        {
                            reader.MoveToContent();
                            // ReadElementContentAs* moves the reader past the element, so these
                            // branches need no extra Read.
                            UdpProtocol = reader.ReadElementContentAsBoolean();
                        }
                        else if (reader.Name.Equals("ServerIP"))
                        {
                            reader.MoveToContent();
                            ServerIp = reader.ReadElementContentAsString();
                        }
                        else
                        {
                            // Unknown elements are handed to SkipElement so that settings this
                            // code does not know about are passed over.
                            XmlUtilities.SkipElement(reader);
                        }
                    }
                    else
                    {
                        // Whitespace, comments and any other non-element nodes are stepped over
                        // one at a time.
                        reader.Read();
                    }
                }
            }
             //*** Ignore Exceptions ***
            catch { }
        }

        // Save the server settings
        public static void SaveSettings(XmlWriter writer)
        {
            XmlUtilities.WriteCategorySettingsHeader(writer, XmlSettingsCategoryName);

            XmlUtilities.WriteElement(writer, "UdpProtocol", UdpProtocol);
            XmlUtilities.WriteElement(writer, "ServerIP", ServerIp);

            // Closes the innermost open element, ending the category block that the header call
            // began.
            writer.WriteEndElement();
        }


        //-------------------------------------------------------------------

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private System.Windows.Forms.RadioButton rbnUseTCP;
        private System.Windows.Forms.RadioButton rbnUseNamedPipes;
        private System.Windows.Forms.ListBox cmbHistory;
        private System.Windows.Forms.Button btnUDPStart;
        private System.Windows.Forms.Button btnUDPStop;
        private System.Windows.Forms.ToolTip ttStatus;
        private System.Windows.Forms.Label lblHosts;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cmbAddresses;

        #region Windows Form Designer generated code

        /// <summary>
        /// Named pipes start checked, and only rbnUseTCP reports CheckedChanged; since the two
        /// buttons form a pair, switching either one fires OnProtocolChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerForm));
            this.rbnUseTCP = new System.Windows.Forms.RadioButton();
            this.rbnUseNamedPipes = new System.Windows.Forms.RadioButton();
            this.cmbHistory = new System.Windows.Forms.ListBox();
            this.btnUDPStop = new System.Windows.Forms.Button();
            this.btnUDPStart = new System.Windows.Forms.Button();
            this.ttStatus = new System.Windows.Forms.ToolTip(this.components);
            this.lblHosts = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.cmbAddresses = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // rbnUseTCP
            // 
            resources.ApplyResources(this.rbnUseTCP, "rbnUseTCP");
            this.rbnUseTCP.Name = "rbnUseTCP";
            this.ttStatus.SetToolTip(this.rbnUseTCP, resources.GetString("rbnUseTCP.ToolTip"));
            this.rbnUseTCP.UseVisualStyleBackColor = true;
            this.rbnUseTCP.CheckedChanged += new System.EventHandler(this.OnProtocolChanged);
            // 
            // rbnUseNamedPipes
            // 
            resources.ApplyResources(this.rbnUseNamedPipes, "rbnUseNamedPipes");
            this.rbnUseNamedPipes.Checked = true;
            this.rbnUseNamedPipes.Name = "rbnUseNamedPipes";
            this.rbnUseNamedPipes.TabStop = true;
            this.ttStatus.SetToolTip(this.rbnUseNamedPipes, resources.GetString("rbnUseNamedPipes.ToolTip"));
            this.rbnUseNamedPipes.UseVisualStyleBackColor = true;
            // 
            // cmbHistory
            // 
            resources.ApplyResources(this.cmbHistory, "cmbHistory");
            this.cmbHistory.FormattingEnabled = true;
            this.cmbHistory.Name = "cmbHistory";
            // 
            // btnUDPStop
            // 
            resources.ApplyResources(this.btnUDPStop, "btnUDPStop");
            this.btnUDPStop.Name = "btnUDPStop";
            this.ttStatus.SetToolTip(this.btnUDPStop, resources.GetString("btnUDPStop.ToolTip"));
            this.btnUDPStop.UseVisualStyleBackColor = true;
            this.btnUDPStop.Click += new System.EventHandler(this.OnStopMagicStudioServer);
            // 
            // btnUDPStart
            // 
            resources.ApplyResources(this.btnUDPStart, "btnUDPStart");
            this.btnUDPStart.Name = "btnUDPStart";
            this.ttStatus.SetToolTip(this.btnUDPStart, resources.GetString("btnUDPStart.ToolTip"));
            this.btnUDPStart.UseVisualStyleBackColor = true;
            this.btnUDPStart.Click += new System.EventHandler(this.OnStartMagicStudioServer);
            // 
            // lblHosts
            // 
            resources.ApplyResources(this.lblHosts, "lblHosts");
            this.lblHosts.Name = "lblHosts";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // cmbAddresses
            // 
            resources.ApplyResources(this.cmbAddresses, "cmbAddresses");
            this.cmbAddresses.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAddresses.FormattingEnabled = true;
            this.cmbAddresses.Name = "cmbAddresses";
            this.cmbAddresses.SelectedIndexChanged += new System.EventHandler(this.OnServerIPChanged);
            // 
            // ServerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cmbAddresses);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblHosts);
            this.Controls.Add(this.rbnUseTCP);
            this.Controls.Add(this.rbnUseNamedPipes);
            this.Controls.Add(this.cmbHistory);
            this.Controls.Add(this.btnUDPStop);
            this.Controls.Add(this.btnUDPStart);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ServerForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        //-------------------------------------------------------------------
    }
    //-------------------------------------------------------------------
    public class CmxEventArgs : EventArgs
    {
        /// <summary>
        /// Returned by ToString, which is what the history list shows for each service event.
        /// </summary>
        private string m_Message;
        //-------------------------------------------------------------------
        public CmxEventArgs(string message)
        {
            m_Message = message;
        }
        //-------------------------------------------------------------------
        public override string ToString()
        {
            return m_Message;
        }
        //-------------------------------------------------------------------
    }
}
