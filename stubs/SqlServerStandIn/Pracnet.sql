-- Stand-in for the Pracnet SQL Server database: what the EF model does not hold.

CREATE TABLE IF NOT EXISTS ContactAddresses (
    GUID TEXT NOT NULL PRIMARY KEY,
    MedinetContactAddressGuid TEXT NULL,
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
    SELECT GUID, UserName, MedinetUserGuid FROM SecurityUsers;

CREATE TABLE IF NOT EXISTS PracnetWaitingRoomViewForMedi (
    ServiceGUID TEXT NULL,
    Flag INTEGER NULL,
    ApptTime TEXT NULL,
    ConsultStart TEXT NULL,
    ConsultEnd TEXT NULL,
    OwedTotal REAL NULL,
    PrevousConsultDate TEXT NULL,
    Reason TEXT NULL,
    Surname TEXT NULL,
    Firstname TEXT NULL,
    DOB TEXT NULL,
    FileNum TEXT NULL,
    MinorFileNum TEXT NULL,
    Warning TEXT NULL,
    InvoiceNum INTEGER NULL,
    UR_NO INTEGER NULL,
    DoctorName TEXT NULL,
    ScheduleName TEXT NULL,
    TimeArrived TEXT NULL,
    Owed REAL NULL,
    WRUser TEXT NULL,
    ApptTable TEXT NULL,
    PatientType INTEGER NULL,
    SortOrder INTEGER NULL,
    MedicalRemoved INTEGER NULL,
    BusinessName TEXT NULL,
    MedinetDoctorGUID TEXT NULL,
    MedinetPatientGUID TEXT NULL
);

CREATE TABLE IF NOT EXISTS PracnetMedicareItemViewForMedi (
    ItemNum TEXT NULL,
    Description TEXT NULL
);
