-- DB_Auth: the accounts of the login server (AccountManager, Account).
CREATE DATABASE DB_Auth;
GO
USE DB_Auth;
GO

-- Column order is the one Account.RefreshFromSQLDataReader reads.
CREATE TABLE dbo.Accounts
(
    ID           bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name         nvarchar(32)  NOT NULL UNIQUE,
    EMail        nvarchar(128) NOT NULL UNIQUE,
    Password     varbinary(256) NOT NULL,
    CreationDate datetime      NOT NULL,
    CreationIP   nvarchar(45)  NOT NULL,
    IsActivated  bit           NOT NULL,
    IsBanned     bit           NOT NULL,
    IsOnline     bit           NOT NULL,
    LastLogin    datetime      NOT NULL,
    LastIP       nvarchar(45)  NOT NULL,
    AdminLevel   tinyint       NOT NULL
);
GO

-- Returns one row: 0 and @pID set, -1 when the name is taken, -2 when the e-mail is taken (AccountCreateResponse).
CREATE PROCEDURE dbo.Account_Insert
    @pName        nvarchar(32),
    @pEMail       nvarchar(128),
    @pPassword    varbinary(256),
    @pDate        datetime,
    @pUserIP      nvarchar(45),
    @pIsActivated bit,
    @pIsBanned    bit,
    @pIsOnline    bit,
    @pAdminLevel  tinyint,
    @pID          bigint OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.Accounts WHERE Name = @pName)
    BEGIN
        SELECT -1;
        RETURN;
    END
    IF EXISTS (SELECT 1 FROM dbo.Accounts WHERE EMail = @pEMail)
    BEGIN
        SELECT -2;
        RETURN;
    END
    INSERT INTO dbo.Accounts (Name, EMail, Password, CreationDate, CreationIP, IsActivated, IsBanned, IsOnline, LastLogin, LastIP, AdminLevel)
    VALUES (@pName, @pEMail, @pPassword, @pDate, @pUserIP, @pIsActivated, @pIsBanned, @pIsOnline, @pDate, @pUserIP, @pAdminLevel);
    SET @pID = SCOPE_IDENTITY();
    SELECT 0;
END
GO

CREATE PROCEDURE dbo.Account_UpdateState
    @pID        bigint,
    @pIsOnline  bit,
    @pLastLogin datetime,
    @pLastIP    nvarchar(45)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.Accounts SET IsOnline = @pIsOnline, LastLogin = @pLastLogin, LastIP = @pLastIP WHERE ID = @pID;
END
GO
