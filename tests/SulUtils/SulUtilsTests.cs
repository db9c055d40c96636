/*
 * Drives the expense type and venue settings forms through their private controls the way a user
 * would, then checks what reaches the server client and the shared cache. The constructor points
 * SdlDB.DBServer at a new client and fills SdlCache with three taxes, three expense types and
 * three measurement units before each test. The answering helper lets a test run code that opens
 * modal dialogs, records each dialog's text, and answers or closes it. All the other helpers
 * (click, ok, type) go through it or through reflection on private fields, so each test reads like
 * a sequence of user actions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using SdlBase;
using SdlBase.LordaliaWCF;
using SdlBase.LordaliaWCF.Enums;
using SdlBase.LordaliaWCF.Structs;
using SdlBase.SemperWCF.Structs;
using SulUtils;
using Xunit;

/// <summary>
/// The tests replace the static SdlDB.DBServer and SdlCache members, so xUnit must not run them in
/// parallel with other tests in the "Database" collection.
/// </summary>
[Collection("Database")]
public class SulUtilsTests
{
    /// <summary>
    /// The forms reach this client through SdlDB.DBServer. The supervisor password here is what the
    /// protected-values test must type to unlock.
    /// </summary>
    private readonly DBServerClient mServer = new DBServerClient { SupervisorPassword = "super" };

    public SulUtilsTests()
    {
        SdlDB.DBServer = mServer;
        SdlCache.Interfaces = new SdlInterfaces { ESDDeviceID = (int)ESDDevices.ePrinterSpoolDSICSID };
        // Of these taxes only VAT (ID 1) is the default, and "Old" is inactive. The tests expect
        // tax combo index 0 to save as ID 1 and index 1 as ID 3.
        SdlCache.Taxes = new List<TaxInfo> { new TaxInfo { mTaxID = 1, mName = "VAT", mIsActive = true, mIsDefault = true }, new TaxInfo { mTaxID = 2, mName = "Old", mIsActive = false }, new TaxInfo { mTaxID = 3, mName = "Zero", mIsActive = true } };
        foreach (SdlExpenseType lType in new[] {
            new SdlExpenseType { ExpenseTypeID = (int)ExpenseValues.DefaultPayment, Name = "Default Payment", Description = "Payment" },
            new SdlExpenseType { ExpenseTypeID = (int)ExpenseValues.BadDebt, Name = "Bad Debt", Description = "Written off" },
            new SdlExpenseType { ExpenseTypeID = 1000, Name = "Parking", Description = "Guest parking", ESDMeasureUnit = "DAY" } })
        {
            // A foreach variable cannot be passed by ref, so a local copy is handed to
            // SaveExpenseType.
            SdlExpenseType lCopy = lType;
            mServer.SaveExpenseType(ref lCopy);
        }
        // Units are name/code pairs. The expense form lists the names sorted, as Box, Day, Piece,
        // and the saved type carries the code, so "Piece" is stored as "PCE".
        mServer.MeasurementUnits.AddRange(new[] { new KeyValuePair<string, string>("Piece", "PCE"), new KeyValuePair<string, string>("Day", "DAY"), new KeyValuePair<string, string>("Box", "BX") });
    }

    /// <summary>Runs pAct; each modal dialog it opens goes to pAnswer, or is closed. Returns the messages shown.</summary>
    private static List<string> answering(Action pAct, Action<Form> pAnswer = null)
    {
        // A WinForms timer ticks on the UI thread, and a modal dialog pumps messages while pAct is
        // blocked in it, so the handler runs during ShowDialog. If pAct opens no dialog and pumps
        // no messages, the list comes back empty.
        List<string> lShown = new List<string>();
        using (Timer lTimer = new Timer { Interval = 50 })
        {
            lTimer.Tick += (pSender, pArgs) =>
            {
                // ToList takes a snapshot because closing a dialog changes Application.OpenForms
                // during the loop.
                foreach (Form lDialog in Application.OpenForms.Cast<Form>().Where(F => F.Modal).ToList())
                {
                    // A message box's text is read from its private "msgbox_text" field. Any form
                    // without that field is recorded by its title.
                    lShown.Add(lDialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(lDialog) as string ?? lDialog.Text);
                    // Forms whose type is declared inside MessageBox are always closed. Only other
                    // dialogs, such as the password prompt, go to pAnswer.
                    if (pAnswer != null && !(lDialog.GetType().DeclaringType == typeof(MessageBox))) pAnswer(lDialog); else lDialog.Close();
                }
            };
            lTimer.Start();
            pAct();
        }
        return lShown;
    }

    private static T get<T>(object pForm, string pField)
    {
        // Reads a private instance field by name. A misspelled name makes GetField return null,
        // and the call then throws.
        return (T)pForm.GetType().GetField(pField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm);
    }

    /// <summary>Clicks a button as a user does: its tab comes to the front, the focus moves to it, then it is pressed. Returns the messages shown.</summary>
    private static List<string> click(Button pButton, Action<Form> pAnswer = null)
    {
        // Bringing the button's tab to the front lets it take the focus. Moving the focus off the
        // previous control is what fires that control's validation before the click.
        if (pButton.Parent is TabPage lPage) ((TabControl)lPage.Parent).SelectedTab = lPage;
        pButton.Focus();
        return answering(() => pButton.PerformClick(), pAnswer);
    }

    private static SuhExpenseTypes openExpenseType(int pID)
    {
        // ID 0 opens an empty form for a new type. The tests expect the new record to get 1001,
        // one above the highest seeded ID, 1000.
        SuhExpenseTypes lForm = new SuhExpenseTypes(0, pID);
        lForm.Show();
        return lForm;
    }

    /// <summary>Types into a box as a user does: the focus moves into it (and out of the box before, which validates).</summary>
    private static void type(Form pForm, string pBox, string pText)
    {
        TextBox lBox = get<TextBox>(pForm, pBox);
        // Focus comes before Text so the box left behind validates first. A box is validated only
        // when the focus leaves it.
        lBox.Focus();
        lBox.Text = pText;
    }

    private static List<string> ok(Form pForm)
    {
        // The venue form names its OK/Cancel control "OkCancel", and the other forms name theirs
        // "SulOkCancel".
        return click(get<SulOkCancel>(pForm, pForm is SuhVenueForm ? "OkCancel" : "SulOkCancel").OKButton);
    }

    private SuhVenueForm openVenue(SdlVenueInfo pVenue)
    {
        // The venue is saved first because the form loads it from the server when it is built.
        mServer.SaveVenue(pVenue);
        SuhVenueForm lForm = new SuhVenueForm();
        lForm.Show();
        return lForm;
    }

    [Fact]
    public void ExpenseTypeIsAddedThenEdited()
    {
        SuhExpenseTypes lForm = openExpenseType(0);
        type(lForm, "NameTextBox", "Laundry");
        type(lForm, "DescTextBox", "Laundry service");
        get<CheckBox>(lForm, "TaxCheckBox").Checked = true;
        get<ComboBox>(lForm, "TaxComboBox").SelectedIndex = 0;
        get<ComboBox>(lForm, "ESDUnitsOfMeasureComboBox").SelectedItem = "Piece";
        Assert.Empty(ok(lForm));
        Assert.True(lForm.IsDisposed);
        SdlExpenseType lSaved = SdlCache.ExpenseTypes.Single(E => E.Name == "Laundry");
        // The tax picked at index 0 is VAT, ID 1, and the unit "Piece" is stored by its code,
        // "PCE".
        Assert.Equal((1001, "Laundry service", true, 1, "PCE"), (lSaved.ExpenseTypeID, lSaved.Description, lSaved.IsTaxable, lSaved.TaxID, lSaved.ESDMeasureUnit));
        // Saving a new type writes exactly one activity, and that activity names the type.
        Assert.Contains("Laundry", mServer.Activities.Single());

        lForm = openExpenseType(1001);
        type(lForm, "DescTextBox", "Washing");
        ok(lForm);
        // Editing 1001 changes only its description, so four types remain, listed here by ID.
        Assert.Equal(new[] { "Payment", "Written off", "Guest parking", "Washing" }, mServer.LoadAllExpenseTypes().OrderBy(E => E.ExpenseTypeID).Select(E => E.Description));
    }

    [Theory]
    [InlineData("", "Linen", "The name may not be empty.")]
    [InlineData("Linen", "", "The description may not be empty.")]
    public void IncompleteExpenseTypeIsRefused(string pName, string pDescription, string pMessage)
    {
        SuhExpenseTypes lForm = openExpenseType(0);
        type(lForm, "NameTextBox", pName);
        type(lForm, "DescTextBox", pDescription);
        // A refused save shows a single message and leaves the form open. Only the three seeded
        // types exist afterwards, so the form must be disposed by hand.
        Assert.Equal(new[] { pMessage }, ok(lForm));
        Assert.False(lForm.IsDisposed);
        Assert.Equal(3, mServer.LoadAllExpenseTypes().Count);
        lForm.Dispose();
    }

    [Fact]
    public void FixedRecordsAreLockedAndBadDebtIsTaxed()
    {
        SuhExpenseTypes lForm = openExpenseType((int)ExpenseValues.BadDebt);
        Assert.False(get<TextBox>(lForm, "NameTextBox").Enabled);
        CheckBox lTaxed = get<CheckBox>(lForm, "TaxCheckBox");
        // For the bad debt type the tax box is ticked and locked, and the tax combo is disabled as
        // well.
        Assert.True(lTaxed.Checked && !lTaxed.Enabled && !get<ComboBox>(lForm, "TaxComboBox").Enabled);
        ok(lForm);
        SdlExpenseType lSaved = mServer.LoadAllExpenseTypes().Single(E => E.ExpenseTypeID == (int)ExpenseValues.BadDebt);
        // A save with no tax picked by the user still stores tax ID 1, which is the cache's
        // default tax.
        Assert.Equal((true, 1), (lSaved.IsTaxable, lSaved.TaxID));

        lForm = openExpenseType(1000);
        // Type 1000 is not one of the fixed ExpenseValues records, so its name stays editable.
        Assert.True(get<TextBox>(lForm, "NameTextBox").Enabled);
        lForm.Dispose();
    }

    [Fact]
    public void UntaxedExpenseTypeIsSavedAndTheDialogCloses()
    {
        SuhExpenseTypes lForm = openExpenseType(0);
        type(lForm, "NameTextBox", "Parking Fine");
        type(lForm, "DescTextBox", "Parking fine");
        Assert.Empty(ok(lForm));
        Assert.True(lForm.IsDisposed);
        SdlExpenseType lSaved = mServer.LoadAllExpenseTypes().Single(E => E.Name == "Parking Fine");
        // An untaxed type is stored with TaxID -1.
        Assert.Equal(("Parking fine", false, -1), (lSaved.Description, lSaved.IsTaxable, lSaved.TaxID));
    }

    [Fact]
    public void TaxPickedAfterTheTaxMessageIsSaved()
    {
        SuhExpenseTypes lForm = openExpenseType(0);
        type(lForm, "NameTextBox", "Towels");
        type(lForm, "DescTextBox", "Towel hire");
        get<CheckBox>(lForm, "TaxCheckBox").Checked = true;
        Assert.Equal(new[] { "Please select a Tax Type." }, ok(lForm));
        ComboBox lTaxes = get<ComboBox>(lForm, "TaxComboBox");
        // The refused OK drops the tax list open so the user can pick a tax.
        Assert.True(lTaxes.DroppedDown);
        // Index 1 is "Zero", ID 3, because the inactive tax "Old" is not listed.
        lTaxes.SelectedIndex = 1;
        Assert.Empty(ok(lForm));
        Assert.True(lForm.IsDisposed);
        SdlExpenseType lSaved = mServer.LoadAllExpenseTypes().Single(E => E.Name == "Towels");
        Assert.Equal((true, 3), (lSaved.IsTaxable, lSaved.TaxID));
    }

    [Theory]
    [InlineData((int)ESDDevices.ePrinterSpoolDSICSID, true)]
    [InlineData(2, false)]
    public void ESDFieldsOnlyForTheDSICSDevice(int pDevice, bool pEnabled)
    {
        SdlCache.Interfaces.ESDDeviceID = pDevice;
        SuhExpenseTypes lForm = openExpenseType(1000);
        ComboBox lUnits = get<ComboBox>(lForm, "ESDUnitsOfMeasureComboBox");
        Assert.Equal(pEnabled, get<GroupBox>(lForm, "groupBoxESD").Enabled);
        // With any device other than DSICS the group is disabled and the unit list stays empty.
        // With DSICS, type 1000's code "DAY" is shown by its name, "Day".
        Assert.Equal(pEnabled ? new[] { "Box", "Day", "Piece" } : new string[0], lUnits.Items.Cast<string>());
        Assert.Equal(pEnabled ? "Day" : null, lUnits.SelectedItem);
        lForm.Dispose();
    }

    [Fact]
    public void VenueSettingsAreLoadedAndSaved()
    {
        SuhVenueForm lForm = openVenue(new SdlVenueInfo { ReplicateOptionsMaster = 1 | 4, ReplicateOptionsSlave1 = 2, ReportServers = "rep1, rep2", DocumentFormats = new[] { 1, 1, 1, 4, 1 } });
        DataTable lReplication = get<DataTable>(lForm, "mReplicationDataTable");
        // Each row stands for one bit of the mask. Master 1|4 = 5 sets bits 0 and 2, so rows 0 and
        // 2 are ticked.
        Assert.Equal(new[] { true, false, true, false, false }, lReplication.Rows.Cast<DataRow>().Select(R => (bool)R["Master"]));
        // The quotation format is 4, the fourth entry in DocumentFormats, which shows index 3 and
        // a three-item template list.
        Assert.Equal(3, get<ComboBox>(lForm, "WordQuotationTemplateComboBox").Items.Count);
        DataGrid lGrid = get<DataGrid>(lForm, "DataGridReplication");
        ((TabControl)lGrid.Parent.Parent).SelectedTab = (TabPage)lGrid.Parent;
        // Column 3 holds the second slave and row 4 stands for bit 4, so the save is expected to
        // store 16 there.
        lGrid[4, 3] = true;
        //the mouse passes over the grid and leaves it (Mono's check box columns once wrote row 0 unticked then)
        typeof(Control).GetMethod("OnMouseLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lGrid, new object[] { EventArgs.Empty });
        // The saved list "rep1, rep2" is split into rows. With "rep3" added, the rows are joined
        // again with bare commas.
        get<DataGridView>(lForm, "DataGridViewReportServers").Rows.Add("rep3");
        // Index 3 is saved as format 4, one more than the index, in the invoice's slot, the second
        // entry.
        get<ComboBox>(lForm, "comboBoxInvoiceFormat").SelectedIndex = 3;
        ok(lForm);
        Assert.True(lForm.IsDisposed);
        SdlVenueInfo lVenue = mServer.LoadVenue();
        Assert.Equal((5, 2, 16, "rep1,rep2,rep3"), (lVenue.ReplicateOptionsMaster, lVenue.ReplicateOptionsSlave1, lVenue.ReplicateOptionsSlave2, lVenue.ReportServers));
        Assert.Equal(new[] { 1, 4, 1, 4, 1 }, lVenue.DocumentFormats);
    }

    [Fact]
    public void EachFormatRefillsItsTemplatesWhichOnlyWordAndPDFUse()
    {
        SuhVenueForm lForm = openVenue(new SdlVenueInfo());
        foreach (string lDocument in new[] { "Proforma", "Invoice", "Deposit", "Quotation", "Waitlist" })
        {
            // The format and template combos for each document are found by building their field
            // names from the document name.
            ComboBox lFormat = get<ComboBox>(lForm, $"comboBox{lDocument}Format"), lTemplates = get<ComboBox>(lForm, $"Word{lDocument}TemplateComboBox");
            foreach (int lChoice in new[] { 3, 1, 0, 2 })
            {
                lFormat.SelectedIndex = lChoice;
                // Indexes 0 and 2 give seven templates and a disabled list, index 1 gives seven
                // enabled, and index 3 gives three enabled.
                Assert.Equal((lChoice == 3 ? 3 : 7, lChoice % 2 == 1), (lTemplates.Items.Count, lTemplates.Enabled));
            }
        }
        lForm.Dispose();
    }

    [Theory]
    [InlineData("super", true)]
    [InlineData("guess", false)]
    public void ProtectedValuesNeedTheSupervisorPassword(string pPassword, bool pUnlocked)
    {
        SuhVenueForm lForm = openVenue(new SdlVenueInfo());
        // The password prompt is not a message box, so answering hands it to this lambda, which
        // types the password and presses OK.
        click(get<Button>(lForm, "ProtectedPosBtn"), pDialog =>
        {
            pDialog.Controls.OfType<TextBox>().Single().Text = pPassword;
            pDialog.Controls.OfType<SulOkCancel>().Single().OKButton.PerformClick();
        });
        Assert.Equal(pUnlocked, get<GroupBox>(lForm, "ProtectedPosGroupBox").Enabled);
        // When unlocked, the button turns into a lock button.
        Assert.Equal(pUnlocked ? "Lock Protected Values" : "Edit Protected Values", get<Button>(lForm, "ProtectedPosBtn").Text);
        lForm.Dispose();
    }

    [Fact]
    public void ESDDeviceChoiceAndStatus()
    {
        // Port 0 makes the system pick a free port, which is then read back from LocalEndpoint.
        TcpListener lDevice = new TcpListener(IPAddress.Loopback, 0);
        lDevice.Start();
        SuhVenueForm lForm = openVenue(new SdlVenueInfo());
        ComboBox lChoice = get<ComboBox>(lForm, "FiscalComboBox");
        lChoice.SelectedIndex = 3;
        // At index 3 only the device combo is enabled. At the DSICS index the IP box and status
        // button take over.
        Assert.Equal((true, false, false), (get<ComboBox>(lForm, "comboBoxESDDevice").Enabled, get<TextBox>(lForm, "textBoxESDIP").Enabled, get<Button>(lForm, "buttonCheckESDStatus").Enabled));
        lChoice.SelectedIndex = (int)ESDDevices.ePrinterSpoolDSICSID;
        Assert.Equal((false, true, true), (get<ComboBox>(lForm, "comboBoxESDDevice").Enabled, get<TextBox>(lForm, "textBoxESDIP").Enabled, get<Button>(lForm, "buttonCheckESDStatus").Enabled));
        get<TextBox>(lForm, "textBoxESDIP").Text = "127.0.0.1";
        get<TextBox>(lForm, "textBoxESDPort").Text = ((IPEndPoint)lDevice.LocalEndpoint).Port.ToString();

        Assert.Equal(new[] { "Device ready for use" }, click(get<Button>(lForm, "buttonCheckESDStatus")));
        lDevice.Stop();
        // Once the listener is stopped, the status check still shows exactly one message, but it
        // is not the ready message.
        Assert.NotEqual("Device ready for use", click(get<Button>(lForm, "buttonCheckESDStatus")).Single());
        Assert.False(lForm.IsDisposed);
        // The check does not close the form, and the cached device ID still holds the
        // constructor's value.
        Assert.Equal((int)ESDDevices.ePrinterSpoolDSICSID, SdlCache.Interfaces.ESDDeviceID);
        lForm.Dispose();
    }

    [Fact]
    public void TickingAServerClearsTheRow()
    {
        SuhVenueForm lForm = openVenue(new SdlVenueInfo { ReplicateOptionsMaster = 1 });
        DataGrid lGrid = get<DataGrid>(lForm, "DataGridReplication");
        // Row 0 starts ticked under Master (column 1). Ticking column 2 clears the other server
        // columns of that row, so bit 0 moves from Master to the first slave.
        lGrid[0, 2] = true;
        Assert.Equal(new object[] { false, true, false }, new[] { lGrid[0, 1], lGrid[0, 2], lGrid[0, 3] });
        ok(lForm);
        SdlVenueInfo lVenue = mServer.LoadVenue();
        Assert.Equal((0, 1, 0), (lVenue.ReplicateOptionsMaster, lVenue.ReplicateOptionsSlave1, lVenue.ReplicateOptionsSlave2));
    }

    [Fact]
    public void ESDAndZapperCurrenciesAreChosen()
    {
        mServer.ESDCurrencies.AddRange(new[] { new KeyValuePair<string, string>("UGX", "101"), new KeyValuePair<string, string>("USD", "102") });
        mServer.ZapperCurrencies.AddRange(new[] { new ComboStruct { Text = "ZAR" }, new ComboStruct { Text = "USD" } });
        SuhVenueForm lForm = openVenue(new SdlVenueInfo { Interfaces = new SdlInterfaces { ESDCurrency = "102", ZapperCurrency = "ZAR" } });
        ComboBox lESD = get<ComboBox>(lForm, "comboBoxESDCurrency"), lZapper = get<ComboBox>(lForm, "comboBoxZapperCurrency");
        // The ESD currency is stored as a code, so "102" is shown as "USD". The Zapper currency is
        // matched by its text.
        Assert.Equal(new object[] { "USD", "ZAR" }, new[] { lESD.SelectedItem, lZapper.SelectedItem });
        lESD.SelectedIndex = 0;
        lZapper.SelectedIndex = 1;
        ok(lForm);
        SdlInterfaces lSaved = mServer.LoadVenue().Interfaces;
        // Index 0 saves the ESD code "101".
        Assert.Equal(("101", "USD"), (lSaved.ESDCurrency, lSaved.ZapperCurrency));
    }

    [Fact]
    public void ReviewsAreRetrievedForTheChosenUserAndTheFormStaysOpen()
    {
        mServer.SaveUser(new SdlUser { UserID = 5, Name = "Anna" });
        mServer.SaveUser(new SdlUser { UserID = 6, Name = "Ben" });
        SuhVenueForm lForm = openVenue(new SdlVenueInfo());
        Button lRetrieve = get<Button>(lForm, "buttonCheckBDCReviews");
        // With no review user picked, retrieving shows an error, and its two lines are joined by a
        // newline.
        Assert.Equal(new[] { "Error retrieving reviews !\nNo user is set to receive the reviews !" }, click(lRetrieve));
        get<ComboBox>(lForm, "comboBoxBDCReviewuser").SelectedIndex = 1;
        // Index 1 is the second saved user, ID 6. Retrieving stores that ID on the venue at once,
        // without OK, and the form stays open.
        Assert.Equal(new[] { "Reviews successfully retrieved." }, click(lRetrieve));
        Assert.False(lForm.IsDisposed);
        Assert.Equal(6, mServer.LoadVenue().Interfaces.BDCReviewUserID);
        lForm.Dispose();
        // A newly opened form shows the stored review user again.
        Assert.Equal("Ben", get<ComboBox>(openVenue(mServer.LoadVenue()), "comboBoxBDCReviewuser").SelectedItem.ToString());
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(0, false)]
    public void FutureESDStartDateIsRefused(int pDaysAhead, bool pRefused)
    {
        SuhVenueForm lForm = openVenue(new SdlVenueInfo { Interfaces = new SdlInterfaces { ESDStartDate = DateTime.Today.AddDays(-30) } });
        DateTimePicker lPicker = get<DateTimePicker>(lForm, "ESDStartDatePicker");
        // Setting the picker's value triggers the check itself, so the assignment runs inside
        // answering. A future date is refused with one message, and today passes silently.
        Assert.Equal(pRefused ? new[] { "Start date cannot be in the future" } : new string[0], answering(() => lPicker.Value = DateTime.Today.AddDays(pDaysAhead)));
        // Either way the picker ends on today. The refused date is replaced by today, not by the
        // saved date thirty days back.
        Assert.Equal(DateTime.Today, lPicker.Value.Date);
        lForm.Dispose();
    }

    [Fact]
    public void NightsBridgeAndCasualSalesOverrideRemoteSettings()
    {
        SuhVenueForm lForm = openVenue(new SdlVenueInfo { POSRemoteResIPAddr = "127.0.0.1", POSRemoteResIPPort = 8090, ManagePOSGratuities = true });
        get<TextBox>(lForm, "NightsBridgeBBIDTxb").Text = "BB42";
        get<CheckBox>(lForm, "POSRemoteResPostCasualSalesCbx").Checked = true;
        // With casual sales ticked, the gratuity group is disabled.
        Assert.False(get<GroupBox>(lForm, "manageGratuityBox").Enabled);
        ok(lForm);
        SdlVenueInfo lVenue = mServer.LoadVenue();
        // After the save, the remote address is blank and the port is 0. Gratuities are managed on
        // the reservation side, not on the point of sale, even though the venue was saved with POS
        // gratuities on.
        Assert.Equal(("", 0, "BB42", true, false), (lVenue.POSRemoteResIPAddr, lVenue.POSRemoteResIPPort, lVenue.NightsBridgeBBID, lVenue.ManageRESGratuities, lVenue.ManagePOSGratuities));
    }
}
