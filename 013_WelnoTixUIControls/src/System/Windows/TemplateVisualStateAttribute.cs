using System;

namespace System.Windows
{
    // Summary:
    //     Indicates the category names of template visual states.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        // Summary:
        //     Gets or sets the name of a visual state that is part of a control template.
        //
        // Returns:
        //     The name of a visual state that is part of a control template.
        public string Name { get; set; }

        // Summary:
        //     Gets or sets the name of the category that includes members of the Name
        //     property value.
        //
        // Returns:
        //     The category that includes members of the Name property value.
        public string GroupName { get; set; }
    }
}
