// Stand-in for DevExpress XtraScheduler, which no registry serves here: the enumerations that the storage set-up names.
namespace DevExpress.XtraScheduler
{
    public enum FieldValueType
    {
        Object,
        Integer,
        String
    }

    public enum SchedulerColorId
    {
        LabelNone,
        LabelImportant,
        LabelBusiness,
        LabelPersonal,
        LabelVacation,
        LabelMustAttend,
        LabelTravelRequired,
        LabelNeedsPreparation,
        LabelBirthday,
        LabelAnniversary,
        LabelPhoneCall
    }

    public enum AppointmentStatusType
    {
        Free,
        Tentative,
        Busy,
        OutOfOffice,
        WorkingElsewhere,
        Custom
    }

    public enum DateTimeSavingMode
    {
        Storage
    }

    public enum ColorSavingType
    {
        ArgbColor
    }
}
