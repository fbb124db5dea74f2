-- Elnolia database for the MariaDB stand-in of SQL Server: load it into a database named dbo.
CREATE FUNCTION SYSUTCDATETIME() RETURNS DATETIME(6) NOT DETERMINISTIC RETURN UTC_TIMESTAMP(6);

CREATE TABLE Ranks(RankId INT PRIMARY KEY, RankName VARCHAR(50) NOT NULL);
CREATE TABLE Plans(PlanId INT AUTO_INCREMENT PRIMARY KEY, PlanName VARCHAR(50) NOT NULL,
  Amount DECIMAL(18,2) NOT NULL, RankId INT NOT NULL REFERENCES Ranks(RankId));
CREATE TABLE Users(UserCode CHAR(8) PRIMARY KEY, SponsorCode CHAR(8) NULL REFERENCES Users(UserCode),
  FullName VARCHAR(100) NOT NULL, Email VARCHAR(150) NOT NULL, Mobile VARCHAR(20) NOT NULL,
  PasswordHash VARCHAR(100) NOT NULL, RoleName VARCHAR(10) NOT NULL, IsActive BOOLEAN NOT NULL DEFAULT 1,
  PlanId INT NULL REFERENCES Plans(PlanId), ActivatedAt DATETIME(6) NULL,
  CreatedAt DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6), INDEX(SponsorCode));
CREATE TABLE UserRanks(UserCode CHAR(8) PRIMARY KEY REFERENCES Users(UserCode), RankId INT NOT NULL REFERENCES Ranks(RankId));
CREATE TABLE Wallets(UserCode CHAR(8) PRIMARY KEY REFERENCES Users(UserCode), AvailableBalance DECIMAL(18,2) NOT NULL DEFAULT 0);
CREATE TABLE WalletLedger(LedgerId BIGINT AUTO_INCREMENT PRIMARY KEY, UserCode CHAR(8) NOT NULL REFERENCES Users(UserCode),
  Amount DECIMAL(18,2) NOT NULL, EntryType VARCHAR(20) NOT NULL, Reason VARCHAR(250) NULL, CreatedBy CHAR(8) NULL,
  CreatedAt DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6), INDEX(UserCode));
CREATE TABLE Deposits(DepositId BIGINT AUTO_INCREMENT PRIMARY KEY, UserCode CHAR(8) NOT NULL REFERENCES Users(UserCode),
  Amount DECIMAL(18,2) NOT NULL, TransactionId VARCHAR(100) NULL, ScreenshotPath VARCHAR(260) NULL,
  Status VARCHAR(10) NOT NULL DEFAULT 'Pending', ReviewedBy CHAR(8) NULL, ReviewNote VARCHAR(250) NULL,
  ReviewedAt DATETIME(6) NULL, CreatedAt DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6), INDEX(UserCode));
CREATE TABLE Withdrawals(WithdrawalId BIGINT AUTO_INCREMENT PRIMARY KEY, UserCode CHAR(8) NOT NULL REFERENCES Users(UserCode),
  Amount DECIMAL(18,2) NOT NULL, RoyaltyCharge DECIMAL(18,2) NOT NULL, NetPayable DECIMAL(18,2) NOT NULL, Remarks VARCHAR(250) NULL,
  Status VARCHAR(10) NOT NULL DEFAULT 'Pending', ReviewedBy CHAR(8) NULL, ReviewNote VARCHAR(250) NULL,
  ReviewedAt DATETIME(6) NULL, CreatedAt DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6), INDEX(UserCode));
CREATE TABLE DepositAccounts(DepositAccountId INT AUTO_INCREMENT PRIMARY KEY, DisplayName VARCHAR(100) NOT NULL,
  UpiId VARCHAR(100) NULL, QrImagePath VARCHAR(260) NULL, AccountHolder VARCHAR(100) NULL, BankName VARCHAR(100) NULL,
  AccountNumber VARCHAR(40) NULL, IFSC VARCHAR(20) NULL, BranchName VARCHAR(100) NULL, IsActive BOOLEAN NOT NULL DEFAULT 1,
  UpdatedBy CHAR(8) NULL, UpdatedAt DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6));
