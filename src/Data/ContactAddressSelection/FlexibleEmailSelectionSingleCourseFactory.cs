using System;
using System.Collections.Generic;
using System.Linq;
using K3;
using K3.classes;
using K3Daten;
using K3Daten.Data.Comparer;

namespace K3Daten.Data.ContactAddressSelection
{
    /// <summary>
    /// Selection factory for a single course; its only cache is the address assignment per
    /// participant and booking.
    /// </summary>
    public class FlexibleEmailSelectionSingleCourseFactory : FlexibleEmailSelectionBaseFactory
    {
        //
        // -----------------------------------------------------
        // Private fields
        // -----------------------------------------------------
        //

        private Dictionary<ParticipantAndBooking, string>? _participantEmailAddressAssignments = null;


        //
        // -----------------------------------------------------
        // Constructor
        // -----------------------------------------------------
        //
        public
        FlexibleEmailSelectionSingleCourseFactory( IReadOnlyList<IParticipantBookingRelation> originalContactSelectionRecords )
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

            // Cleared so a rebuild for a changed configuration leaves no stale columns in the
            // mapping.
            EmailFieldNamesToCheckEditColumnNamesMappingField.Clear();
            var emailPrioList = publicProperties.Instance().PropertiesClass.EMailAdressenPriorisierung;

            // A null or empty priority list falls back to the global comparison list; the flag is
            // set only once.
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
                    var contactDetailFieldName = tnArtAbbr + @"K_" + kontaktArt;

                    // Only contact kinds in the priority list get an "_Auswahl" tick box,
                    // initialised false; the value column is added for every contact kind.
                    if (emailPrioList.Any(predicate: em => string.CompareOrdinal(em, kontaktArt) == 0))
                    {
                        //
                        // Prepare a selection field for email contact kinds
                        // in the generated flexible email mapping.
                        emailCaption = contactDetailFieldName + "_Auswahl";

                        // Throws on a duplicate prefix and contact kind combination across
                        // configurations.
                        checkboxFieldMappings. Add(key  : contactDetailFieldName
                                             , value: emailCaption
                                             );
                        fieldsAndGettersMapping.Add(key  : emailCaption
                                                   , value: xwi => false
                                                   );
                    }

                    fieldsAndGettersMapping.Add(key  : contactDetailFieldName
                                               , value: xwi => xwi.GetParticipant(art: teilnehmerConfig.TeilnehmerArt)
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
                         // IndexOf is searched with the bare contact kind after the "K_" prefix;
                         // names not in the list rank 100, behind every listed entry.
                         var emailOrderPrio = emailPrioList.IndexOf(item: kv.Key.Substring(kv.Key.IndexOf("K_", StringComparison.Ordinal) + 2));
                         if (emailOrderPrio < 0) emailOrderPrio = 100;

                         return emailOrderPrio;
                     }
                 )
                .ToList();

            // The order of this mapping decides which address PrepareDataGridView ticks first.
            foreach (var kv in sortedFieldMapping)
            {
                EmailFieldNamesToCheckEditColumnNamesMappingField.Add(key  : kv.Key
                                                                     , value: kv.Value
                                                                     );
            }
        }


        protected override void
        ClearMailMapping()
        {
            // Dropped after each tick change and before the base caches are cleared, so it is
            // rebuilt from the current ticks.
            _participantEmailAddressAssignments?.Clear();
            _participantEmailAddressAssignments = null;
        }
    }
}
