-- Stored procedures, view and tables that the given SQL calls; applied by CDBAL when the main
-- database opens. Statements are separated by lines holding only $$ and are re-runnable.
CREATE TABLE IF NOT EXISTS tblbank (BLZ VARCHAR(20) NULL, Bank VARCHAR(255) NULL)
$$
CREATE TABLE IF NOT EXISTS tblbankSchweiz (BLZ VARCHAR(20) NULL, Bank VARCHAR(255) NULL, ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY)
$$
-- Participants of a course whose dates start in [p_start, p_end), one row per person, role and contract.
CREATE OR REPLACE PROCEDURE qryDistinctTeilnehmerDatumBookingMaske(IN p_guid VARCHAR(36), IN p_start DATETIME, IN p_end DATETIME)
SELECT DISTINCT n.GuidIDKurs AS GuidKursID, p.Anrede, p.Nachname, p.GroupIndex, p.Vorname, n.Teamleiter, n.WarteListe,
    n.Teilnehmer, n.Assistent, n.Nachholer, n.Unentschlossen, p.TNID, m.Description, t.Buchungsvermerk, p.Birthday, p.Reference
FROM tblNMKurseTeilnehmer n
JOIN tblKursTimeline d ON d.AutoIDKursDates = n.RefIDtblKursTimeline AND d.GCRecord IS NULL
JOIN tblTeilnehmer p ON p.TNID = n.RefIDtblTeilnehmer AND p.GCRecord IS NULL
LEFT JOIN tblTarifeTeilnehmer t ON t.GuidIDFromCourse = n.GuidIDKurs AND t.RefToTeilnehmer = p.TNID AND t.Expired = 0 AND t.GCRecord IS NULL
LEFT JOIN tblMitgliedschaft m ON m.AutoIDMitgliedschaft = t.RefIDToTarif
WHERE n.GCRecord IS NULL AND n.GuidIDKurs = p_guid AND d.StartTime >= p_start AND d.StartTime < p_end
ORDER BY p.Nachname, p.Vorname
$$
CREATE OR REPLACE PROCEDURE qryDistinctTeilnehmer(IN p_guid VARCHAR(36))
CALL qryDistinctTeilnehmerDatumBookingMaske(p_guid, '1000-01-01', '9999-12-31')
$$
-- As above without team leaders, for dates that start at or after p_start and end by p_end.
CREATE OR REPLACE PROCEDURE qryDistinctTeilnehmerOhneTeamleaderMitDatum(IN p_guid VARCHAR(36), IN p_start DATETIME, IN p_end DATETIME)
SELECT DISTINCT n.GuidIDKurs AS GuidKursID, p.Anrede, p.Nachname, p.GroupIndex, p.Vorname, n.Teamleiter, n.WarteListe,
    n.Teilnehmer, n.Assistent, n.Nachholer, n.Unentschlossen, p.TNID, m.Description, t.Buchungsvermerk, p.Birthday, p.Reference
FROM tblNMKurseTeilnehmer n
JOIN tblKursTimeline d ON d.AutoIDKursDates = n.RefIDtblKursTimeline AND d.GCRecord IS NULL
JOIN tblTeilnehmer p ON p.TNID = n.RefIDtblTeilnehmer AND p.GCRecord IS NULL
LEFT JOIN tblTarifeTeilnehmer t ON t.GuidIDFromCourse = n.GuidIDKurs AND t.RefToTeilnehmer = p.TNID AND t.Expired = 0 AND t.GCRecord IS NULL
LEFT JOIN tblMitgliedschaft m ON m.AutoIDMitgliedschaft = t.RefIDToTarif
WHERE n.GCRecord IS NULL AND n.GuidIDKurs = p_guid AND n.Teamleiter = 0 AND d.StartTime >= p_start AND d.EndTime <= p_end
ORDER BY p.Nachname, p.Vorname
$$
CREATE OR REPLACE PROCEDURE qryDistinctTeilnehmerOhneTeamleader(IN p_guid VARCHAR(36))
CALL qryDistinctTeilnehmerOhneTeamleaderMitDatum(p_guid, '1000-01-01', '9999-12-31')
$$
-- Courses (by course template) in which the person p_tnid leads or assists.
CREATE OR REPLACE PROCEDURE getDistinctKurseKursleiter(IN p_tnid INT)
SELECT DISTINCT d.Kursname, p.Vorname, p.Nachname,
    CASE WHEN COALESCE(p.Nachname, '') = '' THEN COALESCE(NULLIF(p.OrganisationName, ''), p.Vorname)
         WHEN COALESCE(p.Vorname, '') = '' THEN p.Nachname ELSE CONCAT(p.Nachname, ', ', p.Vorname) END AS DisplayName,
    d.KursIDReftblKursPool AS KursID, p.repGuid
