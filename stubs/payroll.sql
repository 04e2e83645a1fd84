-- Payroll system's database: the tables the branch sync writes. Plain T-SQL types; it also runs
-- on SQLite through the stand-in.

CREATE TABLE Closing (PYear int, Period tinyint);

CREATE TABLE Employees (
    EmployeeCode int PRIMARY KEY, ContractCode int, ContractDate datetime, ContractExpireDate datetime,
    ContractDateHijri nvarchar(10), ContractExpireDateHijri nvarchar(10), DivisionCode int,
    DepartmentCode int, SectionCode int, PositionCode int, CostCenter int, GeneralTypeCode int,
    LocationCode int, LevelCode int, HRStatusCode int, ResignationCode int, ResignationDate datetime,
    MDT datetime);

CREATE TABLE EmployeesExtend (
    EmployeeExtendCode int PRIMARY KEY, LastStartDate datetime, TempResignationDateUse bit,
    TempResignationDate datetime, TempResignationDateHijri nvarchar(10));

CREATE TABLE TimePermissions (
    MySerial int PRIMARY KEY, EmployeeCode int, Reason nvarchar(500), PermissionsDate datetime,
    TimeFrom nvarchar(5), TimeTo nvarchar(5), TotalMinutes int, TotalMinutesActual int, AddDate datetime,
    ChangeDate datetime, MainType tinyint, ComeLateOrOutEarly tinyint, TimePermissionCode int, Closed bit,
    EquivalentDate datetime, Approved1 tinyint, Approved1Date datetime, Approved1Comment nvarchar(500),
    Approved2 tinyint, Approved2Date datetime, Approved2Comment nvarchar(500), Status int,
    CurrentBalance float, NewBalance float, PermissionsDateHijri nvarchar(10), PYear int, Period tinyint,
    InsteadOfTimeSignCode tinyint, PartCode int, MDT datetime, WebLinkSerial int);

CREATE TABLE VacationRequest (
    Serial float PRIMARY KEY, EmployeeCode int, VacationCode int, FromDate datetime, ToDate datetime,
    DaysCount float, Comment nvarchar(500), AddBy nvarchar(50), AddDate datetime,
    ToUserNameSigner nvarchar(50), Approved1 tinyint, Approved1UserFullName nvarchar(100),
    Approved1Date datetime, Approved1Comment nvarchar(500), Approved2 tinyint,
    Approved2UserFullName nvarchar(100), Approved2Date datetime, Approved2Comment nvarchar(500),
    MainType tinyint, BusTicketFrom int, BusTicketTo int, Status tinyint, BusDirectionCode int,
    CalcelLink float, CancelRequestNumber bigint, LeaveTransactionSerial int, CurrentBalance float,
    NewBalance float, FromDateHijri nvarchar(10), ToDateHijri nvarchar(10), AddDateHijri nvarchar(10),
    Approved1DateHijri nvarchar(10), Approved2DateHijri nvarchar(10), ReplacementEmployeeCode int,
    RequesStatus tinyint, TrackCode int, StepNumber int, SalaryAdvanceRequired bit,
    AirTicketRequired bit, Canceled bit, UnitNumber bigint, MDT datetime, WebLinkSerial bigint);

CREATE TABLE VacationsRequestsSignatures (
    LinkSerial int, SignerNumber int, UserName nvarchar(50), UserFullName nvarchar(100),
    UserArabic_Name nvarchar(100), Approved bit, SignDate datetime, SignTime nvarchar(10),
    SignComment nvarchar(500), Turn int, SignDatehijri nvarchar(10), MDT datetime);

CREATE TABLE Transactions (
    Serial int PRIMARY KEY, EmployeeCode int, PYear int, Period tinyint, Amount float, BandCode int,
    PayWay int, LinkSerial int, TransactionDate datetime, Comment nvarchar(500), AddBy nvarchar(50),
    CalculateType int, MDT datetime, WebLinkSerial float, SpecialCostCenter int, CalculateNumber int);

