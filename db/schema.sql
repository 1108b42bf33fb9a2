-- The tables, sequences and functions that the direct payout jobs and the session's helpers read and
-- write, with the columns the code names, in their plainest form. DATE is Oracle's date (with time).

-- Ldcommon.ldclasslibrary: the firm's setup for each financial year, process locks, exported files.
CREATE TABLE setupparameters (firmnumber varchar(10), financialyear varchar(9), startdt date, enddt date, settfinupto date, settcompstartdt date);
CREATE TABLE processlock (firmnumber varchar(10), processcode varchar(10), processname varchar(60), lockdate date);
CREATE TABLE userimportfilesstat (firmnumber varchar(10), userid varchar(30), importdatetime date, importtype varchar(10), filename varchar(500),
    subtype1 varchar(60), subtype2 varchar(60), subtype3 numeric, totalrecords numeric, importedrecords numeric, filesize numeric,
    filedatetime date, rejectedrecords numeric, amount numeric);

-- SaveDirectpayout: approved benefit rights, the payouts and rights transfers it writes, stock exchanges.
CREATE TABLE stockexchangemaster (stockexchangecode varchar(10), shortcode varchar(4));
CREATE TABLE rpa_benright_dtls (rpa_firm_no varchar(10), rpa_exdpid varchar(16), rpa_excltcode varchar(16), requestseqno numeric, rpa_estatus char(1),
    rpa_requestid varchar(20), rpa_apporderno varchar(20), rpa_branchcode varchar(10), rpa_dpseqno varchar(20), rpa_tostock_exchange varchar(10),
    creditquantity numeric, rpa_createdon date);
CREATE TABLE tbl_directpayout_dtls (firm_no varchar(10), dpid varchar(16), clientid varchar(16), hostseqno numeric, requestid varchar(20), erpapporderno varchar(20),
    dpseqno varchar(20), quantity numeric, isinno varchar(12), stockexchangecode varchar(10), passflag varchar(10), createdon date);
CREATE TABLE tbl_usedirectbenificiaryright_dtls (firm_no varchar(10), dpid varchar(16), acctid varchar(16), seqnumber numeric, tradeflag char(1));
CREATE TABLE tbl_rights_payoutpb_mass (firm_no varchar(10), transfer_order_no numeric, sequence_no numeric, sdpid varchar(16), sacctid varchar(16), recid numeric,
    dpseqno varchar(20), exchangecode varchar(10), branchcode varchar(10), debitqty numeric, creditqty numeric, lodgeno varchar(20), lodgebook varchar(20),
    source varchar(12), target varchar(12), remarks varchar(100), consecutive numeric, tradedate date, processby varchar(10), transferdate date, createdon date);
CREATE SEQUENCE seq_rights_payout_orderno;
CREATE SEQUENCE seq_rights_payout_seqno;

-- ExportDirectpayout: the bank payouts (Dirsales) of each client, its bank account and branch; a client's stock properties.
CREATE TABLE Dirsales (Firmnumber varchar(10), Finyear varchar(9), Actcode varchar(16), Cldomen varchar(30), Curcode varchar(3), Setttype varchar(4),
    Settno numeric, settdate date, Daysales numeric, Lastdaysales numeric, Daysalesb numeric, Lastdaysalesb numeric, Exchrate numeric, autono numeric,
    BANKCODE numeric, DPACCTYPE varchar(10), SALESBRANCHCODE varchar(10), RELEASEDATETIME date, NETAMT numeric(15,2));
CREATE TABLE Custmast (Firmnumber varchar(10), Actcode varchar(16), Lname varchar(100), Actcodecity varchar(30), Email varchar(100), CLKYCNO varchar(10));
CREATE TABLE Clientbank (CLCODE varchar(16), ACTYPE varchar(10), BANKNAME varchar(30), BRANCHCODE varchar(11), ACCNUM varchar(20), CLBKACCNUM varchar(20), BCTYPE varchar(4));
CREATE TABLE Currencymain (Curcode varchar(3), Curdesv varchar(30));
CREATE TABLE BRANCH (BRANCHCODE varchar(10), Branchname varchar(30));
CREATE TABLE stockproperty (actcode varchar(16), propertyname varchar(30), propertyvalue varchar(100));
-- A client's stock property by name, else the default.
CREATE FUNCTION GETSTOCKPROPERTY(tcpropertyname varchar, tcactcode varchar, tcdefault varchar) RETURNS varchar LANGUAGE sql STABLE AS
$$ SELECT coalesce((SELECT max(propertyvalue) FROM stockproperty WHERE propertyname = tcpropertyname AND actcode = tcactcode), tcdefault) $$;