FROM tblNMKurseTeilnehmer n
JOIN tblKursTimeline d ON d.AutoIDKursDates = n.RefIDtblKursTimeline AND d.GCRecord IS NULL
JOIN tblTeilnehmer p ON p.TNID = n.RefIDtblTeilnehmer AND p.GCRecord IS NULL
WHERE n.GCRecord IS NULL AND n.RefIDtblTeilnehmer = p_tnid AND (n.Teamleiter <> 0 OR n.CoTrainer <> 0 OR n.Assistent <> 0)
ORDER BY d.Kursname
$$
-- Courses (not deleted, status 34) with template, place and the number of participants, waiting and make-up persons.
CREATE OR REPLACE PROCEDURE viewKursDetailsProc()
SELECT e.GuidKursID, e.KursIDReftblKursPool AS IDKursPool, e.Kursnummer, k.KursBezeichung, e.DisplayedKursName,
    e.StartTimePersistent AS StartTime, e.EndTimePersistent AS EndTime, e.Status, e.isNotBookable, e.IsWebPublished AS isWebPublished,
    k.Kursgruppe, e.BruttoPreis, k.TeilnehmerLimit,
    (SELECT COUNT(DISTINCT n.RefIDtblTeilnehmer) FROM tblNMKurseTeilnehmer n WHERE n.GuidIDKurs = e.GuidKursID AND n.Teilnehmer <> 0 AND n.GCRecord IS NULL) AS TeilnehmerAnzahl,
    (SELECT COUNT(DISTINCT n.RefIDtblTeilnehmer) FROM tblNMKurseTeilnehmer n WHERE n.GuidIDKurs = e.GuidKursID AND n.WarteListe <> 0 AND n.GCRecord IS NULL) AS Warteliste,
    (SELECT COUNT(DISTINCT n.RefIDtblTeilnehmer) FROM tblNMKurseTeilnehmer n WHERE n.GuidIDKurs = e.GuidKursID AND n.Nachholer <> 0 AND n.GCRecord IS NULL) AS NachholerAnzahl,
    s.KursStandortID AS KursOrtID, s.Standortname, r.Raum
FROM tblKursTimelineMainEntry e
LEFT JOIN tblKursPool k ON k.IDKursPool = e.KursIDReftblKursPool
LEFT JOIN tblKursortDetails r ON r.IDtblStandortDetails = e.KursRaumID
LEFT JOIN tblKursstandorte s ON s.KursStandortID = r.refTotblKurstandorte
WHERE e.GCRecord IS NULL AND e.Status <> 34
ORDER BY e.StartTimePersistent
$$
-- Instalments not yet paid (not processed, voided or marked for deletion) with payer, contract and course.
CREATE OR REPLACE PROCEDURE qryOffenePostenErweitert()
SELECT c.AutoIDCashTermin, c.Ausfuehrungstermin, c.CashBetrag, c.paymentAmountStatus,
    CASE WHEN c.IsGutschrift <> 0 OR c.Auszahlung <> 0 THEN -ABS(c.CashBetrag) ELSE c.CashBetrag END - c.paymentAmountStatus AS OffenerBetrag,
    c.Mahnstufe, p.TNID, p.Anrede, p.Vorname, p.Nachname, t.AutoIDNMTeilnehmerTarife, m.Description, e.DisplayedKursName, e.Kursnummer
FROM tblCashTermine c
LEFT JOIN tblTarifeTeilnehmer t ON t.AutoIDNMTeilnehmerTarife = c.ReferenzTeilnehmerTarif
LEFT JOIN tblTeilnehmer p ON p.TNID = COALESCE(c.Besteller, t.RefToTeilnehmer)
LEFT JOIN tblMitgliedschaft m ON m.AutoIDMitgliedschaft = t.RefIDToTarif
LEFT JOIN tblKursTimelineMainEntry e ON e.GuidKursID = t.GuidIDFromCourse
WHERE c.GCRecord IS NULL AND c.isProcessedCashTermine = 0 AND c.entwertet = 0 AND c.forDeletion = 0
ORDER BY c.Ausfuehrungstermin
$$
-- Per participant, course and contract of courses that monitor attendance: dates attended, dates booked and billing flags.
CREATE OR REPLACE PROCEDURE qryCountAnwesenheitAbwesenheit()
SELECT n.RefIDtblTeilnehmer, SUM(n.Anwesend <> 0) AS SummevonAnwesend, COUNT(*) AS AnzahlvonAnwesend, p.Anrede, p.Vorname, p.Nachname,
    n.GuidIDKurs, k.BenoetigteZertifikatsTage, n.mitTarifVerrechnet + 0 AS mitTarifVerrechnet,
    n.mitZertifikatAbgerechnet + 0 AS mitZertifikatAbgerechnet, t.AutoIDNMTeilnehmerTarife
