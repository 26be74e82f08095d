-- DB_Game: the characters of the world server (CharacterManagerBase, CharacterCollection, CharacterBase, Character).
CREATE DATABASE DB_Game;
GO
USE DB_Game;
GO

-- Column order is the one CharacterBase.RefreshFromSQLDataReader and Character.FinalizeRefresh read (ordinals in the comments).
CREATE TABLE dbo.Characters
(
    ID             int IDENTITY(1,1) NOT NULL PRIMARY KEY, -- 0
    AccountID      bigint          NOT NULL,               -- 1
    Name           nvarchar(20)    NOT NULL UNIQUE,        -- 2
    Slot           tinyint         NOT NULL,               -- 3
    Map            nvarchar(32)    NOT NULL,               -- 4: map index
    PositionX      int             NOT NULL,               -- 5
    PositionY      int             NOT NULL,               -- 6
    Rotation       tinyint         NOT NULL DEFAULT 0,     -- 7
    Class          tinyint         NOT NULL,               -- 8
    Level          tinyint         NOT NULL DEFAULT 1,     -- 9
    Experience     bigint          NOT NULL DEFAULT 0,     -- 10
    HP             int             NOT NULL,               -- 11
    SP             int             NOT NULL,               -- 12
    HPStones       smallint        NOT NULL,               -- 13
    SPStones       smallint        NOT NULL,               -- 14
    Money          bigint          NOT NULL,               -- 15
    Fame           int             NOT NULL DEFAULT 0,     -- 16
    KillPoints     int             NOT NULL DEFAULT 0,     -- 17
    IsMale         bit             NOT NULL,               -- 18
    Hair           tinyint         NOT NULL,               -- 19
    HairColor      tinyint         NOT NULL,               -- 20
    Face           tinyint         NOT NULL,               -- 21
    StatStr        tinyint         NOT NULL DEFAULT 0,     -- 22: free stat points spent
    StatEnd        tinyint         NOT NULL DEFAULT 0,     -- 23
    StatDex        tinyint         NOT NULL DEFAULT 0,     -- 24
    StatInt        tinyint         NOT NULL DEFAULT 0,     -- 25
    StatSpr        tinyint         NOT NULL DEFAULT 0,     -- 26
    StatPoints     tinyint         NOT NULL DEFAULT 0,     -- 27
    SkillPoints    smallint        NOT NULL DEFAULT 0,     -- 28
    BinarySettings varbinary(1812) NOT NULL,               -- 29: CharacterBinarySettings
    LastLogin      datetime        NOT NULL DEFAULT GETDATE(), -- 30
    IsOnline       bit             NOT NULL DEFAULT 0      -- 31
);
GO

-- Returns one row: 0 and @pID set, or -1 when the name is in use.
CREATE PROCEDURE dbo.Character_Insert
    @pAccountID      bigint,
    @pName           nvarchar(20),
    @pSlot           tinyint,
    @pMap            nvarchar(32),
    @pPositionX      int,
    @pPositionY      int,
    @pClass          tinyint,
    @pHP             int,
    @pSP             int,
    @pHPStones       smallint,
    @pSPStones       smallint,
    @pMoney          bigint,
    @pIsMale         bit,
    @pHair           tinyint,
    @pHairColor      tinyint,
    @pFace           tinyint,
    @pBinarySettings varbinary(1812),
    @pID             int OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.Characters WHERE Name = @pName)
    BEGIN
        SELECT -1;
        RETURN;
    END
    INSERT INTO dbo.Characters (AccountID, Name, Slot, Map, PositionX, PositionY, Class, HP, SP, HPStones, SPStones, Money, IsMale, Hair, HairColor, Face, BinarySettings)
    VALUES (@pAccountID, @pName, @pSlot, @pMap, @pPositionX, @pPositionY, @pClass, @pHP, @pSP, @pHPStones, @pSPStones, @pMoney, @pIsMale, @pHair, @pHairColor, @pFace, @pBinarySettings);
    SET @pID = SCOPE_IDENTITY();
    SELECT 0;
END
GO

-- Saves what the world server changes on a character.
CREATE PROCEDURE dbo.Character_Update_World
    @pID             int,
    @pIsMale         bit,
    @pHair           tinyint,
    @pHairColor      tinyint,
    @pFace           tinyint,
    @pBinarySettings varbinary(1812),
    @pLastLogin      datetime
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.Characters
    SET IsMale = @pIsMale, Hair = @pHair, HairColor = @pHairColor, Face = @pFace, BinarySettings = @pBinarySettings, LastLogin = @pLastLogin
    WHERE ID = @pID;
END
GO
