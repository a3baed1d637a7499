-- The database objects that ResxLoader writes to. Run once on the target SQL Server database.
CREATE SCHEMA [Internationalization];
GO

CREATE TABLE [Internationalization].[ResourceSet]
(
    Id INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(255) NOT NULL,
    Description NVARCHAR(255) NULL
);

CREATE TABLE [Internationalization].[ResourceKey]
(
    Id INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(255) NOT NULL,
    Comment NVARCHAR(255) NULL
);

CREATE TABLE [Internationalization].[LocalizedString]
(
    LanguageSpecifier NVARCHAR(50) NOT NULL,
    ResourceSetId INT NOT NULL REFERENCES [Internationalization].[ResourceSet] (Id),
    ResourceKeyId INT NOT NULL REFERENCES [Internationalization].[ResourceKey] (Id),
    Value NVARCHAR(MAX) NULL,
    PRIMARY KEY (LanguageSpecifier, ResourceSetId, ResourceKeyId)
);
GO

-- Writes one string, as the bulk script does for many: a set or key row is inserted only when its
-- name is missing, and the string's value is updated when it exists, else inserted.
CREATE PROCEDURE [Internationalization].[WriteLocalizedString]
    @LanguageSpecifier NVARCHAR(50),
    @ResourceSetName NVARCHAR(255),
    @ResourceSetDescription NVARCHAR(255) = NULL,
    @ResourceKeyName NVARCHAR(255),
    @ResourceKeyComment NVARCHAR(255) = NULL,
    @LocalizedValue NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;

    IF NOT EXISTS (SELECT 1 FROM [Internationalization].[ResourceSet] WHERE Name = @ResourceSetName)
        INSERT INTO [Internationalization].[ResourceSet] (Name, Description) VALUES (@ResourceSetName, @ResourceSetDescription);

    IF NOT EXISTS (SELECT 1 FROM [Internationalization].[ResourceKey] WHERE Name = @ResourceKeyName)
        INSERT INTO [Internationalization].[ResourceKey] (Name, Comment) VALUES (@ResourceKeyName, @ResourceKeyComment);

    DECLARE @ResourceSetId INT = (SELECT TOP 1 Id FROM [Internationalization].[ResourceSet] WHERE Name = @ResourceSetName);
    DECLARE @ResourceKeyId INT = (SELECT TOP 1 Id FROM [Internationalization].[ResourceKey] WHERE Name = @ResourceKeyName);

    UPDATE [Internationalization].[LocalizedString]
    SET Value = @LocalizedValue
    WHERE LanguageSpecifier = @LanguageSpecifier AND ResourceSetId = @ResourceSetId AND ResourceKeyId = @ResourceKeyId;

    IF @@ROWCOUNT = 0
        INSERT INTO [Internationalization].[LocalizedString] (LanguageSpecifier, ResourceSetId, ResourceKeyId, Value)
        VALUES (@LanguageSpecifier, @ResourceSetId, @ResourceKeyId, @LocalizedValue);
END
GO