FROM tblNMKurseTeilnehmer n
JOIN tblKursTimeline d ON d.AutoIDKursDates = n.RefIDtblKursTimeline AND d.GCRecord IS NULL
JOIN tblKursPool k ON k.IDKursPool = d.KursIDReftblKursPool
JOIN tblTeilnehmer p ON p.TNID = n.RefIDtblTeilnehmer
LEFT JOIN tblTarifeTeilnehmer t ON t.GuidIDFromCourse = n.GuidIDKurs AND t.RefToTeilnehmer = n.RefIDtblTeilnehmer AND t.GCRecord IS NULL
WHERE n.GCRecord IS NULL AND n.Teilnehmer <> 0 AND k.MonitorTeilnahmeAnzahl = 1
GROUP BY n.RefIDtblTeilnehmer, p.Anrede, p.Vorname, p.Nachname, n.GuidIDKurs, k.BenoetigteZertifikatsTage, n.mitTarifVerrechnet,
    n.mitZertifikatAbgerechnet, t.AutoIDNMTeilnehmerTarife
$$
-- Team leaders and assistants of a course with its start, name, room and place.
CREATE OR REPLACE PROCEDURE qryKursbasisdatenMitTeamleaderUndAssistenten(IN p_guid VARCHAR(36))
SELECT DISTINCT p.Vorname, p.Nachname, n.Teamleiter, e.StartTimePersistent AS StartTime, e.DisplayedKursName, r.Raum, s.Standortname,
    n.GuidIDKurs, n.Assistent
FROM tblNMKurseTeilnehmer n
JOIN tblTeilnehmer p ON p.TNID = n.RefIDtblTeilnehmer AND p.GCRecord IS NULL
JOIN tblKursTimelineMainEntry e ON e.GuidKursID = n.GuidIDKurs AND e.GCRecord IS NULL
LEFT JOIN tblKursortDetails r ON r.IDtblStandortDetails = e.KursRaumID
LEFT JOIN tblKursstandorte s ON s.KursStandortID = r.refTotblKurstandorte
WHERE n.GCRecord IS NULL AND n.GuidIDKurs = p_guid AND (n.Teamleiter <> 0 OR n.Assistent <> 0)
ORDER BY p.Nachname, p.Vorname
$$
-- Payment dates (not voided or marked for deletion) of contracts, with contract, payer and course.
CREATE OR REPLACE VIEW viewAuswertung AS
SELECT c.OriginalNetto, c.AnzahlZahlungen, c.CashBetrag, c.Ausfuehrungstermin, c.isProcessedCashTermine, c.processedSpecialESR,
    c.Barzahlung, c.CreatorCashTermin, c.Mahnstufe, c.Rabatt, c.RabattText, t.Anmeldeart, t.Expired, t.Prolongued, m.Description,
    p.Vorname, p.Nachname,
    CASE WHEN COALESCE(p.Nachname, '') = '' THEN COALESCE(NULLIF(p.OrganisationName, ''), p.Vorname)
         WHEN COALESCE(p.Vorname, '') = '' THEN p.Nachname ELSE CONCAT(p.Nachname, ', ', p.Vorname) END AS DisplayName,
    e.DisplayedKursName AS Kursname, e.Kursnummer, r.refTotblKurstandorte AS KursOrtID, e.KursRaumID, k.KursBezeichung, c.entwertet,
    k.Kursgruppe, s.Standortname AS Standort, r.Raum
FROM tblCashTermine c
JOIN tblTarifeTeilnehmer t ON t.AutoIDNMTeilnehmerTarife = c.ReferenzTeilnehmerTarif
LEFT JOIN tblMitgliedschaft m ON m.AutoIDMitgliedschaft = t.RefIDToTarif
LEFT JOIN tblTeilnehmer p ON p.TNID = t.RefToTeilnehmer
LEFT JOIN tblKursTimelineMainEntry e ON e.GuidKursID = t.GuidIDFromCourse
LEFT JOIN tblKursPool k ON k.IDKursPool = e.KursIDReftblKursPool
LEFT JOIN tblKursortDetails r ON r.IDtblStandortDetails = e.KursRaumID
LEFT JOIN tblKursstandorte s ON s.KursStandortID = r.refTotblKurstandorte
WHERE c.GCRecord IS NULL AND c.entwertet = 0 AND c.forDeletion = 0