CREATE TABLE MemberKycDocuments(KycDocumentId BIGINT AUTO_INCREMENT PRIMARY KEY, UserCode CHAR(8) NOT NULL REFERENCES Users(UserCode),
  Category VARCHAR(20) NOT NULL, DocumentType VARCHAR(50) NOT NULL, FrontFilePath VARCHAR(260) NOT NULL,
  BackFilePath VARCHAR(260) NULL, Status VARCHAR(10) NOT NULL DEFAULT 'Pending',
  CreatedAt DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6), INDEX(UserCode));
CREATE TABLE RoyaltyCashWallet(PoolId INT PRIMARY KEY, Balance DECIMAL(18,2) NOT NULL DEFAULT 0);
CREATE TABLE RoyaltyCashLedger(LedgerId BIGINT AUTO_INCREMENT PRIMARY KEY, PoolId INT NOT NULL REFERENCES RoyaltyCashWallet(PoolId),
  Amount DECIMAL(18,2) NOT NULL, EntryType VARCHAR(20) NOT NULL, Note VARCHAR(250) NULL, CreatedBy CHAR(8) NULL,
  CreatedAt DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6));

INSERT Ranks VALUES(1,'Starter'),(2,'Spartan');
INSERT Plans(PlanId,PlanName,Amount,RankId) VALUES(1,'Starter',1000,1),(2,'Spartan',5000,2);
-- The first sponsor; initial password Admin@2026 (see README).
INSERT Users(UserCode,SponsorCode,FullName,Email,Mobile,PasswordHash,RoleName) VALUES('EL000001',NULL,'Administrator',
  'admin@elnolia.local','0000000000','$2a$11$fQK2YksUAIk9En.qABkU../F2ZqPI96b1AAiMhC1kr/.kfQpsq65e','Admin');
INSERT Wallets VALUES('EL000001',0);
INSERT RoyaltyCashWallet VALUES(1,0);

-- The downline of userCode counted by level; level 1 holds the direct referrals.
CREATE PROCEDURE sp_Network_LevelDetails(IN userCode CHAR(8))
  WITH RECURSIVE d AS (SELECT u.UserCode, u.IsActive, 1 AS Level FROM Users u WHERE u.SponsorCode=userCode
    UNION ALL SELECT u.UserCode, u.IsActive, d.Level+1 FROM Users u JOIN d ON u.SponsorCode=d.UserCode)
  SELECT d.Level, COUNT(*) AS Members, SUM(d.IsActive) AS ActiveMembers FROM d GROUP BY d.Level ORDER BY d.Level;

CREATE PROCEDURE sp_Network_Direct(IN userCode CHAR(8))
  SELECT u.UserCode, u.FullName, u.CreatedAt AS JoinedAt, IF(u.IsActive, 'Active', 'Inactive') AS Status
  FROM Users u WHERE u.SponsorCode=userCode ORDER BY u.CreatedAt;

-- Every downline member after its sponsor: rows are ordered by their path from userCode.
CREATE PROCEDURE sp_Network_Tree(IN userCode CHAR(8))
  WITH RECURSIVE d AS (SELECT u.UserCode, u.FullName, u.SponsorCode, 1 AS Level, CAST(u.UserCode AS CHAR(1000)) AS Path
      FROM Users u WHERE u.SponsorCode=userCode
    UNION ALL SELECT u.UserCode, u.FullName, u.SponsorCode, d.Level+1, CONCAT(d.Path, '/', u.UserCode)
      FROM Users u JOIN d ON u.SponsorCode=d.UserCode)
  SELECT d.Level, d.UserCode, d.FullName, d.SponsorCode FROM d ORDER BY d.Path;

CREATE PROCEDURE sp_Member_MyWalletLedger(IN UserCode CHAR(8))
  SELECT l.CreatedAt, l.EntryType, l.Amount, l.Reason FROM WalletLedger l WHERE l.UserCode=UserCode ORDER BY l.LedgerId DESC;

