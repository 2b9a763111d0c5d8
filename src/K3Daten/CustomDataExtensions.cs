using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace K3Daten
{
    /// <summary>
    /// One custom data field, survey question or to-do item of a course template. List values
    /// and multiple selections are kept as semicolon lists.
    /// </summary>
    public class CustomDataExtensions
    {
        public enum datatypes
        {
            userInput,
            number,
            dateTime,
            boolean,
            comboStatic,
            radioButton,
            file
        }

        public int ID { get; set; }
        public int orderID { get; set; }
        public string Description { get; set; }
        public string DescriptionEN { get; set; }
        public string DescriptionFR { get; set; }
        public string DescriptionIT { get; set; }
        public datatypes valueType { get; set; }
        public string value { get; set; }
        public string correctValues { get; set; }
        public bool isRequired { get; set; }
        public bool isMutliSelectable { get; set; }
        public string listItems { get; set; }
        public string listItemsEN { get; set; }
        public string listItemsFR { get; set; }
        public string listItemsIT { get; set; }
        public string AttachedUserGroups { get; set; }
        public string AttachedUsers { get; set; }
        public int ToDoListDaysBeforeCourseStart { get; set; }
        public int ToDoListBeforeCourseEnds { get; set; }
        public bool WorkflowGeneratorOnSaveForToDoList { get; set; }
    }

    /// <summary>
    /// A filled custom data field of a stored form.
    /// </summary>
    public class CustomDataExtensionsWithWorkflow : CustomDataExtensions
    {
        /// <summary>
        /// The selectable values of listItems.
        /// </summary>
        [XmlIgnore]
        public List<string> getListValues => (listItems ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

        /// <summary>
        /// The values chosen in value.
        /// </summary>
        [XmlIgnore]
        public List<string> getSelectedListValues => (value ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    /// <summary>
    /// A filled custom data field with the names of its customer and form, for lists over many
    /// forms.
    /// </summary>
    public class CustomDataExtensionsWithWorkflowWithNames : CustomDataExtensionsWithWorkflow
    {
        public string CustomerName { get; set; }
        public string CustomerSuperiorDataName { get; set; }
        public DateTime DateCreated { get; set; }
        public string NameOf { get; set; }
        public string SheetName { get; set; }
    }

    /// <summary>
    /// The fields of a stored form (tblTeilnehmerCommonStorages.ClassStorage).
    /// </summary>
    public class CustomDataExtensionListWithWorkFlow
    {
        public BindingList<CustomDataExtensionsWithWorkflow> data { get; set; } = new BindingList<CustomDataExtensionsWithWorkflow>();
    }

    /// <summary>
    /// A custom data field shown for participants.
    /// </summary>
    public class CustomDataExtensionsForParticipants : CustomDataExtensions
    {
    }

    /// <summary>
    /// Custom data, survey questions and to-do items kept together in one text column.
    /// </summary>
    public class ClassStorage
    {
        public List<CustomDataExtensions> CustomDataExtension { get; set; } = new List<CustomDataExtensions>();
        public List<CustomDataExtensions> CustomerSurveyData { get; set; } = new List<CustomDataExtensions>();
        public List<CustomDataExtensions> ToDoList { get; set; } = new List<CustomDataExtensions>();
    }
}
