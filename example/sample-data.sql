-- Sample rows for the example, and the rows the tests start from: firm 1, financial year 2026-2027,
-- transaction date 11-Dec-2026. It empties the tables first, so it can be loaded again and again.
TRUNCATE setupparameters, processlock, userimportfilesstat, stockexchangemaster, rpa_benright_dtls, tbl_directpayout_dtls,
    tbl_usedirectbenificiaryright_dtls, tbl_rights_payoutpb_mass, Dirsales, Custmast, Clientbank, Currencymain, BRANCH, stockproperty;
ALTER SEQUENCE seq_rights_payout_orderno RESTART;
ALTER SEQUENCE seq_rights_payout_seqno RESTART;

INSERT INTO setupparameters VALUES ('1', '2026-2027', '01-Apr-2026', '31-Mar-2027', '30-Nov-2026', '10-Dec-2026');

-- SaveDirectpayout: the approved rights of three payout requests and the benefit rights they use.
INSERT INTO stockexchangemaster VALUES ('NSE', 'NS'), ('BSE', 'BS');
INSERT INTO rpa_benright_dtls (rpa_firm_no, rpa_exdpid, rpa_excltcode, requestseqno, rpa_estatus) VALUES
    ('1', 'IN300001', '10000001', 1, 'A'), ('1', 'IN300001', '10000001', 2, 'A'), ('1', 'IN300002', '10000002', 3, 'A'), ('1', 'IN300009', '10000009', 9, 'A');
INSERT INTO tbl_usedirectbenificiaryright_dtls VALUES
    ('1', 'IN300001', '10000001', 1, 'N'), ('1', 'IN300001', '10000001', 2, 'N'), ('1', 'IN300002', '10000002', 3, 'N'), ('1', 'IN300009', '10000009', 9, 'N');

-- ExportDirectpayout: a NEFT payout (S01), one to a BNC client bank (S02) and two from the HCL branch (S03).
INSERT INTO Currencymain VALUES ('INR', 'Indian Rupee');
INSERT INTO BRANCH VALUES ('S01', 'Andheri'), ('S02', 'Pune'), ('S03', 'HCL');
INSERT INTO Custmast VALUES ('1', 'C001', 'Ravi Kumar', 'MUMBAI', 'ravi@client.example', '1001'), ('1', 'C002', 'Asha Rao', 'PUNE', 'asha@client.example', '1002'),
    ('1', 'C003', 'Vijay Shah', 'SURAT', 'vijay@client.example', '1003'), ('1', 'C004', 'Meena Iyer', 'CHENNAI', 'meena@client.example', '1004');
INSERT INTO Clientbank VALUES ('C001', 'BANK', 'HDFC', 'HDFC0000060', '50100012345', '50100012345', 'NEF'), ('C002', 'BANK', 'SBIN', 'BNC', '30200045678', '30200045678', 'NEF'),
    ('C003', 'BANK', 'ICIC', 'ICIC0000104', '00410100789', '00410100789', 'BNC'), ('C004', 'BANK', 'ICIC', 'ICIC0000104', '00410100790', '00410100790', 'NEF');
INSERT INTO Dirsales VALUES ('1', '2026-2027', 'C001', '', 'INR', 'N', 2026101, '11-Dec-2026', 10, 0, 0, 0, 1, 1, 1, 'BANK', 'S01', '11-Dec-2026 10:00:00', 1500.50),
    ('1', '2026-2027', 'C002', '', 'INR', 'N', 2026102, '11-Dec-2026', 5, 0, 0, 0, 1, 2, 1, 'BANK', 'S02', '11-Dec-2026 10:00:00', 820.00),
    ('1', '2026-2027', 'C003', '', 'INR', 'N', 2026103, '11-Dec-2026', 8, 0, 0, 0, 1, 3, 1, 'BANK', 'S03', '11-Dec-2026 10:00:00', 2000.00),
    ('1', '2026-2027', 'C004', ' (HUF)', 'INR', 'N', 2026103, '11-Dec-2026', 3, 0, 0, 0, 1, 4, 1, 'BANK', 'S03', '11-Dec-2026 10:00:00', 350.25);
