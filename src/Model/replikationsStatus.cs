/*
 * Persistent entry of one replication change. guidToUse names the record, propertyClass its class
 * and Status the kind of change, while timeStamp and user record when and by whom; verarbeitet is
 * a flag kept per entry. Both enums are stored by their numeric values, so the position of each
 * implicitly numbered member is part of the stored data.
 */
using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A change that waits for replication: which record (guidToUse, the repGuid) of which class
    /// changed how, when and by whom.
    /// </summary>
    public class replikationsStatus : XPCustomObject
    {
        /// <summary>
        /// Members without an explicit value are numbered from 0 in listed order
        /// (AgendaEditorKurspool 0, Audit 2, ModificationInfo 10, Zahlungstermine 62), so inserting
        /// or reordering them shifts the meaning of rows already stored. A new plain member must go
        /// before the alias block: placed after tblTeilnehmerRelations, it would get
        /// tblRelatedParticipantRelation (53) plus one, which is 54 and collides with
        /// tblShoppingBasket.
        /// </summary>
        public enum propClass
        {
            AgendaEditorKurspool,
            AgendaEditorKursTimeline,
            Audit,
            Bildungsteilnehmer,
            centralGeneratedDocuments,
            centralStorageEngine,
            ChannelSets,
            clsTblCD,
            clsTblKT,
            contactDetails,
            ModificationInfo,
            NMCash,
            NMKurseTeilnehmer,
            NMTeilnehmer,
            Personalakte,
            personalAkteDetails,
            personalAkteDokumente,
            ProjectBaseTemplate,
            Projects,
            ProjectsAppointment,
            ProjectsTask,
            tarifbuchung,
            TarifeTeilnehmer,
            TarifTeilnehmer,
            tbl_login,
            tblAddress,
            tblCashTermine,
            tblCommonStorages,
            tblContactDetails,
            tblCourseBookingGroups,
            tblCourseCategory,
            tblCourseCategorySync,
            tblCourseDetailedGroupingSync,
            tblCoursGroupingDetailed,
            tblDebitoren_Kreditoren_Management,
            tblGlobalWaitingList,
            tblKonto,
            tblKursGruppen,
            tblKursGruppenSync,
            tblKursortDetails,
            tblKursPool,
            tblKursstandorte,
            tblKursTimeline,
            tblKursTimelineMainEntry,
            tblMitgliedschaft,
            tblNMKurseTarife,
            tblNMKurseTeilnehmer,
            tblNMKurseTeilnehmer_Bearbeiten,
            tblNotizen,
            tblOrders,
            tblProducts,
            tblPublicEnums,
            tblRechnungsbetrag,
            tblRelatedParticipantRelation,
            tblShoppingBasket,
            tblTarifCategories,
            tblTarifeTeilnehmer,
            tblTarifeTeilnehmer_Bearbeiten,
            tblTarifGruppen,
            tblTeilnehmer,
            tblTeilnehmerCommonStorages,
            tblTeilnehmerTarif,
            Zahlungstermine,
            // The names dbMaps uses for the classes that loadFieldList catalogues
            tblAgendaEditorKurspool = AgendaEditorKurspool,
            tblAgendaEditorKursTimeline = AgendaEditorKursTimeline,
            tblAudit = Audit,
            /// <summary>
            /// Each alias shares its target's number; for example, tblAuditChanges and
            /// ModificationInfo are both 10, so a row written with either reads back equal to both.
            /// Enum.Parse accepts either name, while ToString on such a value may return either
            /// one.
            /// </summary>
            tblAuditChanges = ModificationInfo,
            tblCashTermin = tblCashTermine,
            tblCentralGeneratedDocuments = centralGeneratedDocuments,
            tblCentralStorageEngine = centralStorageEngine,
            tblChannelSets = ChannelSets,
            tblDebitorenKreditorenManagement = tblDebitoren_Kreditoren_Management,
            tblPersonalakte = Personalakte,
            tblPersonalakteDetails = personalAkteDetails,
            tblPersonalakteDokumente = personalAkteDokumente,
            tblTarifCategory = tblTarifCategories,
            tblTeilnehmerAdressen = tblAddress,
            tblTeilnehmerRelations = tblRelatedParticipantRelation
        }

        /// <summary>
        /// Nineteen statuses numbered 0 to 18 in listed order. Differently spelled variants such as
        /// add (0) and ADD (1), or created (4) and Created (5), are separate values, so a
        /// comparison against one never matches the other.
        /// </summary>
        public enum repStatus
        {
            add,
            ADD,
            awaitingUpdate,
            changed,
            created,
            Created,
            datensatzVorhandenKeineAenderung,
            Delete,
            deleted,
            einfuegen,
            geloescht,
            neu,
            PropChange,
            saveAndMafInsert,
            toAdd,
            toDelete,
            toUpdate,
            zuErstellen,
            zuLoeschen
        }

        public replikationsStatus(Session session) : base(session) { }
        public replikationsStatus() : base() { }

        /// <summary>
        /// A string rather than an XPO reference, so one column serves every class that
        /// propertyClass can name.
        /// </summary>
        public string guidToUse { get; set; }
        public propClass propertyClass { get; set; }
        public repStatus Status { get; set; }
        public DateTime timeStamp { get; set; }
        public string user { get; set; }
        public bool verarbeitet { get; set; }
    }
}
