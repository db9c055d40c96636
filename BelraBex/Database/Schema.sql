-- The database of BelraBex and StandalonePOS (SQLite). Each table holds the columns the code reads and writes.

CREATE TABLE Sequences (SequenceKey TEXT PRIMARY KEY, LastValue INTEGER);

CREATE TABLE Venue (VenueID INTEGER PRIMARY KEY, Name TEXT, ExportPath TEXT, InterfaceUserID INTEGER, VATRegNo TEXT, EmailManager TEXT,
    Longitude TEXT, Latitude TEXT, CurrencyNumber INTEGER, CurrencySymbol TEXT, ActivateForeignCurrency BIT, InvoiceSummarisePackages BIT,
    InvoiceExclLevyFromPackage BIT, ShowSubTotals BIT, ShowSummary BIT, ConfPackagesSummariseBy INTEGER, PDFTemplate INTEGER);

CREATE TABLE Interfaces (ESDStartDate DATETIME, ESDCurrency TEXT, ESDPosSerialNumber TEXT, ESDHostName TEXT, ESDPort INTEGER);

-- Online ordering
CREATE TABLE OnlineOrderingSupportedAreas (Countries TEXT, Provinces TEXT, Cities TEXT, Suburbs TEXT);

-- POS slip queue
CREATE TABLE SlipQueue (QueueID INTEGER PRIMARY KEY, PosTabID INTEGER, UserID INTEGER, POSTerminalID INTEGER, SlipType INTEGER, DateQueued DATETIME,
    TransactionIDs TEXT, CashupID INTEGER, ReservationID INTEGER, AccountName TEXT, RoomName TEXT, PrintRaw BIT, UserFirstName TEXT, UserLastName TEXT,
    SupervisorID INTEGER, ShowDeletedTables BIT, InvoiceID INTEGER, FailureReason TEXT, ProductsPerPrinterList TEXT, OrderItems TEXT, IsVoid BIT, IsCashDrawer BIT);

CREATE TABLE POSTerminals (POSTerminalID INTEGER PRIMARY KEY, Printer TEXT);

CREATE TABLE Users (UserID INTEGER PRIMARY KEY, FirstName TEXT, LastName TEXT);

CREATE TABLE PosTabs (PosTabID INTEGER PRIMARY KEY, TabName TEXT);

CREATE TABLE TabTransactions (TransactionID INTEGER PRIMARY KEY, PosTabID INTEGER, Description TEXT, Quantity REAL, Amount REAL);

CREATE TABLE Cashups (CashupID INTEGER PRIMARY KEY, Cash REAL, Card REAL, Account REAL, Payouts REAL);

CREATE TABLE Payouts (TransactionID INTEGER PRIMARY KEY, UserID INTEGER, DateCreated DATETIME, Amount REAL, PayoutReason TEXT);

-- Stock
CREATE TABLE Products (ProductID INTEGER PRIMARY KEY, Name TEXT, Description TEXT, ProductTypeID INTEGER, SubCategoryID INTEGER,
    MeasurementTypeID INTEGER, MeasurementID INTEGER, SalesQuantity REAL, CostPrice REAL, IsActive BIT, CanBePurchased BIT,
    IsSmallProduct BIT, IsRecipe BIT, IsStockItem BIT, IsBulkProduct BIT, Price REAL, NeverSold BIT, ESDIsService BIT,
    ESDGoodsCode TEXT, ESDMeasureUnit TEXT, ESDCategoryCode TEXT, ESDName TEXT);

CREATE TABLE ProductTypes (ProductTypeID INTEGER PRIMARY KEY, Name TEXT, ProductTypeType INTEGER);

CREATE TABLE Accounts (AccountID INTEGER PRIMARY KEY, Name TEXT, DefaultContactID INTEGER, VATRegNumber TEXT);

CREATE TABLE Contacts (ContactID INTEGER PRIMARY KEY, TelNumberWork TEXT, TelNumberCell TEXT);

CREATE TABLE ProductVolumes (VolumeID INTEGER PRIMARY KEY, Name TEXT);

CREATE TABLE ProductWeights (WeightID INTEGER PRIMARY KEY, Name TEXT);

CREATE TABLE StorageAreas (StorageAreaID INTEGER PRIMARY KEY, Name TEXT);

CREATE TABLE ActivityLog (ActivityDate DATETIME, Text TEXT, Category INTEGER, ID INTEGER, UserID INTEGER);

CREATE TABLE StockOnHand (ProductID INTEGER, StorageAreaID INTEGER, UnitsOnHand REAL);

-- the column order is that of PurchaseOrderHandler's INSERT without a column list
CREATE TABLE GarletorPurchaseOrderHeader (OrderNumber TEXT, InternalOrderNumber TEXT, CaptureDateTime DATETIME, DeliveryDateTime DATETIME,
    TaxPercent REAL, DiscountAmount REAL, DiscountInclTax BIT, DeliveryCost REAL, DeliveryCostInclTax BIT, VenueAccountName TEXT,
    SupplierID INTEGER, SupplierContactID INTEGER, SupplierContacTelNo TEXT, SupplierContacCellNo TEXT, UserID INTEGER,
    CompletedIndicator INTEGER, TotalAmount REAL, TotalTax REAL, StorageAreaID INTEGER, PurchaseOrderHeaderID INTEGER, TotalOrderAmount REAL);

