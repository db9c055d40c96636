-- The database of BelraBex and StandalonePOS (SQLite). Each table holds the columns the code reads and writes.

CREATE TABLE Sequences (SequenceKey TEXT PRIMARY KEY, LastValue INTEGER);

CREATE TABLE Venue (VenueID INTEGER PRIMARY KEY, Name TEXT, ExportPath TEXT, InterfaceUserID INTEGER, VATRegNo TEXT, EmailManager TEXT,
    Longitude TEXT, Latitude TEXT, CurrencyNumber INTEGER, CurrencySymbol TEXT, ActivateForeignCurrency BIT, InvoiceSummarisePackages BIT,
    InvoiceExclLevyFromPackage BIT, ShowSubTotals BIT, ShowSummary BIT, ConfPackagesSummariseBy INTEGER);

CREATE TABLE Interfaces (ESDStartDate DATETIME, ESDCurrency TEXT, ESDPosSerialNumber TEXT, ESDHostName TEXT, ESDPort INTEGER);

-- Stock
CREATE TABLE Products (ProductID INTEGER PRIMARY KEY, Name TEXT, Description TEXT, ProductTypeID INTEGER, SubCategoryID INTEGER,
    MeasurementTypeID INTEGER, MeasurementID INTEGER, SalesQuantity REAL, CostPrice REAL, IsActive BIT, CanBePurchased BIT,
    IsSmallProduct BIT, IsRecipe BIT, IsStockItem BIT, IsBulkProduct BIT);

CREATE TABLE ProductTypes (ProductTypeID INTEGER PRIMARY KEY, Name TEXT, ProductTypeType INTEGER);

CREATE TABLE Accounts (AccountID INTEGER PRIMARY KEY, Name TEXT, DefaultContactID INTEGER, VATRegNumber TEXT);

CREATE TABLE Contacts (ContactID INTEGER PRIMARY KEY, TelNumberWork TEXT, TelNumberCell TEXT);
