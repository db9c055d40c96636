using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using SdlBase.SemperWCF.Structs;

namespace SulUtils
{
    partial class SuhVenueForm
    {
        private static readonly string[] mReplicationNames = { "Reservations", "Guests", "Accounts", "Stock", "Point of sale" };
        private static readonly string[] mDocumentNames = { "Pro forma", "Invoice", "Deposit", "Quotation", "Waitlist" };

        private SdlVenueInfo mActiveVenue;
        private List<KeyValuePair<string, string>> mESDCurrencies;
        private List<ComboStruct> mZapperCurrencies;
        private DataTable mReplicationDataTable;

        private DataGrid DataGridReplication;
        private DataGridView DataGridViewReportServers;
        private TabPage TabInvoices;
        private ComboBox[] mFormatCombos = new ComboBox[5], mTemplateCombos = new ComboBox[5];
        private ComboBox comboBoxProformaFormat, comboBoxInvoiceFormat, comboBoxDepositFormat, comboBoxQuotationFormat, comboBoxWaitlistFormat;
        private ComboBox WordProformaTemplateComboBox, WordInvoiceTemplateComboBox, WordDepositTemplateComboBox, WordQuotationTemplateComboBox, WordWaitlistTemplateComboBox;
        private CheckBox ConvertCustDocPDF;
        private TextBox textBoxLevyHeading;
        private GroupBox groupBoxPDFSettings;
        private ComboBox comboBoxBDCReviewuser;
        private Button buttonCheckBDCReviews;
        private GroupBox ProtectedPosGroupBox;
        private Button ProtectedPosBtn;
        private ComboBox FiscalComboBox, comboBoxESDDevice;
        private TextBox textBoxESDPosSerialNumber, textBoxESDPosVendor, textBoxESDIP, textBoxESDPort;
        private Button buttonCheckESDStatus;
        private DateTimePicker ESDStartDatePicker;
        private CheckBox POSRemoteResPostCasualSalesCbx, manageRESGratuitiesCbx, managePOSGratuitiesCbx;
        private GroupBox manageGratuityBox;
        private TextBox NightsBridgeBBIDTxb, POSRemoteResIPAddrTextBox, POSRemoteResIPPortTextBox;
        private SulOkCancel OkCancel;
        private ComboBox comboBoxESDCurrency, comboBoxZapperCurrency;

        /// <summary>Adds pControl to pParent at (pX, pY), after a label when pCaption is given.</summary>
        private static T place<T>(Control pParent, T pControl, string pCaption, int pX, int pY, int pWidth = 150) where T : Control
        {
            if (pCaption != null)
            {
                pParent.Controls.Add(new Label { Text = pCaption, Location = new Point(pX, pY + 3), AutoSize = true });
                pX += 130;
            }
            pControl.Location = new Point(pX, pY);
            pControl.Width = pWidth;
            pParent.Controls.Add(pControl);
            return pControl;
        }