CREATE PROCEDURE sp_Member_DepositAccounts()
  SELECT a.DisplayName, a.UpiId, a.AccountHolder, a.BankName, a.AccountNumber, a.IFSC, a.BranchName, a.QrImagePath
  FROM DepositAccounts a WHERE a.IsActive=1 ORDER BY a.DepositAccountId;

CREATE PROCEDURE sp_Member_Kyc_List(IN userCode CHAR(8))
  SELECT k.Category, k.DocumentType, k.Status, k.CreatedAt FROM MemberKycDocuments k
  WHERE k.UserCode=userCode ORDER BY k.KycDocumentId DESC;

CREATE PROCEDURE sp_Admin_Wallet_Report()
  SELECT u.UserCode, u.FullName, u.RoleName, w.AvailableBalance FROM Users u JOIN Wallets w ON w.UserCode=u.UserCode ORDER BY u.UserCode;

DELIMITER //
-- Changes the balance by the signed amount and records it in the ledger.
CREATE PROCEDURE sp_Admin_Wallet_Adjust(IN UserCode CHAR(8), IN Amount DECIMAL(18,2), IN EntryType VARCHAR(20),
  IN Reason VARCHAR(250), IN Admin CHAR(8))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM Wallets w WHERE w.UserCode=UserCode) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT='Member ID not found.';
  END IF;
  START TRANSACTION;
  UPDATE Wallets w SET w.AvailableBalance=w.AvailableBalance+Amount WHERE w.UserCode=UserCode;
  INSERT WalletLedger(UserCode,Amount,EntryType,Reason,CreatedBy) VALUES(UserCode,Amount,EntryType,Reason,Admin);
  COMMIT;
END//
DELIMITER ;

CREATE PROCEDURE sp_Admin_Users_List()
  SELECT u.UserCode, u.FullName, u.SponsorCode, u.Email, u.Mobile, p.PlanName, IF(u.IsActive, 'Active', 'Inactive') AS Status,
    u.CreatedAt, u.ActivatedAt
  FROM Users u LEFT JOIN Plans p ON p.PlanId=u.PlanId WHERE u.RoleName='Member' ORDER BY u.CreatedAt DESC;

CREATE PROCEDURE sp_Admin_Users_PendingActivation()
  SELECT u.UserCode, u.FullName, u.SponsorCode, u.CreatedAt FROM Users u
  WHERE u.RoleName='Member' AND u.PlanId IS NULL ORDER BY u.CreatedAt;

CREATE PROCEDURE sp_Admin_Plans_List()
  SELECT p.PlanId, p.PlanName, p.Amount, r.RankName FROM Plans p JOIN Ranks r ON r.RankId=p.RankId ORDER BY p.Amount;

CREATE PROCEDURE sp_Admin_User_SetStatus(IN UserCode CHAR(8), IN IsActive BOOLEAN, IN AdminCode CHAR(8))
  UPDATE Users u SET u.IsActive=IsActive WHERE u.UserCode=UserCode AND u.RoleName='Member';

DELIMITER //
-- Records the plan and the activation time, and gives the member the plan's rank.
CREATE PROCEDURE sp_Admin_User_ActivateWithPlan(IN UserCode CHAR(8), IN PlanId INT, IN AdminCode CHAR(8))
BEGIN
  DECLARE planRank INT DEFAULT (SELECT p.RankId FROM Plans p WHERE p.PlanId=PlanId);
  IF NOT EXISTS (SELECT 1 FROM Users u WHERE u.UserCode=UserCode AND u.RoleName='Member') THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT='Member ID not found.';
  END IF;
  IF planRank IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT='Plan not found.';
  END IF;
  START TRANSACTION;
  UPDATE Users u SET u.PlanId=PlanId, u.ActivatedAt=SYSUTCDATETIME() WHERE u.UserCode=UserCode;
  INSERT UserRanks(UserCode, RankId) VALUES(UserCode, planRank) ON DUPLICATE KEY UPDATE RankId=planRank;
  COMMIT;
END//
DELIMITER ;

