CREATE TABLE Contact (
    ContactID INT IDENTITY(1,1) PRIMARY KEY,
    LastName NVARCHAR(100),
    FirstName NVARCHAR(100),
    Email NVARCHAR(200)
);

CREATE TABLE PhonePrefix (
    PhonePrefixID INT PRIMARY KEY,
    Prefix NVARCHAR(20)
);

CREATE TABLE Phone (
    PhoneID INT IDENTITY(1,1) PRIMARY KEY,
    ContactID INT,
    Number NVARCHAR(50),
    PhonePrefixID INT
);
