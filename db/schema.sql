-- Tables of the monthly stock count page, in their plainest form (MariaDB, lower_case_table_names=1).
DROP TABLE IF EXISTS Document, DocumentType, DocDetail, Materials, Units, Staffs, ProgramPropertyValue, Language, ErrorDetail;

-- DocumentStatus: 1 open, 2 approved, 99 cancelled. ProductLevelID: the inventory (shop) whose stock it moves.
CREATE TABLE Document (
    DocumentID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ShopID INT NOT NULL,
    DocumentTypeID INT NOT NULL,
    DocumentYear INT NOT NULL,
    DocumentMonth INT NOT NULL,
    DocumentDate DATE NOT NULL,
    DocumentStatus INT NOT NULL DEFAULT 1,
    DocumentIDRef INT NOT NULL DEFAULT 0,
    DocIDRefShopID INT NOT NULL DEFAULT 0,
    ProductLevelID INT NOT NULL,
    Remark VARCHAR(500),
    InputBy INT NOT NULL DEFAULT 0,
    UpdateBy INT,
    ApproveBy INT,
    VoidBy INT,
    InsertDate DATETIME,
    UpdateDate DATETIME,
    CancelDate DATETIME
) DEFAULT CHARSET=utf8mb4;

-- MovementInStock: +1 adds, -1 takes, 0 none. 7 = monthly stock count, 10 = stock carried forward into a month.
CREATE TABLE DocumentType (
    DocumentTypeID INT NOT NULL,
    ShopID INT NOT NULL,
    LangID INT NOT NULL,
    DocumentTypeName VARCHAR(100) NOT NULL,
    MovementInStock INT NOT NULL DEFAULT 0,
    PRIMARY KEY (DocumentTypeID, ShopID, LangID)
) DEFAULT CHARSET=utf8mb4;

-- On a count document (type 7): ProductAmount = counted (-1 not counted), ProductDiscountAmount = system stock,
-- both in the count (large) unit. On a moving document: ProductAmount in UnitID.
CREATE TABLE DocDetail (
    DocDetailID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DocumentID INT NOT NULL,
    ShopID INT NOT NULL,
    MaterialID INT NOT NULL,
    UnitID INT NOT NULL,
    ProductAmount DECIMAL(18,4) NOT NULL DEFAULT 0,
    ProductDiscountAmount DECIMAL(18,4) NOT NULL DEFAULT 0,
    KEY (DocumentID, ShopID)
) DEFAULT CHARSET=utf8mb4;

-- UnitRatio: how many small units make one large unit; the large unit is the stock-count unit.
CREATE TABLE Materials (
    MaterialID INT NOT NULL PRIMARY KEY,
    ShopID INT NOT NULL,
    MaterialCode VARCHAR(50) NOT NULL,
    MaterialName VARCHAR(200) NOT NULL,
    UnitSmallID INT NOT NULL,
    UnitLargeID INT NOT NULL,
    UnitRatio DECIMAL(18,4) NOT NULL DEFAULT 1
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE Units (
    UnitID INT NOT NULL PRIMARY KEY,
    UnitName VARCHAR(100) NOT NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE Staffs (
    StaffID INT NOT NULL PRIMARY KEY,
    StaffCode VARCHAR(50),
    StaffFirstName VARCHAR(100),
    StaffLastName VARCHAR(100)
) DEFAULT CHARSET=utf8mb4;

-- 3/19/1: forward stock type (0 keeps no negative system stock); 3/20/1: 1 = stock counts are auto-created.
CREATE TABLE ProgramPropertyValue (
    ProgramTypeID INT NOT NULL,
    PropertyID INT NOT NULL,
    KeyID INT NOT NULL,
    PropertyValue INT,
    PRIMARY KEY (ProgramTypeID, PropertyID, KeyID)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE Language (
    LangID INT NOT NULL PRIMARY KEY,
    CultureString VARCHAR(20) NOT NULL,
    FullDateFormat VARCHAR(50) NOT NULL,
    FullDateTimeFormat VARCHAR(50) NOT NULL,
    MaterialQtyFormat VARCHAR(50) NOT NULL
) DEFAULT CHARSET=utf8mb4;

INSERT INTO Language VALUES
    (1, 'th-TH', 'dd/MM/yyyy', 'dd/MM/yyyy HH:mm', '#,##0.00'),
    (2, 'en-US', 'MM/dd/yyyy', 'MM/dd/yyyy HH:mm', '#,##0.00');

CREATE TABLE ErrorDetail (
    ErrorID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ErrorTime DATETIME NOT NULL,
    ErrorText TEXT
) DEFAULT CHARSET=utf8mb4;
