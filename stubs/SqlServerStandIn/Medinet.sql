-- Stand-in for the Medinet SQL Server database: what the EF model does not hold.

CREATE TABLE IF NOT EXISTS TContactAddress (
    AddressGUID TEXT NOT NULL PRIMARY KEY,
    PracnetContactAddressGuid TEXT NULL,
    StreetAddress TEXT NULL,
    Postcode TEXT NULL,
    Suburb TEXT NULL,
    State TEXT NULL,
    Note TEXT NULL,
    DefaultUse INTEGER NULL,
    CreatedDate TEXT NULL,
    DeletedDate TEXT NULL,
    UpdatedDate TEXT NULL
);

CREATE VIEW IF NOT EXISTS SecurityUserView AS
    SELECT userGUID, user_name, PracnetUserGuid FROM TSecurityUser;