-- Each member with its direct referrals and its whole downline counted.
CREATE PROCEDURE sp_Admin_NetworkSummary()
  WITH RECURSIVE d AS (SELECT u.UserCode AS RootCode, u.UserCode FROM Users u
    UNION ALL SELECT d.RootCode, u.UserCode FROM Users u JOIN d ON u.SponsorCode=d.UserCode)
  SELECT m.UserCode, m.FullName, m.SponsorCode, (SELECT COUNT(*) FROM Users c WHERE c.SponsorCode=m.UserCode) AS DirectCount,
    COUNT(*) - 1 AS DownlineCount
  FROM Users m JOIN d ON d.RootCode=m.UserCode WHERE m.RoleName='Member'
  GROUP BY m.UserCode, m.FullName, m.SponsorCode ORDER BY m.UserCode;

CREATE PROCEDURE sp_Admin_Level_Report(IN RootUserCode CHAR(8))
  CALL sp_Network_LevelDetails(RootUserCode);

CREATE PROCEDURE sp_Admin_RoyaltyCash_Ledger()
  SELECT l.CreatedAt, l.EntryType, l.Amount, l.Note, l.CreatedBy FROM RoyaltyCashLedger l ORDER BY l.LedgerId DESC;

-- The members who share a distribution: active Members of rank Spartan.
CREATE VIEW SpartanMembers AS SELECT u.UserCode FROM Users u JOIN UserRanks ur ON ur.UserCode=u.UserCode
  JOIN Ranks r ON r.RankId=ur.RankId WHERE u.RoleName='Member' AND u.IsActive=1 AND r.RankName='Spartan';

DELIMITER //
CREATE PROCEDURE sp_Admin_RoyaltyCash_Fund(IN Amount DECIMAL(18,2), IN SourceNote VARCHAR(250), IN Admin CHAR(8))
BEGIN
  DECLARE pool INT DEFAULT (SELECT MIN(w.PoolId) FROM RoyaltyCashWallet w);
  START TRANSACTION;
  UPDATE RoyaltyCashWallet w SET w.Balance=w.Balance+Amount WHERE w.PoolId=pool;
  INSERT RoyaltyCashLedger(PoolId,Amount,EntryType,Note,CreatedBy) VALUES(pool,Amount,'Fund',SourceNote,Admin);
  COMMIT;
END//

-- Shares the pool equally, rounded down to the paisa, among the Spartan members; returns what was paid and to how many.
CREATE PROCEDURE sp_Admin_RoyaltyCash_CloseAndDistribute(IN Admin CHAR(8))
BEGIN
  DECLARE pool INT DEFAULT (SELECT MIN(w.PoolId) FROM RoyaltyCashWallet w);
  DECLARE poolBalance DECIMAL(18,2);
  DECLARE recipients INT DEFAULT 0;
  DECLARE payout DECIMAL(18,2) DEFAULT 0;
  START TRANSACTION;
  SELECT w.Balance INTO poolBalance FROM RoyaltyCashWallet w WHERE w.PoolId=pool FOR UPDATE;
  SELECT COUNT(*) INTO recipients FROM SpartanMembers;
  IF recipients > 0 THEN SET payout = TRUNCATE(poolBalance / recipients, 2); END IF;
  IF payout > 0 THEN
    UPDATE Wallets w JOIN SpartanMembers s ON s.UserCode=w.UserCode SET w.AvailableBalance=w.AvailableBalance+payout;
    INSERT WalletLedger(UserCode,Amount,EntryType,Reason,CreatedBy)
      SELECT s.UserCode, payout, 'Royalty', 'Royalty pool distribution', Admin FROM SpartanMembers s;
    UPDATE RoyaltyCashWallet w SET w.Balance=w.Balance-payout*recipients WHERE w.PoolId=pool;
    INSERT RoyaltyCashLedger(PoolId,Amount,EntryType,Note,CreatedBy)
      VALUES(pool,-payout*recipients,'Distribution',CONCAT('Shared among ',recipients,' Spartan IDs'),Admin);
  END IF;
  COMMIT;
  SELECT payout*recipients AS TotalDistributed, IF(payout > 0, recipients, 0) AS RecipientCount;
END//
DELIMITER ;
