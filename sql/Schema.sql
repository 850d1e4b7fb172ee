-- Schema of the application database for SQL Server: tables and the stored procedures
-- that the masters call. Batches are split by lines that hold only GO.

CREATE TABLE dbo.UXAgency (
	AgenID int IDENTITY(1,1) PRIMARY KEY,
	InsuID int NULL,
	AgenInit char(3) NULL,
	AgenCode varchar(12) NOT NULL,
	AgenType smallint NULL,
	AgenName varchar(25) NOT NULL,
	AgenShorName varchar(15) NULL,
	LiceReneDate datetime NULL,
	ModiBy smallint NULL
)
GO

CREATE TABLE dbo.UXpolicy (
	PoliKey int IDENTITY(1,1) PRIMARY KEY,
	AgenID int NOT NULL
)
GO

CREATE TABLE dbo.UXCommBill (
	CommBillID int IDENTITY(1,1) PRIMARY KEY,
	BillCode varchar(12) NOT NULL,
	BillDate smalldatetime NULL,
	PaymPeriStarDate smalldatetime NULL,
	PaymPeriEndDate smalldatetime NULL,
	AgenID int NULL,
	FirsYearComm decimal(12,2) NULL,
	ReneComm decimal(12,2) NULL,
	BonuComm decimal(12,2) NULL,
	TopUpComm decimal(12,2) NULL,
	Recoveries decimal(12,2) NULL,
	ServTax decimal(12,2) NULL,
	TDS decimal(12,2) NULL,
	OtheDedu decimal(12,2) NULL,
	NettAmou decimal(12,2) NULL,
	ModeofPaym char(1) NULL,
	CheqNumb varchar(15) NULL,
	BankBran varchar(50) NULL,
	Remarks varchar(50) NULL,
	ModiBy smallint NULL
)
GO

CREATE TABLE dbo.UXCommReceived (
	CommRecID int IDENTITY(1,1) PRIMARY KEY,
	CommBillID int NOT NULL
)
GO

CREATE TABLE dbo.UXRider (
	RideID int IDENTITY(1,1) PRIMARY KEY,
	InsuID int NULL,
	RideName varchar(50) NOT NULL,
	RideShorName varchar(15) NULL
)
GO

CREATE TABLE dbo.UXUlipFund (
	FundID int IDENTITY(1,1) PRIMARY KEY,
	InsuID int NULL,
	FundName varchar(60) NOT NULL,
	FundShorName varchar(20) NULL,
	FundCate varchar(1) NULL,
	InceDate smalldatetime NULL
)
GO

-- Agency

CREATE PROCEDURE dbo.spAgencyGetKeyRows @OrderBy varchar(260)
AS
SELECT AgenID, AgenCode, AgenName FROM dbo.UXAgency
ORDER BY CASE WHEN @OrderBy = '[AgenCode]' THEN AgenCode END,
	CASE WHEN @OrderBy = '[AgenName]' THEN AgenName END,
	AgenID;
GO

CREATE PROCEDURE dbo.spGetAgencyRow @AgenID int
AS
SELECT * FROM dbo.UXAgency WHERE AgenID = @AgenID;
GO

CREATE PROCEDURE dbo.spSaveAgency @InsuID int, @AgenInit char(3), @AgenCode varchar(12), @AgenType smallint,
	@AgenName varchar(25), @AgenShorName varchar(15), @LiceReneDate datetime, @ModiBy smallint, @AgenID int
AS
UPDATE dbo.UXAgency SET InsuID = @InsuID, AgenInit = @AgenInit, AgenCode = @AgenCode, AgenType = @AgenType,
	AgenName = @AgenName, AgenShorName = @AgenShorName, LiceReneDate = @LiceReneDate, ModiBy = @ModiBy
WHERE AgenID = @AgenID;
INSERT INTO dbo.UXAgency (InsuID, AgenInit, AgenCode, AgenType, AgenName, AgenShorName, LiceReneDate, ModiBy)
SELECT @InsuID, @AgenInit, @AgenCode, @AgenType, @AgenName, @AgenShorName, @LiceReneDate, @ModiBy
WHERE NOT EXISTS (SELECT 1 FROM dbo.UXAgency WHERE AgenID = @AgenID);
GO

CREATE PROCEDURE dbo.spAgencyDelete @AgenID int
AS
DELETE FROM dbo.UXAgency WHERE AgenID = @AgenID;
GO

-- Commission bill

CREATE PROCEDURE dbo.spCommBillGetKeyRows @OrderBy varchar(260)
AS
SELECT CommBillID, BillCode, BillDate FROM dbo.UXCommBill
ORDER BY CASE WHEN @OrderBy = '[BillCode]' THEN BillCode END,
	CASE WHEN @OrderBy = '[BillDate]' THEN BillDate END,
	CommBillID;
GO

CREATE PROCEDURE dbo.spCommBillGetRow @CommBillID int
AS
SELECT * FROM dbo.UXCommBill WHERE CommBillID = @CommBillID;
GO

