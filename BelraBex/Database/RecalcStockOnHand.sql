-- The stock on hand of a product in a storage area: what is left of its lots.
DELETE FROM StockOnHand WHERE ProductID=@ProductID AND StorageAreaID=@StorageAreaID;
INSERT INTO StockOnHand (ProductID, StorageAreaID, UnitsOnHand)
SELECT @ProductID, @StorageAreaID, IFNULL(SUM(BalanceAvail), 0) FROM SdlGoodsOnHand WHERE ProductID=@ProductID AND StorageAreaID=@StorageAreaID;
