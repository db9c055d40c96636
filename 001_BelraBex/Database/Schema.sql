-- The database of BelraBex and StandalonePOS (SQLite). Each table holds the columns the code reads and writes.

CREATE TABLE Sequences (SequenceKey TEXT PRIMARY KEY, LastValue INTEGER);

CREATE TABLE Venue (VenueID INTEGER PRIMARY KEY, Name TEXT, ExportPath TEXT, InterfaceUserID INTEGER, VATRegNo TEXT, EmailManager TEXT,
    Longitude TEXT, Latitude TEXT, CurrencyNumber INTEGER, CurrencySymbol TEXT, ActivateForeignCurrency BIT, InvoiceSummarisePackages BIT,
    InvoiceExclLevyFromPackage BIT, ShowSubTotals BIT, ShowSummary BIT, ConfPackagesSummariseBy INTEGER);

CREATE TABLE Interfaces (ESDStartDate DATETIME, ESDCurrency TEXT, ESDPosSerialNumber TEXT, ESDHostName TEXT, ESDPort INTEGER);

-- Online ordering
CREATE TABLE OnlineOrderingSupportedAreas (Countries TEXT, Provinces TEXT, Cities TEXT, Suburbs TEXT);
