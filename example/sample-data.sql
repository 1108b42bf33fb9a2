-- Sample rows for the example, and the rows the tests start from: firm 1, financial year 2026-2027,
-- transaction date 11-Dec-2026. It empties the tables first, so it can be loaded again and again.
TRUNCATE setupparameters, processlock, userimportfilesstat, stockexchangemaster, rpa_benright_dtls, tbl_directpayout_dtls,
    tbl_usedirectbenificiaryright_dtls, tbl_rights_payoutpb_mass, Dirsales, Custmast, Clientbank, Currencymain, BRANCH, stockproperty,
    BL_MASTPOSITION, SCRIPMASTER, COMBOCODE, SCOPEGROUPING, BL_EXPORTFILELOG,
    settlemast, dmatsett, ncnstclr, ledgerbillgen, ledgerbilldetail, clientmaster, clrdepmap, dmatdetail, tax,
    axcibsclient_temp, clientledger, clientmargin,
    mfaapp.Firms, mfaapp.Smstemplates, mfaapp.Dptransactions, Lrtransactions, msajag.Members, msajag.DEPBANK, mfaapp.regionbank, family_map, Groupmembers, mfaapp.inwardtype;
ALTER SEQUENCE seq_rights_payout_orderno RESTART;
ALTER SEQUENCE seq_rights_payout_seqno RESTART;
ALTER SEQUENCE BL_EXPORTFILELOG_SEQ RESTART;

INSERT INTO setupparameters VALUES ('1', '2026-2027', '01-Apr-2026', '31-Mar-2027', '30-Nov-2026', '10-Dec-2026');

-- SaveDirectpayout: the approved rights of three payout requests and the benefit rights they use.
INSERT INTO stockexchangemaster VALUES ('NSE', 'NS'), ('BSE', 'BS');
INSERT INTO rpa_benright_dtls (rpa_firm_no, rpa_exdpid, rpa_excltcode, requestseqno, rpa_estatus) VALUES
    ('1', 'IN300001', '10000001', 1, 'A'), ('1', 'IN300001', '10000001', 2, 'A'), ('1', 'IN300002', '10000002', 3, 'A'), ('1', 'IN300009', '10000009', 9, 'A');
INSERT INTO tbl_usedirectbenificiaryright_dtls VALUES
    ('1', 'IN300001', '10000001', 1, 'N'), ('1', 'IN300001', '10000001', 2, 'N'), ('1', 'IN300002', '10000002', 3, 'N'), ('1', 'IN300009', '10000009', 9, 'N');

-- ExportDirectpayout: two NEFT payouts of one settlement (S01) with one to a BNC client bank (S02) between them, and from
-- the HCL branch (S03) one to a BNC client bank and two others.
INSERT INTO Currencymain VALUES ('INR', 'Indian Rupee');
INSERT INTO BRANCH VALUES ('S01', 'Andheri'), ('S02', 'Pune'), ('S03', 'HCL');
INSERT INTO Custmast VALUES ('1', 'C001', 'Ravi Kumar', 'MUMBAI', 'ravi@client.example', '1001'), ('1', 'C002', 'Asha Rao', 'PUNE', 'asha@client.example', '1002'),
    ('1', 'C003', 'Vijay Shah', 'SURAT', 'vijay@client.example', '1003'), ('1', 'C004', 'Meena Iyer', 'CHENNAI', 'meena@client.example', '1004'),
    ('1', 'C005', 'Kiran Das', 'THANE', 'kiran@client.example', '1005'), ('1', 'C006', 'Lata Nair', 'VAPI', 'lata@client.example', '1006');
INSERT INTO Clientbank VALUES ('C001', 'BANK', 'HDFC', 'HDFC0000060', '50100012345', '50100012345', 'NEF'), ('C002', 'BANK', 'SBIN', 'BNC', '30200045678', '30200045678', 'NEF'),
    ('C003', 'BANK', 'ICIC', 'ICIC0000104', '00410100789', '00410100789', 'BNC'), ('C004', 'BANK', 'ICIC', 'ICIC0000104', '00410100790', '00410100790', 'NEF'),
    ('C005', 'BANK', 'HDFC', 'HDFC0000061', '50100012346', '50100012346', 'NEF'), ('C006', 'BANK', 'SBIN', 'BNC', '30200045679', '30200045679', 'NEF');
