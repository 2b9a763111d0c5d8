/*
 * Builds the columns and getters for participants' contact details when the selection spans
 * several courses. For each export configuration, ordered by TeilnehmerArt, every contact kind
 * becomes a column. Kinds found in the email priority list also get a bool "_Auswahl" column that
 * starts unchecked. Those email/checkbox pairs are then written into the base mapping in priority
 * order, which decides which address PrepareDataGridView pre-checks. ClearMailMapping discards the
 * assignment caches and the cached multi-booking answer, so both are rebuilt after a checkbox
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using K3;
using K3.classes;
using K3Daten;
using K3Daten.Data.Comparer;

namespace K3Daten.Data.ContactAddressSelection
{
    public class FlexibleEmailSelectionManyCoursesFactory : FlexibleEmailSelectionBaseFactory
    {
        //
        // -----------------------------------------------------
        // Private fields
        // -----------------------------------------------------
        //

        private HashSet<ComplexMailingRelations>?                    _participantEmailAddressAssignments = null;
        /// <summary>
        /// Keyed by an int id and filled elsewhere. It is set back to null by ClearMailMapping.
        /// </summary>
        private Dictionary<int, HashSet<tblTarifeTeilnehmer>>?       _participantToBookingMapping        = null;
        private Dictionary<int, HashSet<tblKursTimelineMainEntry>>?  _participantToCourseMapping         = null;
        private bool                                                 _wantsMailingEntriesForEachBooking  = false;
        /// <summary>
        /// Caches the result of HasParticipantsWithMoreThanOneBooking. Null means it is not yet
        /// computed.
        /// </summary>
        private bool?                                                _hasParticipantsWithMoreThanOneBooking = null;


        //
        // -----------------------------------------------------
        // Constructor
        // -----------------------------------------------------
        //
        public
        FlexibleEmailSelectionManyCoursesFactory( IReadOnlyList<IParticipantBookingRelation> originalContactSelectionRecords )
        : base( originalContactSelectionRecords )
        { }



        protected override void
        CreateContactKindFieldsAndGetters( Dictionary<string, Func<XpandoWorkbenchItem, Object?>> fieldsAndGettersMapping
                                         , IEnumerable<TeilnehmerExportConfiguration>             teilnehmerConfigs
                                         )
        {
            //
            // -----------------------------------------------------
            // The key for the EmailFieldNamesToCheckEditColumnNamesMappingField mapping
            // is the machine name description or internal name of the email field and the prefixes
            // of the participants of the teilnehmer config it belongs to.
            // The value is the internal name of the column in the generated xpando source.
            // -----------------------------------------------------
            //
            string? emailCaption;

            // Clearing first lets the columns be built again without duplicate-key failures when
            // the mapping is refilled.
            EmailFieldNamesToCheckEditColumnNamesMappingField.Clear();
            // If the configured priority list is null or empty, the global email comparison list
            // is used instead, and the base flag records that the fallback happened.
            var emailPrioList = publicProperties.Instance().PropertiesClass.EMailAdressenPriorisierung;

            if (                    emailPrioList   == null
                || false == emailPrioList.Any()
               )
            {
                if (false == NoEmailPriosMaintainedWarningShownField)
                {
                    NoEmailPriosMaintainedWarningShownField = true;
                }
                emailPrioList = globaleWerte.Instance().vergleichsListeEmails.ToList();
            }

            var checkboxFieldMappings = new Dictionary<string, string>();

            // Ordering by TeilnehmerArt fixes the column order, and it also sets the order of
            // checkboxes that share the same priority.
            foreach (var teilnehmerConfig in teilnehmerConfigs.OrderBy(tcf => tcf.TeilnehmerArt))
            {
                string tnArtAbbr = teilnehmerConfig.TeilnehmerArt.GetAbbreviation(maxlen: 1);

                //
                // -----------------------------------------------------
                // Build the EmailFieldNamesToCheckEditColumnNamesMappingField mapping
                // and  the fieldsAndGettersMapping fields for the email contact details.
                // -----------------------------------------------------
                //
                foreach (string kontaktArt in teilnehmerConfig.KontaktArten)
                {
                    // The participant's one-letter abbreviation, then "K_", then the contact kind.
                    // Appending "_Auswahl" gives the checkbox column.
                    var contactDetailFieldName = tnArtAbbr + @"K_" + kontaktArt;

                    // Only contact kinds that exactly match an entry in the priority list get a
                    // checkbox. All other kinds still get a value column below.
                    if (emailPrioList.Any(predicate: em => string.CompareOrdinal(em, kontaktArt) == 0))
                    {
                        //
                        // Prepare a selection field for email contact kinds
                        // in the generated flexible email mapping.
                        emailCaption = contactDetailFieldName + "_Auswahl";

                        checkboxFieldMappings.Add(key  : contactDetailFieldName
                                                 , value: emailCaption
                                                 );
                        // Every row starts unchecked. PrepareDataGridView later sets the first
                        // non-blank email per row.
                        fieldsAndGettersMapping.Add(key  : emailCaption
                                                   , value: xwi => false
                                                   );
                    }

                    // The getter yields null when the row has no participant of this kind.
                    fieldsAndGettersMapping.Add(key  : contactDetailFieldName
                                               , value: xwi => xwi.GetParticipant(art:teilnehmerConfig.TeilnehmerArt)
                                                                  ?.GetKontaktMethodeValue(KontaktArt: kontaktArt))
                                               ;
                }
            }

            //
            // -----------------------------------------------------
            // Add the addresses selection field mapping at the end of the dictionary.
            // Sorted by priority from the program properties.
            // -----------------------------------------------------
            //

            var sortedFieldMapping =
                checkboxFieldMappings.OrderBy(kv =>
                     {
                         // Looks up the bare contact kind behind the participant prefix; names absent
                         // from the list get 100 and sort after listed ones, keeping their
                         // insertion order since OrderBy is stable.
                         var bareKontaktArt = kv.Key.Substring(kv.Key.IndexOf("K_", StringComparison.Ordinal) + 2);
                         // Example: with a list of [X, Y], a key ending in "K_Y" sorts with 1,
                         // before a key ending in "K_Z", which gets 100.
                         var emailOrderPrio = emailPrioList.IndexOf(item: bareKontaktArt);
                         if (emailOrderPrio < 0) emailOrderPrio = 100;

                         return emailOrderPrio;
                     }
                 )
                .ToList();

            foreach (var kv in sortedFieldMapping)
            {
                // Copied in sorted order, so the base class's first-match search over the mapping
                // follows the email priority.
                EmailFieldNamesToCheckEditColumnNamesMappingField.Add(key  : kv.Key
                                                                     , value: kv.Value
                                                                     );
            }
        }




        protected override void
        ClearMailMapping()
        {
            // Setting the fields to null, not just clearing them, marks the caches as needing a
            // rebuild. Resetting the booking flag makes the next check recount.
            _participantEmailAddressAssignments?.Clear();
            _participantEmailAddressAssignments = null;

            _participantToCourseMapping?.Clear();
            _participantToCourseMapping = null;

            _participantToBookingMapping?.Clear();
            _participantToBookingMapping = null;
            
            _hasParticipantsWithMoreThanOneBooking = null;
        }


        public override void
        AskUserForAdditionalMailingOptionsBeforeQuit()
        {
            // Applies only when emails are mapped to TeilnehmerArt.Teilnehmer and some participant
            // has more than one booking. Otherwise the flag keeps its current value.
            if (TeilnehmerArtToMapToEmailsField == TeilnehmerArt.Teilnehmer
                && HasParticipantsWithMoreThanOneBooking()
                )
            {
                _wantsMailingEntriesForEachBooking = false;
            }
        }



        private bool
        HasParticipantsWithMoreThanOneBooking()
        {
            if (_hasParticipantsWithMoreThanOneBooking == null)
            {
                // True when there are more source relation records than filtered workbench items,
                // for example 5 records against 4 items. The answer stays cached until
                // ClearMailMapping.
                _hasParticipantsWithMoreThanOneBooking =
                    OriginalContactSelectionRecords.Count > OriginalFilteredWorkbenchItemsField.Count;
            }

            return _hasParticipantsWithMoreThanOneBooking.Value;
        }



        /// <summary>
        /// Both helpers use the kind that OverrideTeilnehmerArtPriorities chose in the base class.
        /// </summary>
        private bool
        BelongsToTeilnehmerArtToUseForEmails( IParticipantBookingRelation p )
            => p.HasParticipantOfKind(art: TeilnehmerArtToMapToEmailsField);


        private int
        RefBelongingO8IdOfKind( IParticipantBookingRelation p )
            => p.GetParticipantIdOfKind(art: TeilnehmerArtToMapToEmailsField);
    }
}
