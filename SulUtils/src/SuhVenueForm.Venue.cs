/*
 * Loads the server's venue settings into the form's tabs and writes them back on OK. The
 * constructor builds the controls, wires the OK and Cancel callbacks, loads the venue once into
 * mActiveVenue and fills every control from it in loadVenue. OK_Clicked reads the controls back
 * into that same object, saves it through the server and replaces the cached interface settings.
 * Replication rows carry one bit flag per data kind, and the ColumnChanging handler clears a row's
 * ticks before a new tick is set. The currency lists are kept in fields so a selection can be
 * mapped back to its stored value on save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using SdlBase;
using SdlBase.LordaliaWCF;

namespace SulUtils
{
    public partial class SuhVenueForm
    {
        /// <summary>Opens the settings of the server's venue.</summary>
        public SuhVenueForm()
        {
            InitializeComponent();
            // OK saves and then closes the form. SulOkCancel invokes whatever is added to mOKFunc
            // when its OK button is clicked.
            OkCancel.mOKFunc += () => OK_Clicked(true);
            OkCancel.mCancelFunc += Close;
            // Escape then presses the Cancel button, which closes without saving.
            CancelButton = OkCancel.CancelButton;
            // Must come before loadVenue, which reads mActiveVenue throughout.
            mActiveVenue = SdlDB.DBServer.LoadVenue();
            loadVenue();
        }

        private void loadVenue()
        {
            for (int i = 0; i < mReplicationNames.Length; i++)
            {
                // Row i carries bit 1 << i: Reservations 1, Guests 2, Accounts 4, Stock 8, Point
                // of sale 16. Each server's tick is that bit of its ReplicateOptions mask; for
                // example, Master with mask 5 ticks Reservations and Accounts.
                int lFlag = 1 << i;
                // Values follow the table's column order: Flag, Option, then one bool each for
                // Master, Slave1 and Slave2.
                fillReplicationGrid(new object[] { lFlag, mReplicationNames[i], (mActiveVenue.ReplicateOptionsMaster & lFlag) != 0,
                    (mActiveVenue.ReplicateOptionsSlave1 & lFlag) != 0, (mActiveVenue.ReplicateOptionsSlave2 & lFlag) != 0 });
            }
            loadReportServersTable();

            //a format fills its template list
            for (int i = 0; i < mFormatCombos.Length; i++)
            {
                // Stored formats count from 1 while the list counts from 0, so a stored 2 selects
                // "Word".
                mFormatCombos[i].SelectedIndex = mActiveVenue.DocumentFormats[i] - 1;
                // A stored template index beyond the items now in the list is not applied, and the
                // list then keeps no selection.
                if (mActiveVenue.DocumentTemplates[i] < mTemplateCombos[i].Items.Count)
                    mTemplateCombos[i].SelectedIndex = mActiveVenue.DocumentTemplates[i];
            }
            ConvertCustDocPDF.Checked = mActiveVenue.ConvertCustDocPDF;
            textBoxLevyHeading.Text = mActiveVenue.LevyHeading;

            SdlInterfaces lESD = mActiveVenue.Interfaces;
            // The stored device ID is the list index: 0 is None and 4 is DSICS printer spool.
            FiscalComboBox.SelectedIndex = lESD.ESDDeviceID;
            textBoxESDPosSerialNumber.Text = lESD.ESDPosSerialNumber;
            textBoxESDPosVendor.Text = lESD.ESDPosVendor;
            textBoxESDIP.Text = lESD.ESDIP;
            textBoxESDPort.Text = lESD.ESDPort.ToString();
            getPortNames(comboBoxESDDevice, lESD.ESDSerialPort);
            ESDStartDatePicker.Value = lESD.ESDStartDate;
            mESDCurrencies = SdlDB.DBServer.GetESDCurrencies();
            // The list shows each currency's Key but matches on its Value. mESDCurrencies is kept
            // so OK_Clicked can map the selection back to its Value.
            fillList(comboBoxESDCurrency, mESDCurrencies, C => C.Key, C => C.Value == lESD.ESDCurrency);
            mZapperCurrencies = SdlDB.DBServer.GetZapperCurrencies();
            fillList(comboBoxZapperCurrency, mZapperCurrencies, C => C.Text, C => C.Text == lESD.ZapperCurrency);
            // Users are shown as UserStruct items, so OK_Clicked can cast the selected item back
            // and read its mID.
            fillList(comboBoxBDCReviewuser, SdlDB.DBServer.LoadAllUsers(), U => new UserStruct { mID = U.UserID, mName = U.Name }, U => U.UserID == lESD.BDCReviewUserID);

            POSRemoteResIPAddrTextBox.Text = mActiveVenue.POSRemoteResIPAddr;
            POSRemoteResIPPortTextBox.Text = mActiveVenue.POSRemoteResIPPort.ToString();
            NightsBridgeBBIDTxb.Text = mActiveVenue.NightsBridgeBBID;
            //posting casual sales sets the gratuity options
            POSRemoteResPostCasualSalesCbx.Checked = mActiveVenue.POSRemoteResPostCasualSales;
            manageRESGratuitiesCbx.Checked = mActiveVenue.ManageRESGratuities;
            managePOSGratuitiesCbx.Checked = mActiveVenue.ManagePOSGratuities;
        }

        /// <summary>Adds an item to the list for each of pItems, and selects the one that pSelected picks.</summary>
        private static void fillList<T>(ComboBox pList, List<T> pItems, Func<T, object> pShown, Func<T, bool> pSelected)
        {
            // Items are added in pItems order, so an item's index in the list is its position in
            // pItems.
            foreach (T lItem in pItems)
            {
                pList.Items.Add(pShown(lItem));
                // With several matches the last one stays selected. With none the list keeps no
                // selection, which OK_Clicked checks before reading it.
                if (pSelected(lItem)) pList.SelectedIndex = pList.Items.Count - 1;
            }
        }

        /// <summary>Ticking a server in a row of the replication grid first clears the row: a row goes to one server.</summary>
        private void mReplicationDataTable_ColumnChanging(object sender, DataColumnChangeEventArgs e)
        {
            // A row that is not in the table gives -1 and is ignored.
            int lRow = mReplicationDataTable.Rows.IndexOf(e.Row);
            // Ordinals 2 and up are the server columns, after Flag and Option. Only a change to
            // true clears the row, so unticking never clears anything.
            if (lRow >= 0 && e.Column.Ordinal >= 2 && true.Equals(e.ProposedValue))
            {
                deselectAll(lRow);
                // Redraws the grid so the cleared ticks show at once.
                DataGridReplication.Invalidate();
            }
        }

        /// <summary>Writes the controls into the venue and saves it; closes the form when pClose is true.</summary>
        private void OK_Clicked(bool pClose = false)
        {
            // Runs the grid's leave handler first, as if focus had left the grid, before anything
            // is written to the venue.
            DataGridReplication_Leave(this, EventArgs.Empty);
            mActiveVenue.ReportServers = getReportServers();
            for (int i = 0; i < mFormatCombos.Length; i++)
            {
                // Reverses the load mapping: list index 1 (Word) is stored as 2, and no selection
                // (-1) is stored as 0.
                mActiveVenue.DocumentFormats[i] = mFormatCombos[i].SelectedIndex + 1;
                mActiveVenue.DocumentTemplates[i] = mTemplateCombos[i].SelectedIndex;
            }
            mActiveVenue.ConvertCustDocPDF = ConvertCustDocPDF.Checked;
            mActiveVenue.LevyHeading = textBoxLevyHeading.Text;

            SdlInterfaces lESD = mActiveVenue.Interfaces;
            lESD.ESDDeviceID = FiscalComboBox.SelectedIndex;
            lESD.ESDPosSerialNumber = textBoxESDPosSerialNumber.Text;
            lESD.ESDPosVendor = textBoxESDPosVendor.Text;
            lESD.ESDIP = textBoxESDIP.Text;
            // An empty or non-numeric port leaves TryParse's 0, and 0 is what is stored.
            int.TryParse(textBoxESDPort.Text, out int lESDPort);
            lESD.ESDPort = lESDPort;
            // Only an index above 0 stores a port name. Index 0, or no selection, stores an empty
            // string.
            lESD.ESDSerialPort = comboBoxESDDevice.SelectedIndex > 0 ? comboBoxESDDevice.SelectedItem.ToString() : "";
            // Only the date part of the picker's value is kept.
            lESD.ESDStartDate = ESDStartDatePicker.Value.Date;
            // With no selection the stored currency is left unchanged. The same holds for the two
            // lists below.
            if (comboBoxESDCurrency.SelectedItem != null)
                lESD.ESDCurrency = mESDCurrencies.Find(isSelectedESDCurrency).Value;
            if (comboBoxZapperCurrency.SelectedItem != null)
                lESD.ZapperCurrency = mZapperCurrencies.Find(isSelectedZapperCurrency).Text;
            if (comboBoxBDCReviewuser.SelectedItem != null)
                lESD.BDCReviewUserID = ((UserStruct)comboBoxBDCReviewuser.SelectedItem).mID;

            mActiveVenue.POSRemoteResIPAddr = POSRemoteResIPAddrTextBox.Text;
            int.TryParse(POSRemoteResIPPortTextBox.Text, out int lRemotePort);
            mActiveVenue.POSRemoteResIPPort = lRemotePort;
            mActiveVenue.NightsBridgeBBID = NightsBridgeBBIDTxb.Text;
            mActiveVenue.POSRemoteResPostCasualSales = POSRemoteResPostCasualSalesCbx.Checked;
            //while casual sales are posted the gratuity options are set by that choice
            if (manageGratuityBox.Enabled)
            {
                // While the box is disabled the venue keeps the gratuity values it was loaded
                // with.
                mActiveVenue.ManageRESGratuities = manageRESGratuitiesCbx.Checked;
                mActiveVenue.ManagePOSGratuities = managePOSGratuitiesCbx.Checked;
            }

            // The whole venue object goes back to the server, including fields this form never
            // shows, with the values they were loaded with.
            SdlDB.DBServer.SaveVenue(mActiveVenue);
            // Replaces the cached interface settings so later reads in this program see the values
            // just saved.
            SdlCache.Interfaces = mActiveVenue.Interfaces;

            // The constructor's OK callback passes true, so an OK click saves and then closes.
            if (pClose) Close();
        }
    }
}
