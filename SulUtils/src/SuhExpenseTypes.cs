/*
 * Creates or edits one expense type record in a dialog, with WinForms data bindings tied to the
 * single SdlExpenseType held in mExpenseType. The constructor runs initialise, which builds the
 * controls and wires the OK and Cancel delegates. It then either asks the server for a fresh
 * record (ID zero or less) or refreshes SdlCache.ExpenseTypes and takes the matching one. After
 * that it locks fields for special records, fills the ESD and tax lists and adds the bindings.
 * doSave validates, copies the unbound ESD and tax values onto the record, saves it, reloads the
 * cache and logs an activity before closing.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using SdlBase;

using SdlBase.LordaliaWCF;
using SdlBase.LordaliaWCF.Enums;
using SdlBase.LordaliaWCF.Structs;

#endregion

namespace SulUtils
{
	/// <summary>
	/// Summary description for SuhExpenseTypes.
	/// </summary>
	public class SuhExpenseTypes : FormTemplate
	{
		#region Local Variables

		//local var to hold instance of a ExpenseType class
		private SdlExpenseType mExpenseType;

		//local var to indicate if Cancel btn was used
		private bool mIgnore = false;

		#endregion

		#region Windows Forms Variables

		/// <summary>
		/// OK and Cancel clicks reach doSave and doCancel through delegates wired in initialise,
		/// and AcceptButton and CancelButton send Enter and Escape to the same buttons.
		/// </summary>
		private SulOkCancel SulOkCancel;
		private System.Windows.Forms.CheckBox IsActiveCheckBox;
		private System.Windows.Forms.TextBox DescTextBox;
		private System.Windows.Forms.TextBox NameTextBox;
		private System.Windows.Forms.Label DescLabel;
		private System.Windows.Forms.Label NameLabel;
		private System.Windows.Forms.CheckBox CreditCheckBox;
		private System.Windows.Forms.GroupBox grbReportBy;
		private System.Windows.Forms.RadioButton rdoEffective;
		private System.Windows.Forms.RadioButton rdoCapture;
		private System.Windows.Forms.CheckBox RefundCheckBox;
		private System.Windows.Forms.ComboBox TaxComboBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox TaxCheckBox;
		private System.Windows.Forms.GroupBox groupBoxCheckBoxes;
		private System.Windows.Forms.GroupBox groupBoxESD;
		private System.Windows.Forms.Label labelESDMeasureUnit;
		private System.Windows.Forms.ComboBox ESDUnitsOfMeasureComboBox;
		private System.Windows.Forms.TextBox textBoxESDCategoryCode;
		private System.Windows.Forms.Label labelESDCategoryCode;
		/// <summary>
		/// Measurement units from the server: the Key is the name shown in
		/// ESDUnitsOfMeasureComboBox and the Value is the code stored in ESDMeasureUnit. It is only
		/// filled when the ESD device check in initialise passes.
		/// </summary>
		private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> mESDMeasureMents;
		private System.Windows.Forms.TextBox textBoxESDCode;
		private System.Windows.Forms.Label labelESDCode;
		private System.ComponentModel.Container components;

		#endregion

		#region Constructors

		///<summary>
		/// Class constructor that passes TypeID and ExpenseID.
		///</summary>
		///<param name='typeID'>ExpenseType record ID type</param>
		///<param name='expenseID'>ExpenseType record ID</param>
		public SuhExpenseTypes(Int32 typeID, Int32 expenseID)
		{
			//initialise form components
			initialise(expenseID);
		}

		#endregion

		#region Methods

		private void initialise(Int32 expenseID)
		{
			// Starting from null means that when the database is inactive or no cached record has
			// the ID, nothing is bound and OK simply closes the form.
			mExpenseType = null;

			//initialise windows forms components
			InitializeComponent();

			//wire button delegates
			SulOkCancel.mOKFunc += new SulOkCancel.SulOkCancelClickFunc(doSave);
			SulOkCancel.mCancelFunc += new SulOkCancel.SulOkCancelClickFunc(doCancel);

			//set form buttons
			AcceptButton = SulOkCancel.OKButton;
			CancelButton = SulOkCancel.CancelButton;

			//database object active?
			if (SdlDB.Active == false)
				return;

			//new record
			if (expenseID <= 0)
			{
				//load attributes
				mExpenseType = SdlDB.DBServer.LoadExpenseType();
			}
			else
			{
				//load ExpenseTypes from database
				SdlCache.ExpenseTypes = SdlDB.DBServer.LoadAllExpenseTypes();

				//find the ExpenseType record
				foreach (SdlExpenseType iExpenseType in SdlCache.ExpenseTypes)
				{
					//ExpenseType records match?
					if (iExpenseType.ExpenseTypeID == expenseID)
					{
						//use this record for binding purposes
						mExpenseType = iExpenseType;
						// The cache was just refreshed from the server, so the bound record is
						// current, and the first matching ID wins.
						break;
					}
				}
			}

			//expense type record to apply?
			if (mExpenseType != null)
			{
				//credit note sales configuration?
				if (mExpenseType.Name == "Credit Note Sales")
					CreditCheckBox.Enabled = false;
				//bad debt configuration?
				if (mExpenseType.Name == "Bad Debt")
					IsActiveCheckBox.Enabled = false;
				//fixed system record?
				if (mExpenseType.ExpenseTypeID > 0 && mExpenseType.ExpenseTypeID < 1000)
				{
					// IDs 1 to 999 are treated as fixed system records, so their name,
					// description, active, credit and refund settings are read-only here.
					NameTextBox.Enabled = DescTextBox.Enabled = IsActiveCheckBox.Enabled =
					CreditCheckBox.Enabled = RefundCheckBox.Enabled = false;
					//refund data?
					if (mExpenseType.ShowAsRefund)
						TaxCheckBox.Enabled = false;
				}

				//configure fields
				groupBoxESD.Enabled = false;
				// The goods code is shown for every device, but its group stays disabled unless
				// the device check below enables it.
				textBoxESDCode.Text = mExpenseType.ESDGoodsCode;
				if (SdlCache.Interfaces.ESDDeviceID == (Int32)ESDDevices.ePrinterSpoolDSICSID)
				{
					textBoxESDCategoryCode.Text = mExpenseType.ESDCategoryCode;

					//load from database
					mESDMeasureMents = SdlDB.DBServer.GetESDMeasurementUnits();
					// The combo lists names (Key) but is matched against the stored code (Value),
					// and selecting Items.Count - 1 picks the item just added. For example, sorted
					// [("Box","B"),("Kg","K")] with stored "K" selects index 1.
					if (!SdlCache.ListIsNullOrEmpty<KeyValuePair<string, string>>(mESDMeasureMents))
					{
						//sort list ascending
						mESDMeasureMents.Sort(
							delegate(KeyValuePair<string, string> A, KeyValuePair<string, string> B)
						{
							// Orders by Key with String.CompareTo, so names sort ascending, e.g.
							// "Box" before "Kg".
							if (A.Key.CompareTo(B.Key) > 0) return 1;
							if (A.Key.CompareTo(B.Key) < 0) return -1;
							else return 0;
						});

						//add units to combo box
						for (Int32 i = 0; i < mESDMeasureMents.Count; i++)
						{
							//add data
							ESDUnitsOfMeasureComboBox.Items.Add(mESDMeasureMents[i].Key);

							//stored ESD unit of measure?
							if (!String.IsNullOrEmpty(mExpenseType.ESDMeasureUnit))
							{
								//correct ESD unit of measure?
								if (mExpenseType.ESDMeasureUnit == mESDMeasureMents[i].Value)
									ESDUnitsOfMeasureComboBox.SelectedIndex = ESDUnitsOfMeasureComboBox.Items.Count - 1;
							}
						}
					}
					// The ESD group becomes editable only for this device, and for any other
					// device doSave clears ESDMeasureUnit.
					groupBoxESD.Enabled = true;
				}

				//default payment?
				if (mExpenseType.ExpenseTypeID == (Int32)ExpenseValues.DefaultPayment)
				{
					// This is set before the bindings and before the TaxCheckBox assignment
					// further down, so the default payment record always opens untaxed and the
					// disabled box cannot change that.
					mExpenseType.IsTaxable = false;
					TaxCheckBox.Enabled = false;
				}

				//populate and display tax available
				loadTaxes();

				//bind attribute fields
				NameTextBox.DataBindings.Add("Text", mExpenseType, "Name");
				DescTextBox.DataBindings.Add("Text", mExpenseType, "Description");
				CreditCheckBox.DataBindings.Add("Checked", mExpenseType, "IsCredit");
				IsActiveCheckBox.DataBindings.Add("Checked", mExpenseType, "IsActive");
				rdoEffective.DataBindings.Add("Checked", mExpenseType, "RepByEffDate");
				RefundCheckBox.DataBindings.Add("Checked", mExpenseType, "ShowAsRefund");

				//required to set tax checked from False to True?
				if (mExpenseType.ExpenseTypeID == (Int32)ExpenseValues.BadDebt)
				{
                    // Checking the box raises TaxCheckBox_CheckedChanged, which enables
                    // TaxComboBox, so the next line must come after this one for both controls to
                    // end up disabled.
                    mExpenseType.IsTaxable = TaxCheckBox.Checked = true;
                    TaxCheckBox.Enabled = TaxComboBox.Enabled = false;
					// Keeps an existing positive TaxID and otherwise takes the cache default, so a
					// TaxID of 0 becomes the default tax's ID.
					mExpenseType.TaxID = mExpenseType.TaxID > 0 ? mExpenseType.TaxID : SdlCache.GetDefaultTaxID();
				}
				else TaxCheckBox.Checked = mExpenseType.IsTaxable;

				//focus on name
				NameTextBox.Focus();

				//validate fields
				SulValidateText.initialise(NameTextBox, SdlCache.UIColumnLength("SdlExpenseTypes", "Name"), "a-z,A-Z,0-9,&, ,’,`,´,',.,-,+,(,),/,ß,ê,é,ë,è,ê,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü", false);
				// Both boxes are limited to their database column lengths and to the listed
				// characters.
				SulValidateText.initialise(DescTextBox, SdlCache.UIColumnLength("SdlExpenseTypes", "Description"), "a-z,A-Z,0-9,\",/,\\,+,-,±,½,¼,°,=,_,(,),{,},[,],<,>,*,&,%,$,£,€,¥,#,@,!,:,;,’,',`,´,“,”,., ,,,?,|,ß,ê,é,ë,è,ê,É,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü", false);
			}
		}

		/// <summary>
		/// Fills the tax combo with active taxes only and binds its SelectedValue to the record's
		/// TaxID, so it must run after mExpenseType is set.
		/// </summary>
		private void loadTaxes()
		{
			//load all taxes as a list where they are active
			TaxComboBox.DataSource = SdlCache.Taxes.Where(T => T.mIsActive == true).ToList();
			TaxComboBox.ValueMember = "mTaxID";
			TaxComboBox.DisplayMember = "mName";
			// The binding is added after ValueMember is set, so SelectedValue is matched against
			// mTaxID values rather than whole tax objects.
			TaxComboBox.DataBindings.Add("SelectedValue", mExpenseType, "TaxID");
		}

		#endregion

		#region Windows Forms Implementation

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Managed components are released only on an explicit dispose, while the base class is
			// always called.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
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
			this.IsActiveCheckBox = new System.Windows.Forms.CheckBox();
			this.DescTextBox = new System.Windows.Forms.TextBox();
			this.NameTextBox = new System.Windows.Forms.TextBox();
			this.DescLabel = new System.Windows.Forms.Label();
			this.NameLabel = new System.Windows.Forms.Label();
			this.CreditCheckBox = new System.Windows.Forms.CheckBox();
			this.grbReportBy = new System.Windows.Forms.GroupBox();
			this.rdoEffective = new System.Windows.Forms.RadioButton();
			this.rdoCapture = new System.Windows.Forms.RadioButton();
			this.RefundCheckBox = new System.Windows.Forms.CheckBox();
			this.SulOkCancel = new SulUtils.SulOkCancel();
			this.TaxComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.TaxCheckBox = new System.Windows.Forms.CheckBox();
			this.groupBoxCheckBoxes = new System.Windows.Forms.GroupBox();
			this.groupBoxESD = new System.Windows.Forms.GroupBox();
			this.textBoxESDCode = new System.Windows.Forms.TextBox();
			this.labelESDCode = new System.Windows.Forms.Label();
			this.labelESDMeasureUnit = new System.Windows.Forms.Label();
			this.ESDUnitsOfMeasureComboBox = new System.Windows.Forms.ComboBox();
			this.textBoxESDCategoryCode = new System.Windows.Forms.TextBox();
			this.labelESDCategoryCode = new System.Windows.Forms.Label();
			this.grbReportBy.SuspendLayout();
			this.groupBoxCheckBoxes.SuspendLayout();
			this.groupBoxESD.SuspendLayout();
			this.SuspendLayout();
			// 
			// IsActiveCheckBox
			// 
			this.IsActiveCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.IsActiveCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IsActiveCheckBox.ForeColor = System.Drawing.Color.Red;
			this.IsActiveCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.IsActiveCheckBox.Location = new System.Drawing.Point(278, 12);
			this.IsActiveCheckBox.Name = "IsActiveCheckBox";
			this.IsActiveCheckBox.Size = new System.Drawing.Size(78, 20);
			this.IsActiveCheckBox.TabIndex = 1;
			this.IsActiveCheckBox.Text = "Is Active";
			// 
			// DescTextBox
			// 
			this.DescTextBox.Location = new System.Drawing.Point(91, 41);
			this.DescTextBox.Name = "DescTextBox";
			this.DescTextBox.Size = new System.Drawing.Size(250, 20);
			this.DescTextBox.TabIndex = 2;
			// 
			// NameTextBox
			// 
			this.NameTextBox.Location = new System.Drawing.Point(91, 12);
			this.NameTextBox.MaxLength = 15;
			this.NameTextBox.Name = "NameTextBox";
			this.NameTextBox.Size = new System.Drawing.Size(165, 20);
			this.NameTextBox.TabIndex = 0;
			// 
			// DescLabel
			// 
			this.DescLabel.AutoSize = true;
			this.DescLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.DescLabel.Location = new System.Drawing.Point(19, 41);
			this.DescLabel.Name = "DescLabel";
			this.DescLabel.Size = new System.Drawing.Size(75, 15);
			this.DescLabel.TabIndex = 59;
			this.DescLabel.Text = "Description :";
			this.DescLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// NameLabel
			// 
			this.NameLabel.AutoSize = true;
			this.NameLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.NameLabel.Location = new System.Drawing.Point(44, 15);
			this.NameLabel.Name = "NameLabel";
			this.NameLabel.Size = new System.Drawing.Size(47, 15);
			this.NameLabel.TabIndex = 58;
			this.NameLabel.Text = "Name :";
			this.NameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// CreditCheckBox
			// 
			this.CreditCheckBox.Location = new System.Drawing.Point(6, 10);
			this.CreditCheckBox.Name = "CreditCheckBox";
			this.CreditCheckBox.Size = new System.Drawing.Size(244, 18);
			this.CreditCheckBox.TabIndex = 3;
			this.CreditCheckBox.Text = "Credit (Amounts are by default negative)";
			// 
			// grbReportBy
			// 
			this.grbReportBy.Controls.Add(this.rdoEffective);
			this.grbReportBy.Controls.Add(this.rdoCapture);
			this.grbReportBy.Location = new System.Drawing.Point(92, 193);
			this.grbReportBy.Name = "grbReportBy";
			this.grbReportBy.Size = new System.Drawing.Size(260, 73);
			this.grbReportBy.TabIndex = 6;
			this.grbReportBy.TabStop = false;
			this.grbReportBy.Text = "Allocate to Dayend / Monthend using :";
			this.grbReportBy.Visible = false;
			// 
			// rdoEffective
			// 
			this.rdoEffective.AutoSize = true;
			this.rdoEffective.Location = new System.Drawing.Point(6, 19);
			this.rdoEffective.Name = "rdoEffective";
			this.rdoEffective.Size = new System.Drawing.Size(176, 19);
			this.rdoEffective.TabIndex = 7;
			this.rdoEffective.Text = "Effective date of transaction";
			// 
			// rdoCapture
			// 
			this.rdoCapture.AutoSize = true;
			this.rdoCapture.Location = new System.Drawing.Point(6, 42);
			this.rdoCapture.Name = "rdoCapture";
			this.rdoCapture.Size = new System.Drawing.Size(174, 19);
			this.rdoCapture.TabIndex = 8;
			this.rdoCapture.Text = "Capture date of transaction";
			this.rdoCapture.Visible = false;
			// 
			// RefundCheckBox
			// 
			this.RefundCheckBox.Location = new System.Drawing.Point(6, 34);
			this.RefundCheckBox.Name = "RefundCheckBox";
			this.RefundCheckBox.Size = new System.Drawing.Size(244, 18);
			this.RefundCheckBox.TabIndex = 5;
			this.RefundCheckBox.Text = "Refund (Will appear in the refund list)";
			// 
			// SulOkCancel
			// 
			this.SulOkCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.SulOkCancel.Changed = false;
			this.SulOkCancel.Location = new System.Drawing.Point(183, 376);
			this.SulOkCancel.Name = "SulOkCancel";
			this.SulOkCancel.Size = new System.Drawing.Size(170, 25);
			this.SulOkCancel.TabIndex = 9;
			// 
			// TaxComboBox
			// 
			this.TaxComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TaxComboBox.Enabled = false;
			this.TaxComboBox.FormattingEnabled = true;
			this.TaxComboBox.Location = new System.Drawing.Point(91, 67);
			this.TaxComboBox.Name = "TaxComboBox";
			this.TaxComboBox.Size = new System.Drawing.Size(121, 21);
			this.TaxComboBox.TabIndex = 61;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(27, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(62, 15);
			this.label1.TabIndex = 62;
			this.label1.Text = "Tax Type :";
			// 
			// TaxCheckBox
			// 
			this.TaxCheckBox.Location = new System.Drawing.Point(6, 55);
			this.TaxCheckBox.Name = "TaxCheckBox";
			this.TaxCheckBox.Size = new System.Drawing.Size(211, 34);
			this.TaxCheckBox.TabIndex = 4;
			this.TaxCheckBox.Text = "Taxed (Tax must be raised on amounts)";
			this.TaxCheckBox.CheckedChanged += new System.EventHandler(this.TaxCheckBox_CheckedChanged);
			// 
			// groupBoxCheckBoxes
			// 
			this.groupBoxCheckBoxes.Controls.Add(this.CreditCheckBox);
			this.groupBoxCheckBoxes.Controls.Add(this.TaxCheckBox);
			this.groupBoxCheckBoxes.Controls.Add(this.RefundCheckBox);
			this.groupBoxCheckBoxes.Location = new System.Drawing.Point(91, 94);
			this.groupBoxCheckBoxes.Name = "groupBoxCheckBoxes";
			this.groupBoxCheckBoxes.Size = new System.Drawing.Size(260, 99);
			this.groupBoxCheckBoxes.TabIndex = 63;
			this.groupBoxCheckBoxes.TabStop = false;
			// 
			// groupBoxESD
			// 
			this.groupBoxESD.Controls.Add(this.textBoxESDCode);
			this.groupBoxESD.Controls.Add(this.labelESDCode);
			this.groupBoxESD.Controls.Add(this.labelESDMeasureUnit);
			this.groupBoxESD.Controls.Add(this.ESDUnitsOfMeasureComboBox);
			this.groupBoxESD.Controls.Add(this.textBoxESDCategoryCode);
			this.groupBoxESD.Controls.Add(this.labelESDCategoryCode);
			this.groupBoxESD.Location = new System.Drawing.Point(55, 265);
			this.groupBoxESD.Name = "groupBoxESD";
			this.groupBoxESD.Size = new System.Drawing.Size(296, 105);
			this.groupBoxESD.TabIndex = 171;
			this.groupBoxESD.TabStop = false;
			this.groupBoxESD.Text = "ESD";
			// 
			// textBoxESDCode
			// 
			this.textBoxESDCode.Location = new System.Drawing.Point(140, 51);
			this.textBoxESDCode.Name = "textBoxESDCode";
			this.textBoxESDCode.Size = new System.Drawing.Size(145, 20);
			this.textBoxESDCode.TabIndex = 178;
			// 
			// labelESDCode
			// 
			this.labelESDCode.AutoSize = true;
			this.labelESDCode.BackColor = System.Drawing.Color.Transparent;
			this.labelESDCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelESDCode.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelESDCode.Location = new System.Drawing.Point(34, 54);
			this.labelESDCode.Name = "labelESDCode";
			this.labelESDCode.Size = new System.Drawing.Size(100, 17);
			this.labelESDCode.TabIndex = 177;
			this.labelESDCode.Text = "Service Code :";
			this.labelESDCode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelESDMeasureUnit
			// 
			this.labelESDMeasureUnit.AutoSize = true;
			this.labelESDMeasureUnit.BackColor = System.Drawing.Color.Transparent;
			this.labelESDMeasureUnit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelESDMeasureUnit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelESDMeasureUnit.Location = new System.Drawing.Point(3, 80);
			this.labelESDMeasureUnit.Name = "labelESDMeasureUnit";
			this.labelESDMeasureUnit.Size = new System.Drawing.Size(131, 17);
			this.labelESDMeasureUnit.TabIndex = 174;
			this.labelESDMeasureUnit.Text = "Measurement Unit :";
			this.labelESDMeasureUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ESDUnitsOfMeasureComboBox
			// 
			this.ESDUnitsOfMeasureComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ESDUnitsOfMeasureComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ESDUnitsOfMeasureComboBox.ItemHeight = 17;
			this.ESDUnitsOfMeasureComboBox.Location = new System.Drawing.Point(140, 77);
			this.ESDUnitsOfMeasureComboBox.Name = "ESDUnitsOfMeasureComboBox";
			this.ESDUnitsOfMeasureComboBox.Size = new System.Drawing.Size(145, 25);
			this.ESDUnitsOfMeasureComboBox.TabIndex = 173;
			// 
			// textBoxESDCategoryCode
			// 
			this.textBoxESDCategoryCode.Location = new System.Drawing.Point(140, 25);
			this.textBoxESDCategoryCode.Name = "textBoxESDCategoryCode";
			this.textBoxESDCategoryCode.Size = new System.Drawing.Size(145, 20);
			this.textBoxESDCategoryCode.TabIndex = 172;
			// 
			// labelESDCategoryCode
			// 
			this.labelESDCategoryCode.AutoSize = true;
			this.labelESDCategoryCode.BackColor = System.Drawing.Color.Transparent;
			this.labelESDCategoryCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelESDCategoryCode.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelESDCategoryCode.Location = new System.Drawing.Point(24, 25);
			this.labelESDCategoryCode.Name = "labelESDCategoryCode";
			this.labelESDCategoryCode.Size = new System.Drawing.Size(110, 17);
			this.labelESDCategoryCode.TabIndex = 171;
			this.labelESDCategoryCode.Text = "Category Code :";
			this.labelESDCategoryCode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// SuhExpenseTypes
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(370, 416);
			this.Controls.Add(this.groupBoxESD);
			this.Controls.Add(this.SulOkCancel);
			this.Controls.Add(this.groupBoxCheckBoxes);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.TaxComboBox);
			this.Controls.Add(this.grbReportBy);
			this.Controls.Add(this.DescTextBox);
			this.Controls.Add(this.NameTextBox);
			this.Controls.Add(this.DescLabel);
			this.Controls.Add(this.NameLabel);
			this.Controls.Add(this.IsActiveCheckBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(376, 451);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(376, 306);
			this.Name = "SuhExpenseTypes";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Expense Type";
			this.grbReportBy.ResumeLayout(false);
			this.grbReportBy.PerformLayout();
			this.groupBoxCheckBoxes.ResumeLayout(false);
			this.groupBoxESD.ResumeLayout(false);
			this.groupBoxESD.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#endregion

		#region Attribute Logic

		/// <summary>
		/// Each failed check shows a message and returns, leaving the dialog open with focus on the
		/// field at fault. Only a successful save, or a null record, reaches Close.
		/// </summary>
		private void doSave()
		{
			//object active?
			if (mExpenseType != null)
			{
				//valid data?
				if (mExpenseType.Name.Length <= 0)
				{
					MessageBox.Show(this, SdlResources.getValue("strMayNotEmpty"),
						SdlResources.getValue("strHExpType"));
					NameTextBox.Focus();
					return;
				}

				//valid data?
				if (mExpenseType.Description.Length <= 0)
				{
					MessageBox.Show(this, SdlResources.getValue("strDescNotEmpty"),
						SdlResources.getValue("strHExpType"));
					DescTextBox.Focus();
					return;
				}

				//taxed with a valid tax info selected?
				if (TaxComboBox.SelectedIndex == -1 && TaxCheckBox.Checked)
				{
					MessageBox.Show(this, "Please select a Tax Type.", SdlResources.getValue("strHExpType"));
					// Opens the drop-down so a tax can be picked straight away.
					TaxComboBox.DroppedDown = true;
					return;
				}

				//copy expense type settings to expense type instance
				mExpenseType.RepByEffDate = rdoEffective.Checked;
				// IsTaxable is taken from the box, and further down an empty tax selection, as
				// left by unchecking TaxCheckBox, stores TaxID -1.
				mExpenseType.IsTaxable = TaxCheckBox.Checked;
				mExpenseType.ESDCategoryCode = textBoxESDCategoryCode.Text;
				mExpenseType.ESDGoodsCode = textBoxESDCode.Text;
				mExpenseType.ESDIsService = true; //ALWAYS true for expense types.
				// If the combo text matches no Key, List.Find returns a default pair whose Value
				// is null, and that null is stored.
				if (SdlCache.Interfaces.ESDDeviceID == (Int32)ESDDevices.ePrinterSpoolDSICSID && mESDMeasureMents != null)
				{
					//match the measurement unit to its name
                    KeyValuePair<string, string> ESDMeasure = mESDMeasureMents.Find(

						delegate(KeyValuePair<string, string> M)
					{ return M.Key == ESDUnitsOfMeasureComboBox.Text; }
							);

					//apply unit
					mExpenseType.ESDMeasureUnit = ESDMeasure.Value;
				}
				else mExpenseType.ESDMeasureUnit = String.Empty;

				//drop down options were reset?
				if (TaxComboBox.SelectedIndex == -1)
					mExpenseType.TaxID = -1;

				//attempt to save to repository
				if (SdlDB.DBServer.SaveExpenseType(ref mExpenseType))
				{
					//reload from database
					SdlCache.ExpenseTypes = SdlDB.DBServer.LoadAllExpenseTypes();

					//add an activity
					SdlDB.DBServer.AddActivity(String.Format("User added new expense type named {0}",
						mExpenseType.Name), ActivityCategory.Data, -1, SdlCache.ActiveUserID);
				}
				else
				{
					// Returning keeps the form open with the current edits so the save can be
					// tried again.
					MessageBox.Show(this, "Could not save the expense type.", SdlResources.getValue("strHExpType"));
					return;
				}
			}

			//close window
			Close();
		}

		/// <summary>
		/// Closes the form without calling SaveExpenseType.
		/// </summary>
		private void doCancel()
		{
			//close window
			Close();
		}

		#endregion

		#region Control Logic

		#region Check Boxes

		/// <summary>
		/// TaxComboBox starts disabled in the designer and is enabled only here, when the box
		/// becomes checked.
		/// </summary>
		private void TaxCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			//should enable?
			if (TaxCheckBox.Checked)
				TaxComboBox.Enabled = true;

			//do not want to clear boxes for first time opened?
			else if(!mIgnore)
			{
				// Runs only while mIgnore is false, and clearing the selection makes doSave store
				// TaxID -1 for an untaxed record.
				TaxComboBox.Enabled = false;
				TaxComboBox.SelectedIndex = -1;
			}
		}

		#endregion

		#region Delegates

		/// <summary>
		/// Uses the same test as the inline predicate in doSave: a unit whose Key equals the
		/// combo's displayed text.
		/// </summary>
		private bool isSelectedESDMeasure(KeyValuePair<string, string> M)
		{ return M.Key == ESDUnitsOfMeasureComboBox.Text; }

		#endregion

		#endregion
	}
}
