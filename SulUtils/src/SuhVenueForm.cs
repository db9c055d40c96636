/*
 * A partial venue-settings form that turns grid and combo contents into values on mActiveVenue and
 * drives several device and integration controls. Replication rows sit in mReplicationDataTable,
 * and when the grid loses focus their checkbox columns are OR-ed into three bitmask options.
 * Report servers go from a comma-separated string into grid rows and back. Document-format combos
 * reload their template lists and enable the matching template combo. Other handlers fetch
 * Booking.com reviews, check ESD device status, unlock protected POS values behind a password, and
 * keep the NightsBridge ID and remote reservation address from both being filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using SdlBase;
using SdlBase.LordaliaWCF.Enums;
using SdlBase.SemperWCF.Structs;

namespace SulUtils
{
    public partial class SuhVenueForm : SdlBase.FormTemplate
    {
        #region Delegate
        public delegate void SuhCalndrRefreshFunc();

        /// <summary>
        /// Item type for the BDC review user combo. ToString returns mName so the combo shows the
        /// name, and buttonCheckBDCReviews casts SelectedItem back to this struct to read mID.
        /// </summary>
        private struct UserStruct
        {
            public int mID;
            public string mName;

            public override string ToString()
            {
                return mName;
            }
        }
        #endregion

        private enum imageType { logo, map, brochure, watermark};

        #region Replication

        /// <summary>
        /// Clears the master, slave 1 and slave 2 flags (columns 2 to 4) of one row.
        /// DataRow.ItemArray returns a copy, so the edited array must be assigned back or the row
        /// would not change.
        /// </summary>
        private void deselectAll(int pRow)
        {
            object[] lObjectArray = mReplicationDataTable.Rows[pRow].ItemArray;
            lObjectArray[2] = false;
            lObjectArray[3] = false;
            lObjectArray[4] = false;
            mReplicationDataTable.Rows[pRow].ItemArray = lObjectArray;
        }

        /// <summary>
        /// Row layout is value, trimmed name, master flag, slave 1 flag, slave 2 flag. Column 0
        /// must convert to an int, because DataGridReplication_Leave parses it as a bit value.
        /// </summary>
        private void fillReplicationGrid(object[] pReplicationInfo)
        {
            mReplicationDataTable.Rows.Add(new object[] { pReplicationInfo[0], pReplicationInfo[1].ToString().Trim(), pReplicationInfo[2], pReplicationInfo[3], pReplicationInfo[4] });           
        }

        /// <summary>
        /// EndEdit with shouldAbort false commits any pending cell edit in each column of the
        /// current row. Without it, a checkbox the user just clicked may not reach
        /// mReplicationDataTable before the Leave handler reads it.
        /// </summary>
        private void DataGridReplication_MouseLeave(object sender, EventArgs e)
        {
            foreach (DataGridColumnStyle column in DataGridReplication.TableStyles[0].GridColumnStyles)
            {
                DataGridReplication.EndEdit(column, DataGridReplication.CurrentRowIndex, false);
            }
        }

        /// <summary>
        /// Rebuilds all three replication masks from scratch, so clearing a checkbox removes its
        /// bit. Example: row value 1 with master checked and row value 4 with slave 1 checked give
        /// master 1, slave 1 4, slave 2 0.
        /// </summary>
        private void DataGridReplication_Leave(object sender, EventArgs e)
        {
            mActiveVenue.ReplicateOptionsMaster = 0;
            mActiveVenue.ReplicateOptionsSlave1 = 0;
            mActiveVenue.ReplicateOptionsSlave2 = 0;

            foreach (DataRow tempDataRow in mReplicationDataTable.Rows)
            {
                int tempReplicationValue = Convert.ToInt32(tempDataRow.ItemArray[0].ToString());
                // The else-if chain gives each row's value to at most one mask, checked in the
                // order master, slave 1, slave 2. A row with both master and slave 1 checked adds
                // its bit to master only.
                if ((bool)tempDataRow.ItemArray[2])
                {
                    mActiveVenue.ReplicateOptionsMaster = mActiveVenue.ReplicateOptionsMaster | tempReplicationValue;
                }
                else if ((bool)tempDataRow.ItemArray[3])
                {
                    mActiveVenue.ReplicateOptionsSlave1 = mActiveVenue.ReplicateOptionsSlave1 | tempReplicationValue;
                }
                else if ((bool)tempDataRow.ItemArray[4])
                {
                    mActiveVenue.ReplicateOptionsSlave2 = mActiveVenue.ReplicateOptionsSlave2 | tempReplicationValue;
                }
            }
        }
        #endregion

        #region Report Servers
        /// <summary>
        /// Joins the first-cell text of each row with commas and no spaces. Cells that are empty or
        /// not strings are skipped, since "as string" yields null for them; for example rows "a",
        /// blank, "b" give "a,b".
        /// </summary>
        private string getReportServers()
        {
            string lServerlist = "";
            if (DataGridViewReportServers.RowCount >= 0)
            {
                foreach (DataGridViewRow lRow in DataGridViewReportServers.Rows)
                {
                    if(!string.IsNullOrEmpty(lRow.Cells[0].Value as string))
                    {
                        if (!string.IsNullOrEmpty(lServerlist)) lServerlist += ",";
                        lServerlist += lRow.Cells[0].Value.ToString();
                    }
                }
            }
            return lServerlist;
        }

        /// <summary>
        /// Does the reverse of getReportServers and trims each entry. An empty segment such as the
        /// middle of "a,,b" still adds a blank row, which getReportServers drops again. Rows are
        /// appended to whatever the grid already holds.
        /// </summary>
        private void loadReportServersTable()
        {
            if (string.IsNullOrEmpty(mActiveVenue.ReportServers)) return;
            string[] lServerlist = mActiveVenue.ReportServers.Split(',').Select(sValue => sValue.Trim()).ToArray();
            foreach (var lServer in lServerlist)
            {
                DataGridViewReportServers.Rows.Add(new object[] { lServer });
            }
        }
        #endregion

        #region ComboboxEvents
        /// <summary>
        /// The format code is SelectedIndex + 1. Code 4 loads the short template list and codes 2
        /// and 4 enable the template combo. Example: index 3 gives code 4, so the combo gets three
        /// entries and is enabled, while index 0 gives code 1, seven entries and a disabled combo.
        /// </summary>
        private void comboBoxProformaFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            loadTemplates(comboBoxProformaFormat.SelectedIndex + 1 == 4, WordProformaTemplateComboBox);
            WordProformaTemplateComboBox.Enabled = comboBoxProformaFormat.SelectedIndex + 1 == 2 ||
                                                   comboBoxProformaFormat.SelectedIndex + 1 == 4;

            // Both branches enable every control on TabInvoices; code 1 also explicitly enables
            // the PDF conversion control, this combo, the levy heading and the PDF settings group.
            if((comboBoxProformaFormat.SelectedIndex+1) == 1)
            {                           
                foreach (Control lControl in TabInvoices.Controls)
                {
                    lControl.Enabled = true;
                }
                ConvertCustDocPDF.Enabled = true;
                comboBoxProformaFormat.Enabled = true;
                textBoxLevyHeading.Enabled = true;
                groupBoxPDFSettings.Enabled = true;
            }
            else
            {
                foreach (Control lControl in TabInvoices.Controls)
                {
                    lControl.Enabled = true;
                }
            }

        }

        /// <summary>
        /// Uses the same format-code mapping as the proforma handler, applied to the invoice format
        /// and its Word template combo.
        /// </summary>
        private void comboBoxInvoiceFormat_SelectedIndexChanged(object sender, EventArgs e)
        {           
            loadTemplates(comboBoxInvoiceFormat.SelectedIndex + 1 == 4, WordInvoiceTemplateComboBox);
            WordInvoiceTemplateComboBox.Enabled = comboBoxInvoiceFormat.SelectedIndex + 1 == 2 ||
                                                  comboBoxInvoiceFormat.SelectedIndex + 1 == 4;

            if ((comboBoxInvoiceFormat.SelectedIndex + 1) == 1)
            {
                foreach (Control lControl in TabInvoices.Controls)
                {
                    lControl.Enabled = true;
                }
                ConvertCustDocPDF.Enabled = true;
                comboBoxInvoiceFormat.Enabled = true;
                textBoxLevyHeading.Enabled = true;
                groupBoxPDFSettings.Enabled = true;
            }
            else
            {
                foreach (Control lControl in TabInvoices.Controls)
                {
                    lControl.Enabled = true;
                }
            }
            
        }

        /// <summary>
        /// Uses the same format-code mapping as the proforma handler, applied to the deposit format
        /// and its Word template combo.
        /// </summary>
        private void comboBoxDepositFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            loadTemplates(comboBoxDepositFormat.SelectedIndex + 1 == 4, WordDepositTemplateComboBox);
            WordDepositTemplateComboBox.Enabled = comboBoxDepositFormat.SelectedIndex + 1 == 2 ||
                                                  comboBoxDepositFormat.SelectedIndex + 1 == 4;

            if ((comboBoxDepositFormat.SelectedIndex + 1) == 1)
            {
                foreach (Control lControl in TabInvoices.Controls)
                {
                    lControl.Enabled = true;
                }
                ConvertCustDocPDF.Enabled = true;
                comboBoxDepositFormat.Enabled = true;
                textBoxLevyHeading.Enabled = true;
                groupBoxPDFSettings.Enabled = true;
            }
            else
            {
                foreach (Control lControl in TabInvoices.Controls)
                {
                    lControl.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Uses the same format-code mapping as the proforma handler, applied to the quotation
        /// format and its Word template combo.
        /// </summary>
        private void comboBoxQuotationFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            loadTemplates(comboBoxQuotationFormat.SelectedIndex + 1 == 4, WordQuotationTemplateComboBox);
            WordQuotationTemplateComboBox.Enabled = comboBoxQuotationFormat.SelectedIndex + 1 == 2 ||
                                                  comboBoxQuotationFormat.SelectedIndex + 1 == 4;

            if ((comboBoxQuotationFormat.SelectedIndex + 1) == 1)
            {
                foreach (Control lControl in TabInvoices.Controls)
                {
                    lControl.Enabled = true;
                }
                ConvertCustDocPDF.Enabled = true;
                comboBoxQuotationFormat.Enabled = true;
                textBoxLevyHeading.Enabled = true;
                groupBoxPDFSettings.Enabled = true;
            }
            else
            {
                foreach (Control lControl in TabInvoices.Controls)
                {
                    lControl.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Uses the same format-code mapping as the proforma handler, applied to the waitlist
        /// format and its Word template combo.
        /// </summary>
        private void comboBoxWaitlistFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            loadTemplates(comboBoxWaitlistFormat.SelectedIndex + 1 == 4, WordWaitlistTemplateComboBox);
            WordWaitlistTemplateComboBox.Enabled = comboBoxWaitlistFormat.SelectedIndex + 1 == 2 ||
                                                  comboBoxWaitlistFormat.SelectedIndex + 1 == 4;

            if ((comboBoxWaitlistFormat.SelectedIndex + 1) == 1)
            {
                foreach (Control lControl in TabInvoices.Controls)
                {
                    lControl.Enabled = true;
                }
                ConvertCustDocPDF.Enabled = true;
                comboBoxWaitlistFormat.Enabled = true;
                textBoxLevyHeading.Enabled = true;
                groupBoxPDFSettings.Enabled = true;
            }
            else
            {
                foreach (Control lControl in TabInvoices.Controls)
                {
                    lControl.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Refills the combo with three entries when pIsPDF is true, otherwise with seven, and
        /// tries to keep the previous position.
        /// </summary>
        private void loadTemplates(bool pIsPDF, ComboBox pCombo)
        {
            // The index is read before Items.Clear, which resets the selection. No selection (-1)
            // is treated as 0.
            int lIndex = pCombo.SelectedIndex;
            if(lIndex<0) lIndex = 0;
            pCombo.BeginUpdate();
            pCombo.Items.Clear();
            if (pIsPDF)
            {
                pCombo.Items.AddRange(new object[] { "Template1", "Template2", "Template3" });
            }
            else
            {
                pCombo.Items.AddRange(new object[] { "Template1", "Template2", "Template3", "Template4", "Template5", "Template6", "Template7" });
            }

            // The old index is kept only if it still fits. Example: index 5 in the seven-item list
            // falls back to 0 after switching to the three-item list.
            if (pCombo.Items.Count > lIndex)
            {
                pCombo.SelectedIndex = lIndex;
            }
            else
            {
                pCombo.SelectedIndex = 0;
            }
            pCombo.EndUpdate();
        }
        #endregion

        #region Levies_RetrieveBDCReview
        /// <summary>
        /// Retrieves guest reviews through the server and reports the result in a message box.
        /// Exceptions are only logged, so the user then sees no message.
        /// </summary>
        private void buttonCheckBDCReviews_Click(object sender, EventArgs e)
        {
            SulWaitDiag lWaitDiag = null;

            try
            {
                // -1 stands for no user selected, and it is still compared with the cached value.
                int BDCReviewUserID = -1;

                if (comboBoxBDCReviewuser.SelectedItem != null)
                {
                    BDCReviewUserID = ((UserStruct)comboBoxBDCReviewuser.SelectedItem).mID;
                }

                // When the chosen user differs from SdlCache.Interfaces.BDCReviewUserID,
                // OK_Clicked runs before the retrieval starts.
                if (SdlCache.Interfaces.BDCReviewUserID != BDCReviewUserID)
                {
                    OK_Clicked();
                }

                lWaitDiag = new SulWaitDiag("Retrieving Booking.com Reviews...", "Reviews");
                string lResult;

                if (!SdlDB.DBServer.RetrieveBDCGuestReviews(out lResult))
                {
                    lWaitDiag.kill();
                    MessageBox.Show("Error retrieving reviews !\n" + lResult + " !", "Semper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                lWaitDiag.kill();

                // An empty result string on success means there is nothing to report beyond
                // success; otherwise the server's text is shown as is.
                if (string.IsNullOrEmpty(lResult))
                {
                    MessageBox.Show("Reviews successfully retrieved.", "Semper", MessageBoxButtons.OK, MessageBoxIcon.None);
                }
                else
                {
                    MessageBox.Show(lResult, "Semper", MessageBoxButtons.OK, MessageBoxIcon.None);
                }
            }
            catch (Exception exp)
            {
                SdlDB.WriteLog(exp, SdlDB.LogType.WinApp);
            }
            finally
            {
                // The finally block closes the wait dialog if an exception escaped before either
                // explicit kill call; the IsDisposed check skips a dialog that is already closed.
                if (lWaitDiag != null && !lWaitDiag.IsDisposed) lWaitDiag.kill();
            }
        }
        #endregion

        #region ESD/POS Security

        /// <summary>
        /// Toggles the protected POS group. Unlocking needs SulSuperPassword to report
        /// passwordAccepted, while locking needs no password.
        /// </summary>
        private void ProtectedPosBtn_Click(object sender, EventArgs e)
        {
            if (!ProtectedPosGroupBox.Enabled)
            {
                SulSuperPassword sulSuperPassword = new SulSuperPassword();
                sulSuperPassword.ShowDialog(this);

                if (sulSuperPassword.passwordAccepted)
                {
                    ProtectedPosBtn.Text = "Lock Protected Values";
                    ProtectedPosGroupBox.Enabled = true;
                }
            }
            else
            {
                ProtectedPosBtn.Text = "Edit Protected Values";
                ProtectedPosGroupBox.Enabled = false;
            }
        }
        #endregion

        #region ESDFiscal
        private void FiscalComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            doESDEnable(FiscalComboBox.SelectedIndex);
        }

        /// <summary>
        /// pESDDeviceID is the FiscalComboBox index, so the combo's item order must match these
        /// values. Example: 0 disables everything, 3 enables only the device combo, and 2 enables
        /// the address fields plus the status button.
        /// </summary>
        private void doESDEnable(int pESDDeviceID)
        {
            textBoxESDPosSerialNumber.Enabled = textBoxESDPosVendor.Enabled = textBoxESDIP.Enabled = textBoxESDPort.Enabled 
                 = pESDDeviceID > 0 && pESDDeviceID != 3;
            comboBoxESDDevice.Enabled = pESDDeviceID == 3;
            buttonCheckESDStatus.Enabled = pESDDeviceID == 2 || pESDDeviceID == (int)ESDDevices.ePrinterSpoolDSICSID;
        }
 
        /// <summary>
        /// OK_Clicked(false) runs first, before the wait dialog appears and before the server is
        /// asked for the device status.
        /// </summary>
        private void buttonCheckESDStatus_Click(object sender, EventArgs e)
        {
            this.OK_Clicked(false);

            SulWaitDiag lWaitDiag = new SulWaitDiag(string.Format("Checking ESD Status.{0}{0}Please wait...", Environment.NewLine), "Checking ESD Status");
            string lMsg = string.Empty;
            MessageBoxIcon lIcon = MessageBoxIcon.Information;
            try
            {
                // When the check fails without a message, a default text is used. On success any
                // returned text is replaced by a fixed ready message.
                if (!SdlDB.DBServer.CheckESDStatus(ref lMsg))
                {
                    if (string.IsNullOrEmpty(lMsg)) lMsg = "Could not retrieve the status from the device";
                    lIcon = MessageBoxIcon.Error;
                }
                else
                {
                    lMsg = "Device ready for use";
                }
            }
            catch (Exception lEx)
            {
                SdlDB.WriteLog(lEx, SdlDB.LogType.WinApp);
                lMsg = lEx.Message;
                lIcon = MessageBoxIcon.Error;
            }
            finally
            {
                lWaitDiag.kill();
                MessageBox.Show(lMsg, string.Empty, MessageBoxButtons.OK, lIcon);
            }
        }

        /// <summary>
        /// Only the date parts are compared, so any time today passes. A future date is reset to
        /// today and focus returns to the picker.
        /// </summary>
        private void ESDStartDatePicker_CloseUp(object sender, System.EventArgs e)
        {
            if (ESDStartDatePicker.Value.Date > System.DateTime.Now.Date)
            {
                System.Windows.Forms.MessageBox.Show("Start date cannot be in the future", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                ESDStartDatePicker.Value = System.DateTime.Now.Date;
                ESDStartDatePicker.Focus();
            }
        }

        #endregion

        /// <summary>
        /// Checking the box forces RES gratuity management on and POS off and locks the gratuity
        /// group. Unchecking only re-enables the group and leaves both flags as they were.
        /// </summary>
        private void POSRemoteResPostCasualSalesCbx_CheckedChanged(object sender, EventArgs e)
        {
            if (POSRemoteResPostCasualSalesCbx.Checked)
            {
                mActiveVenue.ManageRESGratuities = true;
                mActiveVenue.ManagePOSGratuities = false;
                manageGratuityBox.Enabled = false;
            }
            else
            {
                manageGratuityBox.Enabled = true;
            }
        }

        /// <summary>
        /// A NightsBridge ID and a remote reservation IP are kept mutually exclusive, so a
        /// non-blank ID clears the IP and sets the port to "0". The cleared IP text is empty, so
        /// its own handler does nothing and the two handlers cannot loop.
        /// </summary>
        private void NightsBridgeBBIDTxb_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(NightsBridgeBBIDTxb.Text.Trim()))
            {
                this.POSRemoteResIPAddrTextBox.Text = string.Empty;
                this.POSRemoteResIPPortTextBox.Text = "0";
            }
        }

        /// <summary>
        /// A non-blank IP clears the NightsBridge ID. Clearing the ID fires the ID handler with
        /// empty text, which changes nothing.
        /// </summary>
        private void POSRemoteResIPAddrTextBox_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(POSRemoteResIPAddrTextBox.Text.Trim()))
            {
                NightsBridgeBBIDTxb.Text = string.Empty;
            }
        }
        
        /// <summary>
        /// Fills the combo with "&lt; None &gt;" followed by the server's serial port names. "&lt;
        /// None &gt;" stays selected unless a port equals pSelectedPort. Example: ports COM1 and
        /// COM2 with COM2 selected give three items with COM2 chosen; if a name repeats, the last
        /// match wins.
        /// </summary>
        private void getPortNames(ComboBox pComboBox, string pSelectedPort)
        {
            try
            {
                List<string> lPorts = SdlDB.DBServer.GetSerialPortNames();

                pComboBox.BeginUpdate();
                pComboBox.Items.Clear();
                pComboBox.Items.Add("< None >");
                pComboBox.SelectedItem = pComboBox.Items[pComboBox.Items.Count - 1];

                if (!SdlCache.ListIsNullOrEmpty(lPorts))
                {
                    for (int i = 0; i < lPorts.Count; i++)
                    {
                        pComboBox.Items.Add(lPorts[i]);

                        if (lPorts[i] == pSelectedPort)
                        {
                            pComboBox.SelectedItem = pComboBox.Items[pComboBox.Items.Count - 1];
                        }
                    }
                }
                pComboBox.EndUpdate();
            }
            catch { /* Ignore */ }
        }

        /// <summary>
        /// Matches a pair whose key equals the text of the selected ESD currency; the combo must
        /// have a selected item.
        /// </summary>
        private bool isSelectedESDCurrency(KeyValuePair<string,string> C)
        {
            return C.Key == comboBoxESDCurrency.SelectedItem.ToString();
        }

        /// <summary>
        /// Matches a ComboStruct whose Text equals the text of the selected Zapper currency; the
        /// combo must have a selected item.
        /// </summary>
        private bool isSelectedZapperCurrency(ComboStruct C)
        {
            return C.Text == comboBoxZapperCurrency.SelectedItem.ToString();
        }
    }
}