INSERT INTO Dirsales VALUES ('1', '2026-2027', 'C001', '', 'INR', 'N', 2026101, '11-Dec-2026', 10, 0, 0, 0, 1, 1, 1, 'BANK', 'S01', '11-Dec-2026 10:00:00', 1500.50),
    ('1', '2026-2027', 'C002', '', 'INR', 'N', 2026102, '11-Dec-2026', 5, 0, 0, 0, 1, 2, 1, 'BANK', 'S02', '11-Dec-2026 10:00:00', 820.00),
    ('1', '2026-2027', 'C005', '', 'INR', 'N', 2026101, '11-Dec-2026', 4, 0, 0, 0, 1, 5, 1, 'BANK', 'S01', '11-Dec-2026 10:00:00', 700.00),
    ('1', '2026-2027', 'C003', '', 'INR', 'N', 2026103, '11-Dec-2026', 8, 0, 0, 0, 1, 3, 1, 'BANK', 'S03', '11-Dec-2026 10:00:00', 2000.00),
    ('1', '2026-2027', 'C006', '', 'INR', 'N', 2026103, '11-Dec-2026', 2, 0, 0, 0, 1, 6, 1, 'BANK', 'S03', '11-Dec-2026 10:00:00', 450.00),
    ('1', '2026-2027', 'C004', ' (HUF)', 'INR', 'N', 2026103, '11-Dec-2026', 3, 0, 0, 0, 1, 4, 1, 'BANK', 'S03', '11-Dec-2026 10:00:00', 350.25);

-- ExportDirectNewpayout: on 11-Dec-2026 two client positions in an equity (100, also in its combo and scope group), an MTF
-- position in an "XX" scrip (200), a CUSPA position in a "CE" scrip (300); the firm's own stock (HO_STK) is left out.
INSERT INTO SCRIPMASTER VALUES ('NSE', 'T', '100', 1, 'DEC2026', 0, 'EQ', '31-Dec-2026', 'INE009A01021', 'INFY', 'CM', 'A', '500209', 'EQ'),
    ('NSE', 'T', '200', 2, 'DEC2026', 0, 'XX', '31-Dec-2026', 'INE467B01029', 'TCS', 'CM', 'A', '', 'BND'),
    ('NSE', 'T', '300', 3, 'DEC2026', 500, 'CE', '31-Dec-2026', 'INE075A01022', 'WIPRO', 'FO', 'B', '507685', 'OPT');
INSERT INTO BL_MASTPOSITION VALUES ('1', '2026-2027', '11-Dec-2026', 'NSE', 'T', '100', 'K1', 'CLIENT01', 'EQ', 100),
    ('1', '2026-2027', '11-Dec-2026', 'NSE', 'T', '100', 'K1', 'CLIENT02', 'EQ', 50), ('1', '2026-2027', '11-Dec-2026', 'NSE', 'T', '200', 'K2', 'MTF_CL01', 'EQ', 70),
    ('1', '2026-2027', '11-Dec-2026', 'NSE', 'T', '300', 'K3', 'CUSPA01', 'EQ', 30), ('1', '2026-2027', '11-Dec-2026', 'NSE', 'T', '100', 'K1', 'HO_STK', 'EQ', 900);
INSERT INTO COMBOCODE VALUES ('NSE', 'T', '100', 'K1', 'DEC2026', 'G1');
INSERT INTO SCOPEGROUPING VALUES ('NSE', 'T', '100', 1, 'G1');

-- Autobenformula: company 7's clearing settlement at branch B01; pending stock variation of AAA 10 in division D1 and 15 in D2
-- (cleared in the afternoon of the finupto date, 11-Dec-2026), of BBB 18; client BO1 in family F01.
INSERT INTO settlemast VALUES (7, 'L01', 'L', 'B01', '05-Dec-2026');
INSERT INTO dmatsett VALUES (7, '2026001', '0008', '0000', 'Y', 'B01');
INSERT INTO ncnstclr VALUES (7, 'D1', 'B1', 'S-AAA', 'AAA', 'INE0AAA01011', 10, 0, '2026001', 'L01', 'L01', '09-Dec-2026', 'LB1', 1, 'BO1', 'Y', 'N', 1),
    (7, 'D2', 'B1', 'S-AAA', 'AAA', 'INE0AAA01011', 15, 0, '2026001', 'L01', 'L01', '11-Dec-2026 15:00:00', 'LB1', 1, 'BO1', 'Y', 'N', 1),
    (7, 'D1', 'B1', 'S-BBB', 'BBB', 'INE0BBB01011', 18, 0, '2026001', 'L01', 'L01', '10-Dec-2026', 'LB1', 1, 'BO1', 'Y', 'N', 1);