-- ExportDirectNewpayout: the day's open positions, the scrip master and the log that numbers the export files.
CREATE TABLE BL_MASTPOSITION (FIRMNUMBER varchar(10), FINANCIALYEAR varchar(9), TRANSACTIONDATE date, EXCHCD varchar(6), SEGMENTCODE varchar(2),
    SCRIPKEY varchar(12), COMBOKEY varchar(12), BENEFICIARYCODE varchar(20), SERIESID varchar(4), OPEN_NETH numeric);
CREATE TABLE SCRIPMASTER (EXCHCD varchar(6), SEGMENTCODE varchar(2), SCRIPKEY varchar(12), XPIE numeric, COMBOMONTH varchar(10), D4STRIKEPRICE numeric,
    OPTIONTYPE varchar(2), EXPIRYDATE date, ISIN varchar(12), SECURITYSYMBOL varchar(20), BUSINESSSEG varchar(10), GROUPNAME varchar(10),
    SECCODE varchar(12), DPINSTRTYPE varchar(10));
CREATE TABLE COMBOCODE (EXCHCD varchar(6), SEGMENTCODE varchar(2), SCRIPKEY varchar(12), COMBOKEY varchar(12), COMBOMONTH varchar(10), COMBOMAPPING varchar(12));
CREATE TABLE SCOPEGROUPING (EXCHCD varchar(6), SEGMENTCODE varchar(2), SCRIPKEY varchar(12), XPIE numeric, GRPOPTIONKEY varchar(12));
CREATE TABLE BL_EXPORTFILELOG (EXPORTSEQ numeric, FIRMNUMBER varchar(10), CREATEDATETIME date, CREATEBY varchar(30), TRANSACTIONDATE date, TYPE varchar(10),
    SCRIPKEY varchar(12), FILENAME varchar(500), SUBTYPE1 varchar(10), SUBTYPE2 varchar(10), TRACLIENT1 varchar(20), USERFILENAME varchar(30));
CREATE SEQUENCE BL_EXPORTFILELOG_SEQ;