CREATE PROCEDURE dbo.spCommBillSave @BillCode varchar(12), @BillDate smalldatetime, @PaymPeriStarDate smalldatetime,
	@PaymPeriEndDate smalldatetime, @AgenID int, @FirsYearComm decimal(12,2), @ReneComm decimal(12,2),
	@BonuComm decimal(12,2), @TopUpComm decimal(12,2), @Recoveries decimal(12,2), @ServTax decimal(12,2),
	@TDS decimal(12,2), @OtheDedu decimal(12,2), @NettAmou decimal(12,2), @ModeofPaym char(1),
	@CheqNumb varchar(15), @BankBran varchar(50), @Remarks varchar(50), @ModiBy smallint, @CommBillID int
AS
UPDATE dbo.UXCommBill SET BillCode = @BillCode, BillDate = @BillDate, PaymPeriStarDate = @PaymPeriStarDate,
	PaymPeriEndDate = @PaymPeriEndDate, AgenID = @AgenID, FirsYearComm = @FirsYearComm, ReneComm = @ReneComm,
	BonuComm = @BonuComm, TopUpComm = @TopUpComm, Recoveries = @Recoveries, ServTax = @ServTax, TDS = @TDS,
	OtheDedu = @OtheDedu, NettAmou = @NettAmou, ModeofPaym = @ModeofPaym, CheqNumb = @CheqNumb,
	BankBran = @BankBran, Remarks = @Remarks, ModiBy = @ModiBy
WHERE CommBillID = @CommBillID;
INSERT INTO dbo.UXCommBill (BillCode, BillDate, PaymPeriStarDate, PaymPeriEndDate, AgenID, FirsYearComm, ReneComm,
	BonuComm, TopUpComm, Recoveries, ServTax, TDS, OtheDedu, NettAmou, ModeofPaym, CheqNumb, BankBran, Remarks, ModiBy)
SELECT @BillCode, @BillDate, @PaymPeriStarDate, @PaymPeriEndDate, @AgenID, @FirsYearComm, @ReneComm,
	@BonuComm, @TopUpComm, @Recoveries, @ServTax, @TDS, @OtheDedu, @NettAmou, @ModeofPaym, @CheqNumb, @BankBran, @Remarks, @ModiBy
WHERE NOT EXISTS (SELECT 1 FROM dbo.UXCommBill WHERE CommBillID = @CommBillID);
GO

CREATE PROCEDURE dbo.spCommBillDelete @CommBillID int
AS
DELETE FROM dbo.UXCommBill WHERE CommBillID = @CommBillID;
GO

-- Rider

CREATE PROCEDURE dbo.spRiderGetKeyRows @OrderBy varchar(260)
AS
SELECT RideID, RideName FROM dbo.UXRider
ORDER BY CASE WHEN @OrderBy = '[RideName]' THEN RideName END,
	RideID;
GO

CREATE PROCEDURE dbo.spRiderGetRow @RideID int
AS
SELECT * FROM dbo.UXRider WHERE RideID = @RideID;
GO

CREATE PROCEDURE dbo.spRiderSave @InsuID int, @RideName varchar(50), @RideShorName varchar(15), @RideID int
AS
UPDATE dbo.UXRider SET InsuID = @InsuID, RideName = @RideName, RideShorName = @RideShorName
WHERE RideID = @RideID;
INSERT INTO dbo.UXRider (InsuID, RideName, RideShorName)
SELECT @InsuID, @RideName, @RideShorName
WHERE NOT EXISTS (SELECT 1 FROM dbo.UXRider WHERE RideID = @RideID);
GO

CREATE PROCEDURE dbo.spRiderDelete @RideID int
AS
DELETE FROM dbo.UXRider WHERE RideID = @RideID;
GO

-- ULIP fund

CREATE PROCEDURE dbo.spUlipFundGetKeyRow @OrderBy varchar(260)
AS
SELECT FundID, FundName FROM dbo.UXUlipFund
ORDER BY CASE WHEN @OrderBy = '[FundName]' THEN FundName END,
	FundID;
GO

CREATE PROCEDURE dbo.spUlipFundGetRow @FundID int
AS
SELECT * FROM dbo.UXUlipFund WHERE FundID = @FundID;
GO

CREATE PROCEDURE dbo.spUlipFundSave @InsurerID int, @FundName varchar(60), @FundShortName varchar(20),
	@FundCate varchar(1), @InceDate smalldatetime, @FundID int
AS
UPDATE dbo.UXUlipFund SET InsuID = @InsurerID, FundName = @FundName, FundShorName = @FundShortName,
	FundCate = @FundCate, InceDate = @InceDate
WHERE FundID = @FundID;
INSERT INTO dbo.UXUlipFund (InsuID, FundName, FundShorName, FundCate, InceDate)
SELECT @InsurerID, @FundName, @FundShortName, @FundCate, @InceDate
WHERE NOT EXISTS (SELECT 1 FROM dbo.UXUlipFund WHERE FundID = @FundID);
GO

CREATE PROCEDURE dbo.spUlipFundDelete @FundID int
AS
DELETE FROM dbo.UXUlipFund WHERE FundID = @FundID;
GO
