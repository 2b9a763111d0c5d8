/*
 * Two plain data holders back a booking's price display. rabattItems computes a discount amount on
 * one of three bases and formats it as a tab-separated display line. priceDetails holds a net base
 * price and VAT and derives net and gross totals, multiplying by course units when the price is
 * per unit. Every derived value is recomputed on each read from the current property values, so
 * setters can be called in any order. Currency text for both comes from BookingMethods.getCurVal.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using K3.classes;
using K3.DAL.INTERFACES;
using K3.DAL.Xpo.Implementation;
using K3.DALM;
using KursOrganizer;
using KursOrganizer.classes;
using DevExpress.Xpo;
using K3;
using K3.UserControls;
using K3CL.tools;
using K3CommonControlsLibrary;
using K3DBAL;
using KursOrganizer.courses.UC.administratepayment;
namespace K3Daten
{
    /// <summary>
    /// One selectable discount line. discountType picks which of the stored inputs DiscountOutput
    /// uses, and the other inputs are ignored.
    /// </summary>
    public class rabattItems : IDisposable
    {
        /// <summary>
        /// There is no cleanup to do, since the class holds only values and a reference it does not
        /// release.
        /// </summary>
        public void Dispose()
        {
        }
        private int _GenutzteFortschreibungspunkteFallsAbweichend;
        /// <summary>
        /// Anzahl der Punkte, die dann für die Fortschreibung genutzt werden sollen, falls sie von der Gesamtzahl abweicht.
        /// </summary>
        public int genutzteFortschreibungspunkteFallsAbweichend
        {
            get { return _GenutzteFortschreibungspunkteFallsAbweichend; }
            set { _GenutzteFortschreibungspunkteFallsAbweichend = value; }
        }
        /// <summary>
        /// notUseable has no localized description and falls to the default branch of
        /// DiscountOutput, giving a discount of 0.
        /// </summary>
        public enum discountCalculationBase
        {
            [LocalizedEnumDescription("discount Is Percentage Based")]
            discountIsPercentageBased,
            [LocalizedEnumDescription("discount Is Fixed Value")]
            discountIsFixedValue,
            [LocalizedEnumDescription("discount Is Course Unit Based")]
            discountIsCourseUnitBased,
            notUseable
        }
        private string _OptionalPriceSelector;
        private tblTarifeTeilnehmer _DicsountItem;
        private bool _Selected;
        private decimal _CourseUnitsForDiscount;
        private decimal _BasePricePerLesson;
        private discountCalculationBase _DiscountType;
        private decimal _BasePriceCourse;
        private string _Outputstring;
        private decimal _DiscountOutput;
        private decimal _PercentDiscount;
        private decimal _CourseUnits;
        private bool _RabattFixed;
        private bool _IsLessonBased;
        private decimal _Discount;
        private string _Description;
        private decimal _FixedDiscount;

        public tblTarifeTeilnehmer discountItem
        {
            get { return _DicsountItem; }
            set { _DicsountItem = value; }
        }
        public bool Selected
        {
            get { return _Selected; }
            set { _Selected = value; }
        }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        public decimal basePriceCourse
        {
            get { return _BasePriceCourse; }
            set { _BasePriceCourse = value; }
        }
        public decimal fixedDiscount
        {
            get { return _FixedDiscount; }
            set { _FixedDiscount = value; }
        }
        public decimal courseUnits
        {
            get { return _CourseUnits; }
            set { _CourseUnits = value; }
        }
        public decimal courseUnitsForDiscount
        {
            get { return _CourseUnitsForDiscount; }
            set { _CourseUnitsForDiscount = value; }
        }
        public decimal percentDiscount
        {
            get { return _PercentDiscount; }
            set { _PercentDiscount = value; }
        }
        public discountCalculationBase discountType
        {
            get { return _DiscountType; }
            set { _DiscountType = value; }
        }


        /// <summary>
        /// Gives the price of one course unit, for example 200 / 10 = 20. If courseUnits is 0, the
        /// decimal division throws DivideByZeroException, and reading DiscountOutput for a
        /// unit-based discount then throws too.
        /// </summary>
        private decimal BasePricePerLesson
        {
            get
            {
                return (basePriceCourse / courseUnits);
            }
        }
        public decimal DiscountOutput
        {
            get
            {
                switch (discountType)
                {
                    // Prices the discounted units at the per-unit rate, for example 20 per unit *
                    // 3 units = 60.
                    case discountCalculationBase.discountIsCourseUnitBased:
                        return BasePricePerLesson * courseUnitsForDiscount;

                    case discountCalculationBase.discountIsFixedValue:
                        return fixedDiscount;

                    // Values up to 1 are read as fractions and larger values as whole percentages,
                    // so 0.1 and 10 both give 20 on a course price of 200. A value of exactly 1
                    // means 100 percent.
                    case discountCalculationBase.discountIsPercentageBased:
                        if (percentDiscount <= 1)
                            return (basePriceCourse * percentDiscount);
                        else
                            return (basePriceCourse * (percentDiscount / 100));

                    // Covers notUseable and any undefined enum value.
                    default:
                        return 0;
                }    
            }
            
        }
        public string Outputstring
        {
            get
            {
                string description = string.Empty;

                // Appends the unit count in parentheses only when it is positive, for example "
                // (3)". Zero or negative counts add nothing.
                if (courseUnitsForDiscount > 0)
                    description = " (" + courseUnitsForDiscount + ")";

                // Produces the currency amount, a tab, then the description and the optional unit
                // suffix. A null Description concatenates as empty text.
                return BookingMethods.getCurVal(DiscountOutput) + "\t " + Description + description;
            }
        }
    }

    /// <summary>
    /// One price component of a course, stored as net plus VAT rate. When isCourseUnitBased is set,
    /// baseAmountNetto is treated as the price of a single unit.
    /// </summary>
    public class priceDetails : IDisposable
    {
        private string _Description;
        private decimal _CourseUnits;
        private decimal _VAT;
        private decimal _BaseAmountNetto;
        private bool _IsCourseUnitBased;
        private string _OptionalPriceSelector;

        public string optionalPriceSelector
        {
            get { return _OptionalPriceSelector; }
            set { _OptionalPriceSelector = value; }
        }
        public bool isCourseUnitBased
        {
            get { return _IsCourseUnitBased; }
            set { _IsCourseUnitBased = value; }
        }
        public decimal baseAmountNetto
        {
            get { return _BaseAmountNetto; }
            set { _BaseAmountNetto = value; }
        }
        /// <summary>
        /// Net total. For example, 15 per unit with 4 units gives 60 when unit-based, and 15
        /// otherwise.
        /// </summary>
        public decimal AmountNetto
        {
            get
            {
                if (isCourseUnitBased)
                    return baseAmountNetto * courseUnits;
                else
                    return baseAmountNetto;
            }
        }
        /// <summary>
        /// Despite the "base" in its name, this is the gross of the full net total, including
        /// units. The conversion is delegated to BruttoNetto with the VAT rate and the settings
        /// held by the shared publicProperties instance.
        /// </summary>
        public decimal baseAmountBrutto
        {
            get
            {
                if (isCourseUnitBased)
                    return BruttoNetto.getCalculatedBruttoValue(baseAmountNetto * courseUnits, VAT, K3.classes.publicProperties.Instance().PropertiesClass);
                else
                    return BruttoNetto.getCalculatedBruttoValue(baseAmountNetto, VAT, K3.classes.publicProperties.Instance().PropertiesClass);
            }
        }
        public decimal VAT
        {
            get { return _VAT; }
            set { _VAT = value; }
        }
        public decimal courseUnits
        {
            get { return _CourseUnits; }
            set { _CourseUnits = value; }
        }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        public string DescriptionOutput
        {
            get
            {
                // Shows the gross amount, not the net, in parentheses after the description.
                return Description + " (" + BookingMethods.getCurVal(baseAmountBrutto) + ")";
            }
        }

        /// <summary>
        /// Empty, like rabattItems.Dispose.
        /// </summary>
        public void Dispose()
        {

        }


    }
}
