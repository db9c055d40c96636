-- The database of BelraBex and StandalonePOS (SQLite). Each table holds the columns the code reads and writes.

CREATE TABLE Sequences (SequenceKey TEXT PRIMARY KEY, LastValue INTEGER);

CREATE TABLE Venue (VenueID INTEGER PRIMARY KEY, Name TEXT, ExportPath TEXT, InterfaceUserID INTEGER, VATRegNo TEXT, EmailManager TEXT,
    Longitude TEXT, Latitude TEXT, CurrencyNumber INTEGER, CurrencySymbol TEXT, ActivateForeignCurrency BIT, InvoiceSummarisePackages BIT,
    InvoiceExclLevyFromPackage BIT, ShowSubTotals BIT, ShowSummary BIT, ConfPackagesSummariseBy INTEGER);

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