CREATE TABLE WebTransactions (
    Serial int PRIMARY KEY, EmployeeCode int, PYear int, Period tinyint, Amount float, BandCode int,
    PayWay int, LinkSerial int, TransactionDate datetime, Comment nvarchar(500), AddBy nvarchar(50),
    CalculateType int, MDT datetime, WebLinkSerial float, SpecialCostCenter int, CalculateNumber int,
    LinkType int);

CREATE TABLE OverTimeRequests (
    Serial int PRIMARY KEY, EmployeeCode int, RequestDate datetime, RequestDateHijri nvarchar(10),
    RequestReason nvarchar(500), MinutesCount float, RequesStatus tinyint, TrackCode int,
    RecordAddBy nvarchar(50), RecordAddDate datetime, RecordLastChangeBy nvarchar(50),
    RecordChangeDate datetime, AddDateHijri nvarchar(10), Approved1 tinyint, TimeFrom nvarchar(5),
    TimeTo nvarchar(5), OvertimeTypeCode int, MinutesCountAfterFactor float, Cost float, MDT datetime);

CREATE TABLE VacationSpecialBalance (
    Serial int PRIMARY KEY, EmployeeCode int, PYear int, Period tinyint, Balance float,
    VacationCollectCode int, VacationEffectCode int, SpecialDate datetime, TType int,
    Reason nvarchar(500), AddBy nvarchar(50), MDT datetime, WebRequestType int, WebRequestId bigint);

CREATE TABLE ContractsRenewal (
    Serial int PRIMARY KEY, EmployeeCode int, ContractCodeOld int, ContractDateOld datetime,
    ContractExpireDateOld datetime, ContractCodeNew int, ContractDateNew datetime,
    ContractExpireDateNew datetime, MDT datetime, DocumentationDone bit);

CREATE TABLE Promotions (
    Serial int PRIMARY KEY, EmployeeCode int, PromotionDate datetime, PromotionDateHijri nvarchar(10),
    OldSection int, NewSection int, OldPosition int, NewPosition int, OldCostCenter int,
    NewCostCenter int, OldGeneralTypeCode int, NewGeneralTypeCode int, OldLocation int,
    NewLocation int, OldLevel int, NewLevel int, PromotionReasonCode int, Closed bit, MDT datetime);

CREATE TABLE EmployeesSubContracts (
    Serial int PRIMARY KEY, EmployeeCode int, SubContractCode int, SubContractDate datetime,
    SubContractExpireDate datetime, AssignmentTitle nvarchar(500), RecordAddBy nvarchar(50),
    RecordAddDate datetime, MDT datetime, BandCode int, CurrencyCode int, SalaryPayWayCode int,
    Amount float, SectionCode int, CostCenter int, Closed bit, SubContractPositionCode int);

CREATE TABLE LoansRequests (
    Serial int PRIMARY KEY, EmployeeCode int, RequestDate datetime, RequestDateHijri nvarchar(10),
    RequestReason nvarchar(500), LoanAmount float, NumberOfInstallments int, RequestStatusCode int,
    StepNumber int, TrackCode int, RecordAddBy nvarchar(50), RecordAddDate datetime,
    RecordLastChangeBy nvarchar(50), RecordChangeDate datetime, InstallmentLinkSerial int,
    WebLinkSerial int, MDT datetime, BandCode int, CalculateNumber int, InstallmentTypeCode int);

CREATE TABLE ChangeHRStatus (
    EmployeeCode int, OldStatus int, NewStatus int, EffectDate datetime, EffectDateHijri nvarchar(10),
    MyComment nvarchar(500), RecordAddBy nvarchar(50), RecordAddDate datetime,
    ResignationRequestNumber int, MDT datetime);

CREATE TABLE BudgetAll (PYear int, Period int, SectionCode int, PositionCode int, Budget int, MDT datetime);

CREATE TABLE BudgetHistory (PYear int, Period int, SectionCode int, PositionCode int, Budget int, MDT datetime);
