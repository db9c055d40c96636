-- A new internal order number: PO1, PO2, ...
INSERT OR IGNORE INTO Sequences (SequenceKey, LastValue) VALUES ('InternalOrderNumber', 0);
UPDATE Sequences SET LastValue = LastValue + 1 WHERE SequenceKey='InternalOrderNumber';
SELECT 'PO' || LastValue FROM Sequences WHERE SequenceKey='InternalOrderNumber';
