-- Products, categories, customers, bookable items, bookings and sales (the Utilities' imports
-- write these). Tables and columns are named after the AT_* data types and their fields; IDs
-- are Guids.

CREATE TABLE AT_Supplier (
    SupplierID VARCHAR(36) NOT NULL PRIMARY KEY,
    SupplierCode VARCHAR(50) NOT NULL UNIQUE,
    Description VARCHAR(100)
);

CREATE TABLE AT_ProductCategory (
    CategoryID VARCHAR(36) NOT NULL PRIMARY KEY,
    ParentCategory VARCHAR(36),
    CategoryCode VARCHAR(50),
    Description VARCHAR(100),
    Bookable BOOLEAN NOT NULL,
    BookingType VARCHAR(20),
    CategoryType VARCHAR(20) NOT NULL,
    UserID VARCHAR(36),
    IsMultiSiteShared BOOLEAN NOT NULL,
    EntryDate DATETIME,
    UpdatedDate DATETIME
);

CREATE TABLE AT_Product (
    ProductID VARCHAR(36) NOT NULL PRIMARY KEY,
    ItemCode VARCHAR(50),
    BarCode VARCHAR(50),
    CategoryID VARCHAR(36),
    SupplierID VARCHAR(36),
    UserID VARCHAR(36),
    Description VARCHAR(100),
    ProductTypeValue VARCHAR(20) NOT NULL,
    ItemType INT NOT NULL,
    Duration INT NOT NULL,
    PackQuantity INT NOT NULL,
    RetailPrice DOUBLE NOT NULL,
    TradePrice DOUBLE NOT NULL,
    ExpiryPeriod VARCHAR(20),
    EntryDate DATETIME,
    UpdatedDate DATETIME,
    ValidDate DATETIME,
    ExpiryDate DATETIME,
    IsMultiSiteShared BOOLEAN NOT NULL,
    Deleted BOOLEAN NOT NULL,
    KEY (ItemCode)
);

CREATE TABLE AT_Customer (
    CustomerID VARCHAR(36) NOT NULL PRIMARY KEY,
    Surname VARCHAR(100),
    Forename VARCHAR(100),
    Barcode VARCHAR(50),
    Address VARCHAR(255),
    Postcode VARCHAR(20),
    CountryCode VARCHAR(10),
    DateOfBirth DATETIME,
    Gender VARCHAR(10),
    Password VARCHAR(100),
    Notes TEXT,
    HomeTel VARCHAR(30),
    WorkTel VARCHAR(30),
    MobileTel VARCHAR(30),
    EmailAddress VARCHAR(255),
    AllowEmailContact BOOLEAN NOT NULL,
    AllowSMSContact BOOLEAN NOT NULL,
    AgreementSigned BOOLEAN NOT NULL,
    DefaultSiteID INT NOT NULL,
    CustomerSource VARCHAR(20) NOT NULL,
    CustomerSourceReference VARCHAR(50),
    IsMultiSiteShared BOOLEAN NOT NULL,
    Deleted BOOLEAN NOT NULL
);

CREATE TABLE AT_BookableItem (
    BookableID VARCHAR(36) NOT NULL PRIMARY KEY,
    BookingType VARCHAR(20),
    ItemType INT NOT NULL,
    Description VARCHAR(100),
    UserID VARCHAR(36),
    Deleted BOOLEAN NOT NULL
);

CREATE TABLE AT_Booking (
    BookingID VARCHAR(36) NOT NULL PRIMARY KEY,
    CustomerID VARCHAR(36),
    ProductID VARCHAR(36),
    BookableID VARCHAR(36),
    BookingType VARCHAR(20),
    Duration INT NOT NULL,
    BookingDate DATETIME,
    BookingSource VARCHAR(50),
    PaidStatus VARCHAR(20) NOT NULL,
    Status VARCHAR(20) NOT NULL,
    SmsID VARCHAR(50),
    EmailID VARCHAR(50),
    UserID VARCHAR(36)
);

CREATE TABLE AT_Payment (
    PaymentID VARCHAR(36) NOT NULL PRIMARY KEY,
    CustomerID VARCHAR(36),
    PaymentType VARCHAR(20) NOT NULL,
    Amount DOUBLE NOT NULL,
    AmountTendered DOUBLE NOT NULL,
    ChangeGiven DOUBLE NOT NULL,
    PaymentReference VARCHAR(100),
    UserID VARCHAR(36),
    PaymentDate DATETIME
);

CREATE TABLE AT_Transaction (
    TransactionID VARCHAR(36) NOT NULL PRIMARY KEY,
    CustomerID VARCHAR(36),
    ProductID VARCHAR(36),
    PaymentID VARCHAR(36),
    Description VARCHAR(255),
    Quantity INT NOT NULL,
    ProductTotal DOUBLE NOT NULL,
    DiscountAmount DOUBLE NOT NULL,
    PurchaseTotal DOUBLE NOT NULL,
    NetAmount DOUBLE NOT NULL,
    TaxAmount DOUBLE NOT NULL,
    TaxRate DOUBLE NOT NULL,
    Status VARCHAR(20) NOT NULL,
    TransType VARCHAR(20) NOT NULL,
    ExpiryDate DATETIME
);

CREATE TABLE AT_BookingServiceTransaction (
    ServiceTransactionID VARCHAR(36) NOT NULL PRIMARY KEY,
    BookingID VARCHAR(36),
    ProductTransactionID VARCHAR(36),
    CustomerID VARCHAR(36),
    ProductID VARCHAR(36),
    BookableID VARCHAR(36),
    BookingType VARCHAR(20),
    ItemType INT NOT NULL,
    TransType CHAR(1) NOT NULL,
    TransStatus VARCHAR(20) NOT NULL,
    Description VARCHAR(255),
    QuantityPurchased INT NOT NULL,
    QuantityUsed INT NOT NULL,
    ExpiryDate DATETIME,
    IsMultiSiteShared BOOLEAN NOT NULL
);

-- Settings objects (XML) of products, customers and bookable items, one per owner and type.
CREATE TABLE AT_ObjectConfig (
    OwnerID VARCHAR(36) NOT NULL,
    ConfigType VARCHAR(100) NOT NULL,
    ConfigXml TEXT NOT NULL,
    PRIMARY KEY (OwnerID, ConfigType)
);

-- The fixed categories that imported categories and products fall back on, and the supplier
-- imported products get.
INSERT INTO AT_ProductCategory (CategoryID, CategoryCode, Description, Bookable, CategoryType, IsMultiSiteShared, EntryDate, UpdatedDate) VALUES
    ('00000000-0000-0000-0000-000000000001', 'PROD', 'Products', FALSE, 'HardCoded', TRUE, NOW(), NOW()),
    ('00000000-0000-0000-0000-000000000002', 'BOOKPROD', 'Bookable Products', TRUE, 'HardCoded', TRUE, NOW(), NOW());

INSERT INTO AT_Supplier (SupplierID, SupplierCode, Description) VALUES
    ('00000000-0000-0000-0000-000000000001', '[Default]', 'Default supplier');