CREATE TABLE GarletorPurchaseOrderDetail (GoodsID INTEGER, OrderNumber TEXT, ProductID INTEGER, MeasurementID INTEGER, UnitsOrdered REAL,
    UnitsReceived REAL, PriceIncl REAL, DateTimeRecieved DATETIME, EmployeeID INTEGER, IsCancelled BIT, DateTimeCancelled DATETIME,
    CancelledEmployeeID INTEGER, Remarks TEXT, ExcludeVat BIT);

CREATE TABLE SdlGoodsReceivedHeader (GoodsReceivedHeaderID INTEGER, OrderNumber TEXT, InvoiceNumber TEXT, SupplierID INTEGER,
    VenueAccountNumber TEXT, DateTimeReceived DATETIME, ReceivingUserID INTEGER, StorageAreaID INTEGER, InvoiceTaxPerc REAL,
    DiscountAmount REAL, DiscountIncTax BIT, DeliveryCost REAL, InvoiceInclTax BIT, DeliveryCostInclTax BIT, DeliveryCostTaxAmount REAL,
    CurrencyNumber INTEGER, ForeignRate REAL, SupplierContactID INTEGER, SupplierContactTelNo TEXT, SupplierContactCellNo TEXT,
    InvoiceAmount REAL, InvTaxTotal REAL, ESDDatePosted DATETIME);

CREATE TABLE SdlGoodsReceivedDetail (GoodsID INTEGER, OrderNumber TEXT, ProductID INTEGER, NumUnitsReceived REAL, UnitPrice REAL,
    TaxPerc REAL, TotUnitsReceived REAL, MeasurementID INTEGER, GoodsOnHand REAL, Discount REAL, CategoryID INTEGER,
    SubCategoryID INTEGER, NumUnitsReturned REAL);

CREATE TABLE SdlGoodsReturnedDetail (ReturnID INTEGER, GoodsID INTEGER, OrderNumber TEXT, ProductID INTEGER, NumUnitsReturned REAL,
    UnitPrice REAL, TaxPerc REAL, TotUnitsReturned REAL, MeasurementID INTEGER, GoodsOnHand REAL, DateReturned DATETIME, StorageAreaID INTEGER);

-- stock lots in storage areas; BalanceAvail is what is left of a lot (negative: taken off)
CREATE TABLE SdlGoodsOnHand (GoodsID INTEGER, OrderNumber TEXT, ProductID INTEGER, StorageAreaID INTEGER, NumUnitsReceived REAL,
    UnitPrice REAL, TaxPerc REAL, DateTimeReceived DATETIME, ReceivingUserID INTEGER, BalanceAvail REAL);

-- Documents
CREATE TABLE RateNames (RateNameID INTEGER PRIMARY KEY, IsPackage BIT, PackageDetails TEXT);
CREATE TABLE MonthRates (RateNameID INTEGER, Month INTEGER, Year INTEGER, ProductID INTEGER, ProductTypeID INTEGER, InvoiceDescription TEXT);
CREATE TABLE Levies (LevyID INTEGER PRIMARY KEY, Name TEXT, AmountType INTEGER, Amount REAL, ESDTaxCategoryCode TEXT);
CREATE TABLE Taxes (TaxID INTEGER PRIMARY KEY, Name TEXT, IsDefault BIT, Percentage REAL, ESDTaxCategoryCode TEXT);
CREATE TABLE CurrencyCodes (Number INTEGER PRIMARY KEY, Code TEXT);
CREATE TABLE ExchangeRates (ReservationID INTEGER, CurrencyNumber INTEGER, ExchangeRate REAL);

-- EFRIS
-- an invoice or a credit note (IsCreditNote, against OriginalInvoiceID) and what the fiscal device returned for it
CREATE TABLE Invoices (InvoiceID INTEGER PRIMARY KEY, UserID INTEGER, IssueDate DATETIME, IsCreditNote BIT, OriginalInvoiceID INTEGER,
    BuyerTPIN TEXT, BuyerRegName TEXT, BuyerAddress TEXT, BuyerType INTEGER, ESDPrinted BIT, ESDInvoiceCode TEXT, ESDInvoiceNumber TEXT,
    ESDAntifakeCode TEXT, ESDQRCode TEXT, ESDReferenceNo TEXT, ESDTransactionID INTEGER);
CREATE TABLE Transactions (TransactionID INTEGER PRIMARY KEY, InvoiceID INTEGER, ProductID INTEGER, ExpenseTypeID INTEGER, PaymentTypeID INTEGER,
    LevyID INTEGER, LevySource_TransactionID INTEGER, ReservationID INTEGER, Amount REAL, AmountInclLevies REAL, UnitPrice REAL, Quantity INTEGER,
    Comments TEXT, Tax1ID INTEGER, Tax1 REAL, Tax1Perc REAL);
CREATE TABLE ExpenseTypes (ExpenseTypeID INTEGER PRIMARY KEY, Name TEXT, ESDIsService BIT, ESDGoodsCode TEXT, ESDMeasureUnit TEXT,
    ESDCategoryCode TEXT, ESDName TEXT);
