-- Branch workflow database: the tables the payroll sync reads and updates, and the tables of
-- the overtime request service (OverTimeRequests, RequestView). Plain T-SQL types; it also runs
-- on SQLite.

CREATE TABLE ConfigParameter (ConfigKey nvarchar(100) PRIMARY KEY, ConfigValue nvarchar(200));

CREATE TABLE SecurityUser (SecurityUserCode int PRIMARY KEY, UserName nvarchar(50), Name nvarchar(100), Arabic_Name nvarchar(100));

CREATE TABLE Employees (EmployeeCode int PRIMARY KEY, LevelCode int);

CREATE TABLE WF_PermissionRequest (
    PermissionRequestId bigint PRIMARY KEY, EmployeeId int, AddBy int, AddDate datetime,
    DepartmentApproval tinyint, HRApproval tinyint, HRApprovalUserId int, HRApprovalDate datetime,
    HRApprovalComment nvarchar(500), MainType tinyint, Status tinyint, CancelRequestNumber bigint,
    AddDateHijri nvarchar(10), HRApprovalDateHijri nvarchar(10), TrackCode int, Reason nvarchar(500),
    PermissionsDate datetime, TimeFrom time, TimeTo time, TotalMinutes int, TotalMinutesActual int,
    LastChangeBy int, ChangeDate datetime, ComeLateOrOutEarly tinyint, TimePermissionCode int,
    Closed bit, EquivalentDate datetime, CurrentBalance float, NewBalance float,
    PermissionsDateHijri nvarchar(10), PYear int, Period tinyint, InsteadTimeSignCode int,
    PartShiftNo int, IsSynced bit NOT NULL DEFAULT 0);

CREATE TABLE WF_VacationRequest (
    VacationRequestId bigint PRIMARY KEY, VacationTypeId int, EmployeeId int, FromDate datetime,
    ToDate datetime, DaysCount float, EffectDaysCount float, Comment nvarchar(500), AddBy int,
    AddDate datetime, DepartmentApproval tinyint, HRApproval tinyint, HRApprovalUserId int,
    HRApprovalDate datetime, HRApprovalComment nvarchar(500), MainType tinyint, Status tinyint,
    CalcelLink float, CancelRequestNumber bigint, CurrentBalance float, NewBalance float,
    FromDateHijri nvarchar(10), ToDateHijri nvarchar(10), AddDateHijri nvarchar(10),
    HRApprovalDateHijri nvarchar(10), ReplacementEmployeeCode int, RequesStatus tinyint,
    TrackCode int, StepNumber int, SalaryAdvanceRequired bit, AirTicketRequired bit, Canceled bit,
    UnitNumber bigint, ShowVacationTime bit, MissionPlaceCode int, PYear int, Period tinyint,
    IsSynced bit NOT NULL DEFAULT 0);

CREATE TABLE WF_VacationRequestSignature (
    VacationRequestId bigint, StepNumber int, UserId int, Approved bit, SignatureDate datetime,
    SignatureTime nvarchar(10), SignatureComment nvarchar(500), Turn int, SignatureDateHijri nvarchar(10));

CREATE TABLE WF_MissionPlace (MissionPlaceCode int PRIMARY KEY, BandCode int);

CREATE TABLE WF_MissionPlaceLevel (MissionPlaceCode int, LevelCode int, Amount int);

CREATE TABLE WF_OverTimeRequest (
    OverTimeRequestId bigint PRIMARY KEY, EmployeeId int, RequestDate datetime, RequestDateTo datetime,
    RequestDateHijri nvarchar(10), RecordAddBy nvarchar(50), RecordAddDate datetime,
    RecordLastChangeBy nvarchar(50), RecordChangeDate datetime, DepartmentApproval tinyint,
    HRApproval tinyint, HRApprovalUserId int, HRApprovalDate datetime, HRApprovalComment nvarchar(500),
    RequesStatus tinyint, CancelRequestNumber bigint, AddDateHijri nvarchar(10),
    HRApprovalDateHijri nvarchar(10), TrackCode int, RequestReason nvarchar(500), MinutesCount float,
    MinutesCountAfterFactor float, Cost float, PYear int, Period tinyint, MainType tinyint,
    TimeFrom time, TimeTo time, OvertimeTypeCode int, Closed bit, FinalApproval bit,
    FinalMinutes float, FinalMinutesAfterFactor float, FinalCost float, CostCenter int,
    OvertimeEffectCode int, VacationDate datetime, VacationCode int, SecondVacationDate datetime,
    IsSynced bit NOT NULL DEFAULT 0);