        private void InitializeComponent()
        {
            TabControl lTabs = new TabControl { Location = new Point(8, 8), Size = new Size(470, 330) };
            TabInvoices = new TabPage("Documents");
            TabPage lReplication = new TabPage("Replication"), lReports = new TabPage("Report Servers"), lESD = new TabPage("ESD"),
                lPOS = new TabPage("POS"), lReviews = new TabPage("Reviews");
            lTabs.TabPages.AddRange(new[] { TabInvoices, lReplication, lReports, lESD, lPOS, lReviews });

            //the format handlers enable every control of the tab: the template lists sit in a group, where their own setting stands
            GroupBox lTemplates = place(TabInvoices, new GroupBox { Text = "Template", Height = 150 }, null, 262, 0, 140);
            for (int i = 0; i < mDocumentNames.Length; i++)
            {
                mFormatCombos[i] = place(TabInvoices, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, mDocumentNames[i], 10, 12 + 28 * i, 120);
                mFormatCombos[i].Items.AddRange(new object[] { "Standard", "Word", "HTML", "PDF" });
                mTemplateCombos[i] = place(lTemplates, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, null, 8, 14 + 27 * i, 120);
            }
            comboBoxProformaFormat = mFormatCombos[0];
            comboBoxInvoiceFormat = mFormatCombos[1];
            comboBoxDepositFormat = mFormatCombos[2];
            comboBoxQuotationFormat = mFormatCombos[3];
            comboBoxWaitlistFormat = mFormatCombos[4];
            WordProformaTemplateComboBox = mTemplateCombos[0];
            WordInvoiceTemplateComboBox = mTemplateCombos[1];
            WordDepositTemplateComboBox = mTemplateCombos[2];
            WordQuotationTemplateComboBox = mTemplateCombos[3];
            WordWaitlistTemplateComboBox = mTemplateCombos[4];
            comboBoxProformaFormat.SelectedIndexChanged += comboBoxProformaFormat_SelectedIndexChanged;
            comboBoxInvoiceFormat.SelectedIndexChanged += comboBoxInvoiceFormat_SelectedIndexChanged;
            comboBoxDepositFormat.SelectedIndexChanged += comboBoxDepositFormat_SelectedIndexChanged;
            comboBoxQuotationFormat.SelectedIndexChanged += comboBoxQuotationFormat_SelectedIndexChanged;
            comboBoxWaitlistFormat.SelectedIndexChanged += comboBoxWaitlistFormat_SelectedIndexChanged;
            textBoxLevyHeading = place(TabInvoices, new TextBox(), "Levy heading", 10, 156, 260);
            groupBoxPDFSettings = place(TabInvoices, new GroupBox { Text = "PDF", Height = 50 }, null, 10, 186, 390);
            ConvertCustDocPDF = place(groupBoxPDFSettings, new CheckBox { Text = "Send customer documents as PDF" }, null, 10, 18, 300);

            mReplicationDataTable = new DataTable("Replication");
            mReplicationDataTable.Columns.Add("Flag", typeof(int));
            mReplicationDataTable.Columns.Add("Option", typeof(string));
            DataGridTableStyle lStyle = new DataGridTableStyle { MappingName = "Replication" };
            lStyle.GridColumnStyles.Add(new DataGridTextBoxColumn { MappingName = "Option", HeaderText = "Data", ReadOnly = true, Width = 150 });
            foreach (string lServer in new[] { "Master", "Slave1", "Slave2" })
            {
                mReplicationDataTable.Columns.Add(lServer, typeof(bool)).DefaultValue = false;
                lStyle.GridColumnStyles.Add(new DataGridBoolColumn { MappingName = lServer, HeaderText = lServer, AllowNull = false, Width = 70 });
            }
            mReplicationDataTable.DefaultView.AllowNew = mReplicationDataTable.DefaultView.AllowDelete = false;
            mReplicationDataTable.ColumnChanging += mReplicationDataTable_ColumnChanging;
            DataGridReplication = new DataGrid { Dock = DockStyle.Fill, CaptionVisible = false, DataSource = mReplicationDataTable.DefaultView };
            DataGridReplication.TableStyles.Add(lStyle);
            //Mono's check box columns start as if row 0 were being edited, unticked: end that edit, or row 0 shows unticked and the mouse leaving the grid saves it so
            DataGridReplication.HandleCreated += (pSender, pArgs) =>
            {
                foreach (DataGridColumnStyle lColumn in lStyle.GridColumnStyles) DataGridReplication.EndEdit(lColumn, 0, true);
            };
            DataGridReplication.MouseLeave += DataGridReplication_MouseLeave;
            DataGridReplication.Leave += DataGridReplication_Leave;
            lReplication.Controls.Add(DataGridReplication);

            DataGridViewReportServers = new DataGridView { Dock = DockStyle.Fill, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            DataGridViewReportServers.Columns.Add("ReportServer", "Report server");
            lReports.Controls.Add(DataGridViewReportServers);

            FiscalComboBox = place(lESD, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "Device", 10, 12, 200);
            FiscalComboBox.Items.AddRange(new object[] { "None", "Fiscal printer", "ESD on the network", "ESD on a serial port", "DSICS printer spool" });
            FiscalComboBox.SelectedIndexChanged += FiscalComboBox_SelectedIndexChanged;
            textBoxESDPosSerialNumber = place(lESD, new TextBox(), "POS serial number", 10, 40);
            textBoxESDPosVendor = place(lESD, new TextBox(), "POS vendor", 10, 68);
            textBoxESDIP = place(lESD, new TextBox(), "IP address", 10, 96);
            textBoxESDPort = place(lESD, new TextBox(), "Port", 10, 124, 60);
            comboBoxESDDevice = place(lESD, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "Serial port", 10, 152);
            ESDStartDatePicker = place(lESD, new DateTimePicker { Format = DateTimePickerFormat.Short }, "Start date", 10, 180, 120);
            ESDStartDatePicker.CloseUp += ESDStartDatePicker_CloseUp;
            //Mono's DateTimePicker raises no CloseUp: a date picked is checked as it changes
            ESDStartDatePicker.ValueChanged += ESDStartDatePicker_CloseUp;
            comboBoxESDCurrency = place(lESD, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "ESD currency", 10, 208);
            comboBoxZapperCurrency = place(lESD, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "Zapper currency", 10, 236);
            buttonCheckESDStatus = place(lESD, new Button { Text = "Check Status" }, null, 140, 266, 120);
            buttonCheckESDStatus.Click += buttonCheckESDStatus_Click;

            ProtectedPosBtn = place(lPOS, new Button { Text = "Edit Protected Values" }, null, 10, 10, 160);
            ProtectedPosBtn.Click += ProtectedPosBtn_Click;
            ProtectedPosGroupBox = place(lPOS, new GroupBox { Text = "Protected values", Enabled = false, Height = 230 }, null, 10, 42, 440);
            POSRemoteResIPAddrTextBox = place(ProtectedPosGroupBox, new TextBox(), "Remote res. IP address", 10, 20);
            POSRemoteResIPAddrTextBox.TextChanged += POSRemoteResIPAddrTextBox_TextChanged;
            POSRemoteResIPPortTextBox = place(ProtectedPosGroupBox, new TextBox(), "Remote res. port", 10, 48, 60);
            NightsBridgeBBIDTxb = place(ProtectedPosGroupBox, new TextBox(), "NightsBridge BBID", 10, 76);
            NightsBridgeBBIDTxb.TextChanged += NightsBridgeBBIDTxb_TextChanged;
            POSRemoteResPostCasualSalesCbx = place(ProtectedPosGroupBox, new CheckBox { Text = "Post casual sales to reservations" }, null, 10, 104, 300);
            POSRemoteResPostCasualSalesCbx.CheckedChanged += POSRemoteResPostCasualSalesCbx_CheckedChanged;
            manageGratuityBox = place(ProtectedPosGroupBox, new GroupBox { Text = "Manage gratuities", Height = 76 }, null, 10, 134, 300);
            manageRESGratuitiesCbx = place(manageGratuityBox, new CheckBox { Text = "In reservations" }, null, 10, 20);
            managePOSGratuitiesCbx = place(manageGratuityBox, new CheckBox { Text = "In the POS" }, null, 10, 46);

            comboBoxBDCReviewuser = place(lReviews, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "Review user", 10, 12, 200);
            buttonCheckBDCReviews = place(lReviews, new Button { Text = "Retrieve Booking.com Reviews" }, null, 10, 44, 220);
            buttonCheckBDCReviews.Click += buttonCheckBDCReviews_Click;

            OkCancel = new SulOkCancel { Location = new Point(308, 346) };
            Controls.Add(lTabs);
            Controls.Add(OkCancel);
            Text = "Venue Settings";
            ClientSize = new Size(486, 380);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
