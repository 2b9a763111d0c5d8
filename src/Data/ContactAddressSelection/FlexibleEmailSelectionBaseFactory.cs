/*
 * Lets the user choose, per row of a dynamic contact grid, which email address to use, with one
 * checkbox column per email field. Subclasses fill
 * EmailFieldNamesToCheckEditColumnNamesMappingField in priority order, each entry pairing an email
 * field with its "_Auswahl" checkbox column. PrepareDataGridView makes only those checkbox columns
 * editable and pre-checks the first non-blank email in each row. OnXpandoPropertyChanged keeps at
 * most one checkbox per row set, and every checkbox edit calls ClearMailMapping so subclass caches
 * are rebuilt. GetUnassignedEmailCount and TryGetCloseWarning count rows that have an email but no
 * checked box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace K3Daten.Data.ContactAddressSelection
{
    public abstract class FlexibleEmailSelectionBaseFactory : BasicContactAddressFactory
    {
        //
        // -----------------------------------------------------
        // Protected fields
        // -----------------------------------------------------
        //
        protected readonly Dictionary<string, string>  EmailFieldNamesToCheckEditColumnNamesMappingField;
        /// <summary>
        /// Set by subclasses when the configured email priority list is missing or empty and the
        /// global fallback list is used.
        /// </summary>
        protected          bool                        NoEmailPriosMaintainedWarningShownField;
        /// <summary>
        /// Holds the lowest positive TeilnehmerArt among the current export configurations, chosen
        /// by OverrideTeilnehmerArtPriorities. Zero means nothing has been chosen yet.
        /// </summary>
        protected          TeilnehmerArt               TeilnehmerArtToMapToEmailsField;


        protected
        FlexibleEmailSelectionBaseFactory( IReadOnlyList<IParticipantBookingRelation> originalContactSelectionRecords )
        : base( originalContactSelectionRecords
              , needsFlexibleFilteringRecords: true
              , canHaveMobileTypedPhoneNumbers: true
              )
        {
            // The ordinal comparer makes matches exact and case-sensitive, like the generated
            // column names.
            EmailFieldNamesToCheckEditColumnNamesMappingField =
                new Dictionary<string, string>(comparer: StringComparer.Ordinal);
        }


        public int
        GetUnassignedEmailCount()
        {
            // Counts rows that have at least one non-blank email but no checked box beside any of
            // them. Rows with no email at all are not counted.
            var numbOfUnassigned = CreatedSourceField.Count(predicate: ExpandoHasOnlyUnmarkedMailingFields);
            return numbOfUnassigned;
        }


        public bool
        CheckHasAssignedEmails()
        {
            // Returns on the first row that has a non-blank email with its checkbox set. It
            // returns false for an empty source or an empty mapping.
            foreach (IDictionary<string, Object?> xpo in CreatedSourceField)
            {
                foreach (KeyValuePair<string, string> emk in EmailFieldNamesToCheckEditColumnNamesMappingField)
                {
                    // A checkbox only counts when its email is non-blank. A checked box beside a
                    // blank address is ignored.
                    if (  !string.IsNullOrWhiteSpace(value: xpo[key: emk.Key] as string)
                       && xpo[key: emk.Value] is bool chckState
                       &&                        chckState
                       )
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        public override bool
        TryGetCloseWarning( out string? warning )
        {
            var numbOfUnassigned = GetUnassignedEmailCount();

            // Example: 1 unassigned of 3 rows gives "Einer von drei Teilnehmern hat …". 5 of 12
            // gives "5 von 12 Teilnehmern haben …". When every row is unassigned, including 1 of
            // 1, the text uses "Alle Teilnehmer haben" instead.
            if (numbOfUnassigned > 0)
            {
                var numbOfTotal = CreatedSourceField.Count;

                var unassTxt = numbOfTotal == numbOfUnassigned
                             ? @"Alle Teilnehmer haben"
                             : K3.Extensions.Choose(value          : numbOfUnassigned
                                                  , option1        : 1, answer1: "Einer"
                                                  , option2        : 2, answer2: "Zwei"
                                                  , option3        : 3, answer3: "Drei"
                                                  , defaultanswer  : $"{numbOfUnassigned}"
                                                  )
                             + " von "
                             + K3.Extensions.Choose(value          : numbOfTotal
                                                  , option1        : 1, answer1: "einem"
                                                  , option2        : 2, answer2: "zwei"
                                                  , option3        : 3, answer3: "drei"
                                                  , defaultanswer  : $"{numbOfTotal}"
                                                  )
                             + " Teilnehmern "
                             + K3.Extensions.Choose(value          : numbOfUnassigned
                                                  , option1        : 1, answer1: "hat"
                                                  , defaultanswer  : @"haben"
                                                  );

                warning = $"{unassTxt} keine aktive E-Mailadress-Selektion"
                        + ", obwohl E-Mailadressen hinterlegt sind.";

                return true;
            }

            warning = null;
            return false;
        }


        public override void
        PrepareDataGridView( GridView gridView )
        {
            foreach (GridColumn gcol in gridView.Columns)
            {
                // Only bool columns whose name ends in "_Auswahl" become editable. Every other
                // column, including bool columns with other names, is locked.
                if (gcol.ColumnType == typeof(bool) && (gcol.FieldName?.EndsWith(@"_Auswahl") ?? false))
                {
                    gcol.OptionsColumn.AllowEdit = true;

                    // Each checkbox column gets its own editor item, and its Tag carries the field
                    // name. OnSelectionColumnCheckedChanged reads the Tag to know which row field
                    // to write.
                    var checkEditItem =
                        new RepositoryItemCheckEdit { Tag = gcol.FieldName };

                    gcol.ColumnEdit = checkEditItem;

                    checkEditItem.CheckedChanged += OnSelectionColumnCheckedChanged;
                }
                else
                {
                    gcol.OptionsColumn.AllowEdit = false;
                }
            }

            // Defaults each row to the first non-blank email in the mapping's enumeration order,
            // which the subclasses fill by priority. Rows without any email stay unchecked.
            foreach (IDictionary<string, Object?> xpo in CreatedSourceField)
            {
                var emk = EmailFieldNamesToCheckEditColumnNamesMappingField
                         .Keys
                         .FirstOrDefault(predicate: emk => !string.IsNullOrWhiteSpace(value: xpo[key: emk] as string));

                if (emk != null)
                {
                    xpo[key: EmailFieldNamesToCheckEditColumnNamesMappingField[key: emk]] = true;
                }
            }
        }


        private void
        OnSelectionColumnCheckedChanged( object? sender, EventArgs e )
        {
            // The handler walks from the active editor to its repository item, then to the field
            // name, the grid, and the first selected row. If any step does not match, it returns
            // without changing anything.
            if (!(sender is DevExpress.XtraEditors.CheckEdit chckEdit
                 && chckEdit.Tag is RepositoryItemCheckEdit relatedRepository
                 && relatedRepository.Tag is string relatedFieldName
                 && chckEdit.Parent is DevExpress.XtraGrid.GridControl gridControl
                 && gridControl.MainView is GridView xpandoExpGridView
                 && xpandoExpGridView.SelectedRowsCount > 0
                 && xpandoExpGridView.GetRow(xpandoExpGridView.GetSelectedRows().First()) 
                        is IDictionary<string, Object?> selectedXpandoRow
                 )
              )
            {
                return;
            }

            // Drops subclass caches built from the old checkbox states before the new state is
            // written into the row.
            ClearMailMapping();
            selectedXpandoRow[key: relatedFieldName] = chckEdit.Checked;
        }


        protected abstract void ClearMailMapping();


        protected override void
        OnXpandoPropertyChanged( object? sender, PropertyChangedEventArgs e )
        {
            // Only a change to true matters. Writes of false, including the ones made below,
            // return here, so clearing the other boxes does not cascade.
            if (!(sender is IDictionary<string, Object?> xpo
                && xpo[key: e.PropertyName] is bool isChecked
                && isChecked
                )
               )
            {
                return;
            }

            var allSelectionColumnNames =
                EmailFieldNamesToCheckEditColumnNamesMappingField.Values;

            // Makes the checkbox columns act like radio buttons within one row. Checking one
            // clears every other checkbox column of that row, and columns that are not checkboxes
            // are left alone.
            if (allSelectionColumnNames.Contains(value: e.PropertyName))
            {
                foreach (string otherEmailSelection in allSelectionColumnNames)
                {
                    if (otherEmailSelection != e.PropertyName)
                    {
                        xpo[key: otherEmailSelection] = false;
                    }
                }
            }
        }


        protected override void
        ClearDataCaches()
        {
            // Detaches OnSelectionColumnCheckedChanged from the checkbox editors of the last grid.
            // Otherwise old editors keep calling into this factory after their data is discarded.
            if (LastKnownGridViewField?.Columns.Count > 0
                && EmailFieldNamesToCheckEditColumnNamesMappingField.Count > 0
               )
            {
                foreach (string checkBoxColumnFieldName in EmailFieldNamesToCheckEditColumnNamesMappingField.Values)
                {
                    if (LastKnownGridViewField.Columns.FirstOrDefault(predicate: c => c.FieldName == checkBoxColumnFieldName)
                            ?.ColumnEdit is RepositoryItemCheckEdit chckBoxRepo
                       )
                    {
                        chckBoxRepo.CheckedChanged -= OnSelectionColumnCheckedChanged;
                    }
                }
            }


            ClearMailMapping();
            base.ClearDataCaches();
        }


        protected override void
        CreatePersonCoreFieldsAndGetters( Dictionary<string, Func<XpandoWorkbenchItem, object?>> fieldsAndGettersMapping
                                        , IList<TeilnehmerExportConfiguration> tnCfgs
                                        )
        {
            // Resets the choice so that only the configurations passed in this time decide the
            // email participant kind.
            TeilnehmerArtToMapToEmailsField = 0;

            foreach (var teilnehmerConfig in tnCfgs)
            {
                TeilnehmerArt tnCfgTnArt = teilnehmerConfig.TeilnehmerArt;

                OverrideTeilnehmerArtPriorities(sourceTa: tnCfgTnArt);

                string     tnArtAbbr = tnCfgTnArt.GetAbbreviation(maxlen: 1);
                TeilnehmerArt tnArtRaw  = tnCfgTnArt;

                // Name and salutation columns are produced only for these three kinds. Other kinds
                // still take part in the email kind choice above.
                if (tnArtRaw is TeilnehmerArt.Teilnehmer 
                             or TeilnehmerArt.Rechnungsempfaenger 
                             or TeilnehmerArt.Kontaktperson
                   )
                {
                    // Dictionary.Add throws on a duplicate key, for example when two
                    // configurations share the same one-letter abbreviation.
                    fieldsAndGettersMapping. Add( key: tnArtAbbr + "N_Anrede"
                                                , value: xwi => xwi.GetParticipant(art: tnCfgTnArt)
                                                                   ?.Anrede
                                                );
                    fieldsAndGettersMapping. Add( key: tnArtAbbr + "N_Name"
                                                , value: xwi => xwi.GetParticipant(art: tnCfgTnArt)
                                                                   ?.DisplayNameFullTitels
                                                );
                }
            }
        }


        private bool
        ExpandoHasOnlyUnmarkedMailingFields( IDictionary<string, Object?> xpo )
        {
            var     hasEmailCount = 0;
            Boolean chckState;

            foreach (KeyValuePair<string, string> emk in EmailFieldNamesToCheckEditColumnNamesMappingField)
            {
                // Blank emails neither count nor block. Example: one row has two emails, the first
                // unchecked and the second checked, and it returns false. With both unchecked it
                // returns true. With no emails it returns false.
                if (string.IsNullOrWhiteSpace(value: xpo[key: emk.Key] as string))
                {
                    continue;
                }

                hasEmailCount++;
                if (xpo[key: emk.Value] is bool
                   && (chckState = (bool)xpo[key: emk.Value])
                   )
                {
                    return false;
                }
            }

            return hasEmailCount > 0;
        }



        private void
        OverrideTeilnehmerArtPriorities( TeilnehmerArt sourceTa )
        {
            // The && binds tighter than ||. The first configuration seen is always taken, and
            // after that a positive kind replaces the current one only if it is smaller. Example:
            // kinds 4, then 2, then 3 end as 2.
            if (   TeilnehmerArtToMapToEmailsField == 0
                || sourceTa > 0
                   && sourceTa < TeilnehmerArtToMapToEmailsField
               )
            {
                TeilnehmerArtToMapToEmailsField = sourceTa;
            }
        }
    }
}