-- Autobenformula (and LdAddon's getSettlementmaster): settlements, the cleared stock of each bill (ncnstclr), the bills
-- and their details, the clients, the depository maps and the bills' taxes.
CREATE TABLE settlemast (companyid numeric, setttype varchar(4), setttypegroup varchar(4), branchcode varchar(10), completeenddt date);
CREATE TABLE dmatsett (companyid numeric, settno varchar(10), setttype varchar(4), setno varchar(4), filler1 char(1), branchcode varchar(10));
CREATE TABLE ncnstclr (companyid numeric, division varchar(4), booktype varchar(4), scripcode varchar(12), scripname varchar(30), isinno varchar(12),
    stockvariation numeric, pendingtotaltrdqty numeric, settlementno varchar(10), settlementtype varchar(4), setttype varchar(4), transactiondt date,
    lbillno varchar(12), firmnumber numeric, boid varchar(16), filler8 char(1), iscorrection char(1), tnoofdays numeric);
CREATE TABLE ledgerbillgen (lbillno varchar(12), lbillstatus char(1));
CREATE TABLE ledgerbilldetail (lbillno varchar(12), boid varchar(16), scripcode varchar(12), tradetransfertype varchar(4), cufromqty numeric, balquantity numeric,
    cutoqty numeric, cuorgqty numeric, instype varchar(4), correctiontype varchar(4), iscorrection char(1), transactiondt date, branchcode varchar(10));
CREATE TABLE clientmaster (firmnumber numeric, boid varchar(16), firmtype char(1), filler22 char(1), bkareacode varchar(10));
CREATE TABLE clrdepmap (lbillno varchar(12), firmnumber numeric, applfor char(1), filler4 char(1));
CREATE TABLE dmatdetail (transrefno varchar(12), firmnumber numeric, boid varchar(16), scripcode varchar(12), destinationboid varchar(16));
CREATE TABLE tax (companyid numeric, lbillno varchar(12), taxname varchar(10), filler3 varchar(10));

-- Autobenmarginformula: the clients of a run (axcibsclient_temp); riskdetails.riskinfo reads the client ledger and margins.
CREATE TABLE axcibsclient_temp (instid varchar(30), datasessionid numeric, pc_paytoclient varchar(10));
CREATE TABLE clientledger (firmnumber varchar(10), client_code varchar(10), vdate date, debit numeric, credit numeric);
CREATE TABLE clientmargin (firmnumber varchar(10), client_code varchar(10), marginrequired numeric, balfrompoa char(1));

-- CuspaSmsemail: the firm's settlement codes and SMS templates, the payout alerts (DP and LR transactions), the members,
-- banks and regions they name, the family map, the group members (branches) and the inward types.
CREATE SCHEMA mfaapp;
CREATE SCHEMA msajag;
CREATE TABLE mfaapp.Firms (Firm_number varchar(10), nse_cmbsettcode varchar(10), Bse_cmbsettcode varchar(10));
CREATE TABLE mfaapp.Smstemplates (Firm_number varchar(10), Financial_year varchar(9), Messagetype numeric, Headertext varchar(500), TransactionSMSText varchar(500), Footertext varchar(500));
CREATE TABLE mfaapp.Dptransactions (Firm_number varchar(10), Trading_branch varchar(12), Giving_branch varchar(12), Clrmemcode varchar(10), BANK_CODE varchar(10),
    Dpid varchar(16), Beneficiary varchar(16), Netpayout numeric, Slnof_cusa varchar(10), Cusa varchar(20), Netamount numeric, Txncode varchar(10), Dptransdate date,
    Dptransno numeric, Dptransline numeric, Scripcode varchar(12), Referencenumber varchar(20), Pinverified varchar(1), Verificationstatus varchar(10),
    bankaccountno varchar(20), ifsc varchar(11), payout_mode varchar(1), region_code varchar(10), banknameto varchar(30), bankbranchto varchar(30),
    alerts_flag numeric, deliveryreason varchar(10));
CREATE TABLE Lrtransactions (Firm_number varchar(10), Trading_branch varchar(12), Giving_branch varchar(12), Clrmemcode varchar(10), BANK_CODE varchar(10),
    Dpid varchar(16), Beneficiary varchar(16), Netpayout numeric, Slnofcusa varchar(10), Cusacode varchar(20), Netamount numeric, Txncode varchar(10), Lrtransdate date,
    Lrtransno numeric, Lrtransline numeric, Scripcode varchar(12), Referencenumber varchar(20), Pinverified varchar(1), Verificationstatus varchar(10),
    bankaccountno varchar(20), ifsc varchar(11), payout_mode varchar(1), region_code varchar(10), banknameto varchar(30), bankbranchto varchar(30),
    alerts_flag numeric, deliveryreason varchar(10));
CREATE TABLE msajag.Members (Clrmemcode varchar(10), Dealer_code varchar(10), group_code varchar(12), Branch_code varchar(12));
CREATE TABLE msajag.DEPBANK (BANK_CODE varchar(10));
CREATE TABLE mfaapp.regionbank (REGION_CODE varchar(10));
CREATE TABLE family_map (clrmemcode varchar(10), depository varchar(10), exchangecode varchar(10), family_segment varchar(4));
CREATE TABLE Groupmembers (Group_code varchar(12), Group_companyname varchar(60), ROLE_CODE varchar(1), Name1 varchar(60), Group_tel varchar(20), Group_mobile varchar(15),
    Group_fax varchar(20), Group_web varchar(60), Country_code varchar(4), Address1 varchar(60), Address2 varchar(60), Address3 varchar(60), pincode varchar(10),
    CITY varchar(30), PRINCIPLE_APPCODE varchar(10), contactintimation1complaintcell varchar(20), contactintimation1complaintcellemail varchar(60),
    group_website varchar(60), wave varchar(10), group_tollfree varchar(15));
CREATE TABLE mfaapp.inwardtype (txncode varchar(10), TRANSACTIONTEXT1 varchar(200), ACCOUNTOPENNINGTEXT varchar(200), Supp_allowdate varchar(11), RESIDENTSTATUS varchar(1),
    inwardingtype varchar(1), daterange varchar(30), EntDate varchar(11), InitiatedBy varchar(30), ClaimType varchar(10));
