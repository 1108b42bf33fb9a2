-- Sample rows for the example, and the rows the tests start from: firm 1, financial year 2026-2027,
-- transaction date 11-Dec-2026. It empties the tables first, so it can be loaded again and again.
TRUNCATE setupparameters, processlock, userimportfilesstat, stockexchangemaster, rpa_benright_dtls, tbl_directpayout_dtls,
    tbl_usedirectbenificiaryright_dtls, tbl_rights_payoutpb_mass;
ALTER SEQUENCE seq_rights_payout_orderno RESTART;
ALTER SEQUENCE seq_rights_payout_seqno RESTART;

INSERT INTO setupparameters VALUES ('1', '2026-2027', '01-Apr-2026', '31-Mar-2027', '30-Nov-2026', '10-Dec-2026');

-- SaveDirectpayout: the approved rights of three payout requests and the benefit rights they use.
INSERT INTO stockexchangemaster VALUES ('NSE', 'NS'), ('BSE', 'BS');
INSERT INTO rpa_benright_dtls (rpa_firm_no, rpa_exdpid, rpa_excltcode, requestseqno, rpa_estatus) VALUES
    ('1', 'IN300001', '10000001', 1, 'A'), ('1', 'IN300001', '10000001', 2, 'A'), ('1', 'IN300002', '10000002', 3, 'A'), ('1', 'IN300009', '10000009', 9, 'A');
INSERT INTO tbl_usedirectbenificiaryright_dtls VALUES
    ('1', 'IN300001', '10000001', 1, 'N'), ('1', 'IN300001', '10000001', 2, 'N'), ('1', 'IN300002', '10000002', 3, 'N'), ('1', 'IN300009', '10000009', 9, 'N');