INSERT INTO ledgerbillgen VALUES ('LB1', 'C');
INSERT INTO ledgerbilldetail VALUES ('LB1', 'BO1', 'S-AAA', NULL, 0, 250, 250, 0, 'EQ', 'D', 'N', '09-Dec-2026', 'B01'),
    ('LB1', 'BO1', 'S-BBB', NULL, 0, 500, 500, 0, 'EQ', 'D', 'N', '10-Dec-2026', 'B01');
INSERT INTO clientmaster VALUES (1, 'BO1', 'I', 'N', 'F01');

-- Autobenmarginformula: C001 owes 150 and must keep a margin of 200 (a shortfall of 350); C002 is in credit.
INSERT INTO clientmargin VALUES ('1', 'C001', 200, 'N'), ('1', 'C002', 100, 'N');
INSERT INTO clientledger VALUES ('1', 'C001', '01-Dec-2026', 1000, 0), ('1', 'C001', '05-Dec-2026', 0, 850), ('1', 'C001', '12-Dec-2026', 0, 5000),
    ('1', 'C002', '01-Dec-2026', 100, 0), ('1', 'C002', '05-Dec-2026', 0, 500);

-- CuspaSmsemail: payout alerts of branch G01 to beneficiaries 1001 (a DP and an LR alert), 1002 (two delivery reasons)
-- and 1003 (PIN not verified); the firm's settlement code and its SMS template for 2026-2027.
INSERT INTO mfaapp.Firms VALUES ('1', 'NSE01', 'BSE01');
INSERT INTO mfaapp.Smstemplates VALUES ('1', '2026-2027', 2, 'Dear #CLIENT#, payout to #BANK# on #DATE#, DP #DPID# reason #REASON# (#REASONNO#). Help: #ADMINMOBILE#',
    'Notes #NOTES# to #BANK#.', 'Settlement #SETTCODE#');
INSERT INTO mfaapp.Dptransactions VALUES ('1', 'T01', 'G01', 'CM01', 'BK01', 'IN300001', '1001', 500, '1', 'CU01', 5000, 'TX1', '10-Dec-2026', 1, 1, 'S-AAA', 'REF1', 'Y', 'V',
        '50100012345', 'HDFC0000060', 'N', 'R01', 'HDFC Bank', 'Andheri', 1, '12'),
    ('1', 'T01', 'G01', 'CM01', 'BK01', 'IN300001', '1002', 300, '1', 'CU02', 3000, 'TX1', '10-Dec-2026', 2, 1, 'S-BBB', 'REF2', 'Y', 'V',
        '30200045678', 'SBIN0000300', 'N', 'R01', 'SBI', 'Pune', 1, '11'),
    ('1', 'T01', 'G01', 'CM01', 'BK01', 'IN300001', '1002', 200, '1', 'CU03', 2000, 'TX1', '10-Dec-2026', 3, 1, 'S-AAA', 'REF3', 'Y', 'V',
        '30200045678', 'SBIN0000300', 'N', 'R01', 'SBI', 'Pune', 1, '12'),
    ('1', 'T01', 'G01', 'CM01', 'BK01', 'IN300001', '1003', 100, '1', 'CU04', 1000, 'TX1', '10-Dec-2026', 4, 1, 'S-AAA', 'REF4', 'N', 'P',
        '00410100789', 'ICIC0000104', 'N', 'R01', 'ICICI', 'Surat', 1, '12');
INSERT INTO Lrtransactions VALUES ('1', 'T01', 'G01', 'CM01', 'BK01', 'IN300001', '1001', 250, '2', 'CU05', 2500, 'TX1', '10-Dec-2026', 5, 1, 'S-CCC', 'REF5', 'Y', 'V',
    '50100012345', 'HDFC0000060', 'N', 'R01', 'HDFC Bank', 'Andheri', 1, '12');
INSERT INTO msajag.Members VALUES ('CM01', 'DL01', 'G01', 'G01');
INSERT INTO msajag.DEPBANK VALUES ('BK01');
INSERT INTO mfaapp.regionbank VALUES ('R01');
INSERT INTO family_map VALUES ('DL01', 'NSDL', 'NSE', 'CM');
INSERT INTO Groupmembers VALUES ('G01', 'Acme Broking', 'B', 'Branch head', '022-1111', '9800000001', '', '', 'IN', 'Main Road', '', '', '400001', 'Mumbai', 'A1',
    '022-2222-3333', 'help@broker.example', 'broker.example', '', '1800-000');
INSERT INTO mfaapp.inwardtype VALUES ('TX1', NULL, 'Payout alert', '', 'R', 'P', '', '', '', '');

-- Fresh statistics after each load, so that the planner, and with it the order of rows that tie in an ORDER BY,
-- is the same on every run.
ANALYZE;
