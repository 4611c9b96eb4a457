-- Stand-in for the business system's SQL Server database, as far as the two services touch it,
-- for PostgreSQL: the tables they read and write and the _jumpTrack procedures they call, each a
-- function that stubs/SqlServer/TdsServer calls by name with the parameters named as the code
-- passes them (case folds as usual, the @ dropped).

CREATE TABLE CoRegValues (Name text PRIMARY KEY, Value text);

CREATE TABLE SalesOrderConfigurations (ConfigName text PRIMARY KEY, Description text);

CREATE TABLE SalesOrders (
    SONumber text PRIMARY KEY,
    DeliveryID text NOT NULL UNIQUE,
    Status text NOT NULL,
    ShipMethod text, BranchNumber text, ReqDate date,
    CustomerNumber text, CustomerName text,
    ShipToAddress1 text, ShipToAddress2 text, ShipToAddress3 text,
    ShipToCity text, ShipToState text, ShipToZip text,
    PONumber text, DeliveryType text, Configuration text,
    JumpTrackID text, SentDate timestamp, SentBy text, JTVersion text);

CREATE TABLE SalesOrderLines (
    SONumber text NOT NULL REFERENCES SalesOrders,
    LineNumber int NOT NULL,
    Item text NOT NULL, Description text, UOM text,
    Quantity int NOT NULL, SerialNumber text,
    PRIMARY KEY (SONumber, LineNumber));

CREATE TABLE Attachments (
    DBFileID serial PRIMARY KEY,
    FilePath text, FileName text, Description text, MimeType text,
    LinkTypeName text, LinkID text, FileSize bigint,
    CreatedBy text, CreatedDate timestamp NOT NULL DEFAULT now());

CREATE SCHEMA _jumpTrack;

CREATE TABLE _jumpTrack.IntegrateLog (
    LogID serial PRIMARY KEY, LogDate timestamp NOT NULL DEFAULT now(),
    LogType text, LogEvent text, LogSource text, LogMessage1 text, LogMessage2 text,
    JTVersion text, APILogID int);

CREATE TABLE _jumpTrack.APILog (
    APILogID serial PRIMARY KEY, LogDate timestamp NOT NULL DEFAULT now(),
    Source text, Url text, Method text, StatusCode text, StatusText text,
    Body text, ResponseText text, ErrorMessage text);

CREATE TABLE _jumpTrack.StopResponseLog (
    StopLogID serial PRIMARY KEY, LogDate timestamp NOT NULL DEFAULT now(),
    BatchID bigint NOT NULL, SignedBy text, SignedDate text, ImageUrl text,
    OrderNumber text, PONumber text, Status text, Note text, DriverPhotoUrl text,
    QtyTarget int, QtyDelivered int, Item text, SerialNumber text, PartialReason text);

CREATE FUNCTION _jumpTrack.fn_ValidateConfig(app text, config text) RETURNS int
LANGUAGE sql AS $$
    SELECT CASE WHEN EXISTS (SELECT 1 FROM SalesOrderConfigurations WHERE ConfigName = config) THEN 1 ELSE 0 END
$$;

CREATE FUNCTION _jumpTrack.cujumpTrackInsertIntegrateLog(LogType text, LogEvent text, LogSource text,
    LogMessage1 text, LogMessage2 text, JTVersion text, APILogID int) RETURNS void
LANGUAGE sql AS $$
    INSERT INTO _jumpTrack.IntegrateLog (LogType, LogEvent, LogSource, LogMessage1, LogMessage2, JTVersion, APILogID)
    VALUES (LogType, LogEvent, LogSource, LogMessage1, LogMessage2, JTVersion, NULLIF(APILogID, 0))
$$;

CREATE FUNCTION _jumpTrack.InsertAPI_Log(Source text, Url text, Method text, StatusCode text, StatusText text,
    Body text, ResponseText text, ErrorMessage text, OUT APILogID int)
LANGUAGE sql AS $$
    INSERT INTO _jumpTrack.APILog (Source, Url, Method, StatusCode, StatusText, Body, ResponseText, ErrorMessage)
    VALUES (Source, Url, Method, StatusCode, StatusText, Body, ResponseText, ErrorMessage)
    RETURNING APILogID
$$;

CREATE FUNCTION _jumpTrack.InsertAttachment(FilePath text, FileName text, Description text, MimeType text,
    LinkTypeName text, DeliveryID text, EAUserID text, FileSize bigint) RETURNS TABLE (DBFileID int)
LANGUAGE sql AS $$
    INSERT INTO Attachments (FilePath, FileName, Description, MimeType, LinkTypeName, LinkID, FileSize, CreatedBy)
    SELECT FilePath, FileName, Description, MimeType, LinkTypeName,
           (SELECT s.SONumber FROM SalesOrders s WHERE s.DeliveryID = InsertAttachment.DeliveryID), FileSize, EAUserID
    RETURNING Attachments.DBFileID
$$;

CREATE FUNCTION _jumpTrack.cuJumpTrack_GetSalesOrdersToSendToJumpTrack(ReadyStatus text, JTVersion text)
RETURNS TABLE (SONumber text, ID text, ShipMethod text, BranchNumber text, CurrentSystemDate text,
    NextBusinessDate text, ReqDate text, CustomerNumber text, CustomerName text, ShipToAddress1 text,
    ShipToAddress2 text, ShipToAddress3 text, ShipToCity text, ShipToState text, ShipToZip text,
    DeliveryType text, PONumber text)
