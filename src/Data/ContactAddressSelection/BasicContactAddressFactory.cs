using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using DevExpress.XtraGrid.Views.Grid;

namespace K3Daten.Data.ContactAddressSelection
{
    /// <summary>
    /// Base of the factories that turn the contact records of a mailing into grid rows: one
    /// expando row per workbench item, with the columns that the subclasses define.
    /// </summary>
    public abstract class BasicContactAddressFactory
    {
        protected readonly IReadOnlyList<IParticipantBookingRelation> OriginalContactSelectionRecords;
        /// <summary>
        /// One item per record or, with flexible filtering, one per participant.
        /// </summary>
        protected readonly List<XpandoWorkbenchItem> OriginalFilteredWorkbenchItemsField;
        protected readonly List<ExpandoObject> CreatedSourceField = new List<ExpandoObject>();
        protected GridView LastKnownGridViewField;

        protected BasicContactAddressFactory(IReadOnlyList<IParticipantBookingRelation> originalContactSelectionRecords, bool needsFlexibleFilteringRecords, bool canHaveMobileTypedPhoneNumbers)
        {
            OriginalContactSelectionRecords = originalContactSelectionRecords;
            IEnumerable<IParticipantBookingRelation> records = needsFlexibleFilteringRecords
                ? originalContactSelectionRecords.GroupBy(r => r.GetParticipantIdOfKind(TeilnehmerArt.Teilnehmer)).Select(g => g.First())
                : originalContactSelectionRecords;
            OriginalFilteredWorkbenchItemsField = records.Select(r => new XpandoWorkbenchItem(r)).ToList();
        }

        /// <summary>
        /// Builds the rows shown in gridView from the export configurations: the person columns,
        /// then the contact-kind columns, each read from every workbench item. The rows and
        /// handlers of an earlier build are dropped first.
        /// </summary>
        public IList<ExpandoObject> CreateDataSource(GridView gridView, IList<TeilnehmerExportConfiguration> teilnehmerConfigs)
        {
            ClearDataCaches();
            LastKnownGridViewField = gridView;

            Dictionary<string, Func<XpandoWorkbenchItem, object>> fieldsAndGetters = new Dictionary<string, Func<XpandoWorkbenchItem, object>>();
            CreatePersonCoreFieldsAndGetters(fieldsAndGetters, teilnehmerConfigs);
            CreateContactKindFieldsAndGetters(fieldsAndGetters, teilnehmerConfigs);

            foreach (XpandoWorkbenchItem item in OriginalFilteredWorkbenchItemsField)
            {
                ExpandoObject row = new ExpandoObject();
                IDictionary<string, object> fields = row;
                foreach (KeyValuePair<string, Func<XpandoWorkbenchItem, object>> fieldAndGetter in fieldsAndGetters)
                {
                    fields[fieldAndGetter.Key] = fieldAndGetter.Value(item);
                }
                ((INotifyPropertyChanged)row).PropertyChanged += OnXpandoPropertyChanged;
                CreatedSourceField.Add(row);
            }
            return CreatedSourceField;
        }

        /// <summary>
        /// False when the grid may close without asking; otherwise warning says why not.
        /// </summary>
        public abstract bool TryGetCloseWarning(out string warning);

        public abstract void PrepareDataGridView(GridView gridView);

        /// <summary>
        /// Hook for a last question to the user before the mailing is taken over; the base has
        /// none.
        /// </summary>
        public virtual void AskUserForAdditionalMailingOptionsBeforeQuit()
        {
        }

        protected abstract void OnXpandoPropertyChanged(object sender, PropertyChangedEventArgs e);

        protected abstract void CreatePersonCoreFieldsAndGetters(Dictionary<string, Func<XpandoWorkbenchItem, object>> fieldsAndGettersMapping, IList<TeilnehmerExportConfiguration> tnCfgs);

        protected abstract void CreateContactKindFieldsAndGetters(Dictionary<string, Func<XpandoWorkbenchItem, object>> fieldsAndGettersMapping, IEnumerable<TeilnehmerExportConfiguration> teilnehmerConfigs);

        /// <summary>
        /// Drops the built rows, their change handlers and the last grid.
        /// </summary>
        protected virtual void ClearDataCaches()
        {
            foreach (INotifyPropertyChanged row in CreatedSourceField)
            {
                row.PropertyChanged -= OnXpandoPropertyChanged;
            }
            CreatedSourceField.Clear();
            LastKnownGridViewField = null;
        }
    }
}