CREATE TABLE WF_OverTimeRequestFinalSignature (
    OverTimeRequestFinalSignatureId bigint PRIMARY KEY, OverTimeRequestId bigint,
    ActualMinutes float, ActualMinutesMorning float, ActualMinutesEvening float);

CREATE TABLE WF_OvertimeType (OvertimeTypeCode int PRIMARY KEY, BandCode int, BalanceFactor float);

CREATE TABLE WF_MasterRequests (
    MasterRequestCode int PRIMARY KEY, RequestTypeCode int, EmployeeCode int, DepartmentApproval tinyint,
    MainType tinyint, Canceled bit, CancelRequestNumber bigint, RequestDate datetime,
    RequestDateHijri nvarchar(10), CreationDate datetime, TrackCode int, Notes nvarchar(500),
    IsSynced bit NOT NULL DEFAULT 0);

CREATE TABLE WF_RenewContractRequests (
    MasterRequestCode int PRIMARY KEY, ContractCode int, ContractFromDate datetime,
    ContractToDate datetime, IsDocumented bit);

CREATE TABLE WF_TransferRequest (
    MasterRequestCode int PRIMARY KEY, TransferType int, CostCenter int, NewCostCenter int,
    OldPositionCode int, NewPositionCode int, OldSectionCode int, NewSectionCode int,
    OldDivisionCode int, NewDivisionCode int, OldDepartmentCode int, NewDepartmentCode int,
    OldLevelCode int, NewLevelCode int, OldGeneralTypeCode int, NewGeneralTypeCode int,
    OldLocationCode int, NewLocationCode int);

CREATE TABLE WF_AssignmentRequests (
    MasterRequestCode int PRIMARY KEY, Notes nvarchar(500), ContractStartDate datetime,
    ContractEndDate datetime, SubContractCode int, CurrencyCode int, SalaryPayWayCode int,
    BandCode int, Amount float, SectionCode int, CostCenter int, ProjectCode int, PositionCode int);

CREATE TABLE WF_SocialCareTypes (SocialCareTypeCode int PRIMARY KEY, BandCode int, CalculateNumber int);

CREATE TABLE WF_SocialCareRequest (
    MasterRequestCode int PRIMARY KEY, SocialCareTypeCode int, LoanInstallments int, Cost float,
    EmployeePercentage float);

CREATE TABLE WF_BackToWorkRequest (
    MasterRequestCode int PRIMARY KEY, BackToWorkDate datetime, BackToWorkDateHijri nvarchar(10));

CREATE TABLE WF_ManpowerBudgetRequest (MasterRequestCode int PRIMARY KEY, PYear int, Period int, SectionCode int);

CREATE TABLE WF_ManpowerBudgetRequestDetails (MasterRequestCode int, PositionCode int, Budget int);

CREATE TABLE OverTimeRequests (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, RequestId bigint, NumberOfEmployeeTransferRequest int,
    OverTimePeriodId int, OverTimePeriodDateTime datetime, OutingsPeriodId int,
    OutingsPeriodDateTime datetime, DayOffTimePeriodId int, DayOffTimePeriodDateTime datetime,
    Comment nvarchar(500), RowVersion varbinary(16));

CREATE TABLE RequestView (
    RequestId bigint, RequestTypeId int, EmployeeId int, EmployeeName nvarchar(100),
    EmployeeMobile nvarchar(20), EmployeeSerialNumber int, EmployeeType int,
    RequestNumber nvarchar(20), RequestStatusNameTrn nvarchar(50), CreatorId bigint,
    RequestActionStateId int);