LANGUAGE sql AS $$
    SELECT s.SONumber, s.DeliveryID, s.ShipMethod, s.BranchNumber, to_char(current_date, 'YYYY-MM-DD'),
           to_char(current_date + CASE extract(isodow FROM current_date) WHEN 5 THEN 3 WHEN 6 THEN 2 ELSE 1 END, 'YYYY-MM-DD'),
           to_char(s.ReqDate, 'YYYY-MM-DD'), s.CustomerNumber, s.CustomerName, s.ShipToAddress1,
           s.ShipToAddress2, s.ShipToAddress3, s.ShipToCity, s.ShipToState, s.ShipToZip,
           s.DeliveryType, s.PONumber
    FROM SalesOrders s
    WHERE s.Status = ReadyStatus AND s.JumpTrackID IS NULL
    ORDER BY s.SONumber
$$;

CREATE FUNCTION _jumpTrack.cujumpTrack_GetSalesOrderDetailsToSendTojumpTrack(SoNumber text)
RETURNS TABLE (BinQuantity int, Description text, Item text, UOM text, SerialNumber text)
LANGUAGE sql AS $$
    SELECT l.Quantity, l.Description, l.Item, l.UOM, l.SerialNumber
    FROM SalesOrderLines l
    WHERE l.SONumber = cujumpTrack_GetSalesOrderDetailsToSendTojumpTrack.SoNumber
    ORDER BY l.LineNumber
$$;

CREATE FUNCTION _jumpTrack.cuJumpTrackUpdateSent(OrderNumber text, JumpTrackID text, RequestedDate timestamp,
    UserID text, TrackingConfig text, JTVersion text) RETURNS void
LANGUAGE sql AS $$
    UPDATE SalesOrders
    SET JumpTrackID = cuJumpTrackUpdateSent.JumpTrackID, SentDate = RequestedDate, SentBy = UserID,
        Configuration = TrackingConfig, JTVersion = cuJumpTrackUpdateSent.JTVersion
    WHERE SONumber = OrderNumber
$$;

CREATE FUNCTION _jumpTrack.cuJumpTrack_GetSalesOrdersSentToJumpTrack(ReadyStatus text, PartialStatus text, RefusedStatus text)
RETURNS TABLE (ID text)
LANGUAGE sql AS $$
    SELECT s.JumpTrackID FROM SalesOrders s
    WHERE s.JumpTrackID IS NOT NULL AND s.Status IN (ReadyStatus, PartialStatus, RefusedStatus)
    ORDER BY s.SONumber
$$;

CREATE FUNCTION _jumpTrack.cujumpTrackInsertStopResponseLog(BatchID bigint, SignedBy text, SignedDate text,
    ImageUrl text, OrderNumber text, PONumber text, Status text, Note text, DriverPhotoUrl text,
    QtyTarget int, QtyDelivered int, Item text, SerialNumber text, PartialReason text) RETURNS void
LANGUAGE sql AS $$
    INSERT INTO _jumpTrack.StopResponseLog (BatchID, SignedBy, SignedDate, ImageUrl, OrderNumber, PONumber, Status,
        Note, DriverPhotoUrl, QtyTarget, QtyDelivered, Item, SerialNumber, PartialReason)
    VALUES (BatchID, SignedBy, SignedDate, ImageUrl, OrderNumber, PONumber, Status,
        Note, DriverPhotoUrl, QtyTarget, QtyDelivered, Item, SerialNumber, PartialReason)
$$;

CREATE FUNCTION _jumpTrack.cujumpTrack_UpdateOrders(BatchID bigint, PartialStatus text, RefusedStatus text,
    CompletedStatus text, JTVersion text) RETURNS void
LANGUAGE sql AS $$
    UPDATE SalesOrders s
    SET Status = CASE WHEN b.Delivered = 0 THEN RefusedStatus
                      WHEN b.Delivered < b.Target THEN PartialStatus
                      ELSE CompletedStatus END,
        JTVersion = cujumpTrack_UpdateOrders.JTVersion
    FROM (SELECT OrderNumber, sum(QtyTarget) AS Target, sum(QtyDelivered) AS Delivered
          FROM _jumpTrack.StopResponseLog
          WHERE StopResponseLog.BatchID = cujumpTrack_UpdateOrders.BatchID
          GROUP BY OrderNumber) b
    WHERE s.DeliveryID = b.OrderNumber
$$;

CREATE FUNCTION _jumpTrack.TrimLogs() RETURNS void
LANGUAGE sql AS $$
    DELETE FROM _jumpTrack.IntegrateLog WHERE LogDate < now() - interval '90 days';
    DELETE FROM _jumpTrack.APILog WHERE LogDate < now() - interval '90 days';
    DELETE FROM _jumpTrack.StopResponseLog WHERE LogDate < now() - interval '90 days';
$$;

-- The business data the services start from: the attachment folder (set by stubs/SqlServer/start)
-- and the sales-order configuration named in the services' DefaultSOConfig.
INSERT INTO CoRegValues (Name, Value) VALUES ('DBFilesLocationPath', '');
INSERT INTO SalesOrderConfigurations (ConfigName, Description) VALUES ('JumpTrack', 'Orders tracked by JumpTrack');
